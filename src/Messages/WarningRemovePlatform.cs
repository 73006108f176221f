/*
 * Builds a warning-severity message, code 5, with OK and Cancel buttons so the user can confirm or
 * abort, carrying the platform name as its one parameter.
 */
using torneTec.Common.MessageHandler;
 
namespace torneTec.PlatformManagement.FeatureProvider.Messages
{
    public class WarningRemovePlatform : BaseMessage
    {
        public WarningRemovePlatform(string platformName)
        : base(Severity.SeverityWarning)
        {
            this.ModuleName = "FeatureProviderExperiment";
            this.MainModuleNumber = 6;
            this.SubModuleNumber = 1806;
            this.MessageCode = 5;
            this.DialogFormat = DialogFormat.DialogFormatOkCancelButton;
            this.AddParameter(platformName);
        }
    }
}
