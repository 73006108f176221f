/*
 * Builds a parameterless error message with an OK button, code 4, under the same module name and
 * numbers as the sibling messages.
 */
using torneTec.Common.MessageHandler;
 
namespace torneTec.PlatformManagement.FeatureProvider.Messages
{
    public class ErrorRemoveBecauseOnline : BaseMessage
    {
        public ErrorRemoveBecauseOnline ()
        : base(Severity.SeverityError)
        {
            this.ModuleName = "FeatureProviderExperiment";
            this.MainModuleNumber = 6;
            this.SubModuleNumber = 1806;
            this.MessageCode = 4;
            this.DialogFormat = DialogFormat.DialogFormatOkButton;
        }
    }
}
