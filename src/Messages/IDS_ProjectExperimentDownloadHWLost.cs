/*
 * Builds a parameterless error message with an OK button, code 2, under main module 6 and
 * submodule 1806, named FeatureProviderExperiment.
 */
namespace torneTec.PlatformManagement.FeatureProvider.Messages
{
    using torneTec.Common.MessageHandler;
    
    public class IDS_ProjectExperimentDownloadHWLost : BaseMessage
    {
        public IDS_ProjectExperimentDownloadHWLost()
            : base(Severity.SeverityError)
        {
            this.ModuleName = "FeatureProviderExperiment";
            this.MainModuleNumber = 6;
            this.SubModuleNumber = 1806;
            this.MessageCode = 2;
            this.DialogFormat = DialogFormat.DialogFormatOkButton;
        }
    }
}
