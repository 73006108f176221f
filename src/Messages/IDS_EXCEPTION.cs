/*
 * Builds error message code 1, which UserManagerProvider submits with a caught exception's message
 * text; unlike its siblings, it combines the associated-dialog flag with the OK button.
 */
namespace torneTec.PlatformManagement.FeatureProvider.Messages
{
    using torneTec.Common.MessageHandler;

    public class IDS_EXCEPTION : BaseMessage
    {
        public IDS_EXCEPTION(string param1)
            : base(Severity.SeverityError)
        {
            this.ModuleName = "FeatureProviderExperiment";
            this.MainModuleNumber = 6;
            this.SubModuleNumber = 1806;
            this.MessageCode = 1;
            this.DialogFormat = DialogFormat.DialogFormatAssociatedDialog | DialogFormat.DialogFormatOkButton;
            this.AddParameter(param1);
        }
    }
}
