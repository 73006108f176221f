/*
 * Builds an error message with an OK button, code 6, carrying a platform name and a string of
 * experiment names as two positional parameters, in that order.
 */
namespace torneTec.PlatformManagement.FeatureProvider.Messages
{
    using torneTec.Common.MessageHandler;
    
    public class ErrorRemovePlatformInUse : BaseMessage
    {
        public ErrorRemovePlatformInUse(string platformName, string experimentNames)
            : base(Severity.SeverityError)
        {
            this.ModuleName = "FeatureProviderExperiment";
            this.MainModuleNumber = 6;
            this.SubModuleNumber = 1806;
            this.MessageCode = 6;
            this.DialogFormat = DialogFormat.DialogFormatOkButton;
            this.AddParameter(platformName);
            this.AddParameter(experimentNames);
        }
    }
}
