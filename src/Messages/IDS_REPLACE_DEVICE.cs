/*
 * Builds a hint-severity message, code 3, with Yes and No buttons, carrying the connected device
 * and the experiment device as two object parameters, in that order.
 */
namespace torneTec.PlatformManagement.FeatureProvider.Messages
{
    using torneTec.Common.MessageHandler;
    
    public class IDS_REPLACE_DEVICE : BaseMessage
    {
        public IDS_REPLACE_DEVICE(object connectedDevice, object experimentDevice)
            : base(Severity.SeverityHint)
        {
            this.ModuleName = "FeatureProviderExperiment";
            this.MainModuleNumber = 6;
            this.SubModuleNumber = 1806;
            this.MessageCode = 3;
            this.DialogFormat = DialogFormat.DialogFormatYesNoButton;
            this.AddParameter(connectedDevice);
            this.AddParameter(experimentDevice);
        }
    }
}
