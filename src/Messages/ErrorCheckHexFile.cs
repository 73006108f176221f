/*
 * Builds an error message with an OK button under main module 6, submodule 1806, code 7, carrying
 * the given hex file name as its single parameter.
 */
namespace torneTec.PlatformManagement.FeatureProvider.Messages
{
    using torneTec.Common.MessageHandler;
    
    public class ErrorCheckHexFile : BaseMessage
    {
        public ErrorCheckHexFile(string hexFile)
            : base(Severity.SeverityError)
        {
            this.ModuleName = "FeatureProviderExperiment";
            this.MainModuleNumber = 6;
            this.SubModuleNumber = 1806;
            this.MessageCode = 7;
            this.DialogFormat = DialogFormat.DialogFormatOkButton;
            this.AddParameter(hexFile);
        }
    }
}
