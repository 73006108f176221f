// Stand-in for the host's common interface assemblies torneTec.Common.*: enums, collections,
// serialization, user data, service provider, device interfaces, feature manager commands and the
// wizard sheet wrapper, declared from the plug-in's calls. Where a type is a class in the host
// (factory, message handler, wizard wrapper), it hands on to the stand-in host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common
{
    public enum AppMode { EditMode = 0, InstrumenationMode = 1 }

    /// <summary>The host's performance timers; the stand-in has none to pause.</summary>
    public static class DSPerformanceTimer
    {
        public static void PauseAllTimers() { }
        public static void ResumeAllTimers() { }
    }
}

namespace torneTec.Common.ComBase
{
    public enum ErrorCode { DS_OK = 0, DS_E_NOT_IMPLEMENTED = 1, DS_ERROR_UNKNOWN_ITEM = 2 }

    /// <summary>The navigator's selection collection.</summary>
    public class NavigatorItems
    {
        private readonly List<object> m_Items;

        public NavigatorItems(IEnumerable<object> items) { m_Items = new List<object>(items); }
        public int Count { get { return m_Items.Count; } }
        public object Item(int index) { return m_Items[index]; }
    }
}

namespace torneTec.Common.DataTypes
{
    /// <summary>Placeholder: the plug-in imports this namespace but uses none of its types.</summary>
    internal static class Placeholder { }
}

namespace torneTec.Common.ServiceProviderClient
{
    /// <summary>Placeholder: the plug-in imports this namespace but uses none of its types.</summary>
    internal static class Placeholder { }
}

namespace torneTec.Common.Serialization
{
    /// <summary>A sectioned settings stream.</summary>
    public interface IDSSerialize
    {
        void OpenSection(ref string name);
        void CloseSection();
        void NewSection(string name);
        void GetSubsection(ref string name);
        void ReadData(ref string name, out object value);
        void WriteData(string name, object value);
    }
}

namespace torneTec.Common.UserData
{
    public enum UserSettingsLevel { User = 1 }

    public interface IDSUserDataInternal
    {
        UserSettingsLevel Level { get; set; }
        IDSUserDataInternal Parent { get; set; }
        void Serialize(torneTec.Common.Serialization.IDSSerialize Stream);
        void Deserialize(torneTec.Common.Serialization.IDSSerialize Stream);
    }

    [Guid("6E7F8A9B-0C1D-4E2F-8A3B-4C5D6E7F8A9B")]
    public interface IDSUserDataManager
    {
        object RegisterUserData(int levels, string userDataObject);
    }
}

namespace torneTec.Common.ServiceProviderInterfaces
{
    public interface ISpServiceProvider
    {
        object GetService(Guid serviceId);
        void RegisterService(object service, Guid serviceId);
        void UnregisterService(Guid serviceId);
    }
}

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.TypeFactories
{
    /// <summary>The host's object factory: hands out the running host's objects.</summary>
    public static class Factory
    {
        public static T CreateObjectQualified<T>(string name, bool createNew)
        {
            torneTec.HostStandIn.FeatureManager host = torneTec.HostStandIn.FeatureManager.Current;
            return host == null ? default(T) : host.CreateFromQualifiedName<T>(name, createNew, null);
        }
    }
}

namespace torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib
{
    public interface INavigatorNodes
    {
        void GetFirstSubNode(string parentNode, ref long position, ref string nodeName);
        void GetNextSubNode(string parentNode, ref long position, ref string nodeName);
        void GetNodeText(string node, out string text);
        void GetNodeTreeIcon(string node, out int icon);
        void GetNodeStateOverlay(string node, out int overlay);
    }

    public interface INavigatorNodes2
    {
        void GetFirstMenuItem(string node, out int index);
        void GetNextMenuItem(string node, ref int index);
        void GetMenuItemAttribute(string node, int index, int attribute, out object value);
        void GetFirstSubMenuItem(string node, int index, out int subIndex);
    }

    public enum StaticNodeLink { NOENTRY = -1, DYNAMIC = 150 }
    public enum AttributeFlags { MENUFLAGS = 1, TREEORCONTEXT = 2, TEXT = 3 }
    public enum MenuItemFlags { STRING = 0, POPUP = 0x10, DYNAMIC_CHOICE_ROOT = 0x20 }
    public enum CMenuKeys { NOCMDKEY = 0 }
    public enum StateIconIndex { CONNECTED_TO_DEVICES = 5, CONNECTIONTODEVICESHUTDOWN = 6 }
    public enum PlatformPropertyDefinitions { DEVICE_DRIVER_CONFIGURATION_INTERFACE_SUPPORT = 100, DEVICE_DRIVER_CONFIGURATION_INTERFACE_SUPPORT_AVAILABLE = 1 }
    public enum PlatformStateDefinitions { CONNECTION = 1 }
}

namespace torneTec.Common.InterfaceDefinitions.DeviceInterfacesEnums
{
    public enum DeviceMembershipValue
    {
        DeviceMembershipV0 = 0,
        NotInUse = 0,
        DeviceMembershipV1 = 1,
        DeviceMembershipV2 = 2,
        DeviceMembershipV3 = 3,
        NotInUseDeleteRecommended = 3,
        dmExperiment = 10,
        dmGlobal = 11
    }

    public enum CalibrationProcessorTypes { Application = 1 }
    public enum HexFileFormats { DontCare = 0 }
}

namespace torneTec.Common.FeatureManager
{
    public interface IXDeskCommand
    {
        void OnCommand(int itemId);
        void OnUpdateCommandUi(int itemId, out bool itemEnable, out int itemCheck, out bool itemRadio, out string itemText);
    }

    public enum CommandId { PlatformMenuAdd = 1 }

    public interface ICommandManager
    {
        void Register(CommandId id, IXDeskCommand command);
        void Unregister(CommandId id, IXDeskCommand command);
    }

    [Guid("9A8B7C6D-5E4F-4A3B-8C2D-1E0F9A8B7C6D")]
    public interface IDSFeatureManager
    {
        object GetFeatureValue(string name);
    }

    public enum TransactionState { TransEnd = 1 }

    public interface ITransactionState
    {
        void SetTransactionState(TransactionState state, bool suspend);
    }
}

namespace torneTec.Common.MessageHandlerInterfaces
{
    public enum DialogResultCode { DSResultOk = 1, DSResultCancel = 2, DSResultYes = 6, DSResultNo = 7 }
}

namespace torneTec.Common.MessageHandler
{
    using torneTec.Common.MessageHandlerInterfaces;

    public enum Severity { SeverityError, SeverityWarning, SeverityHint }

    [Flags]
    public enum DialogFormat
    {
        DialogFormatOkButton = 0x1,
        DialogFormatOkCancelButton = 0x2,
        DialogFormatYesNoButton = 0x4,
        DialogFormatAssociatedDialog = 0x100
    }

    public class BaseMessage
    {
        private readonly Severity m_Severity;
        private readonly List<object> m_Parameters = new List<object>();

        public BaseMessage(Severity severity)
        {
            m_Severity = severity;
        }

        public Severity Severity { get { return m_Severity; } }
        public string ModuleName { get; set; }
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageCode { get; set; }
        public DialogFormat DialogFormat { get; set; }
        public List<object> Parameters { get { return m_Parameters; } }

        public void AddParameter(object parameter)
        {
            m_Parameters.Add(parameter);
        }
    }

    public interface IMessageHandler
    {
        DialogResultCode SubmitMessage(BaseMessage message, object owner = null, object context = null);
        DialogResultCode SubmitChildMessage(int messageCode, Severity severity, DialogFormat format, List<object> parameters);
    }

    /// <summary>Creates the host's message handler (here the console one).</summary>
    public static class MessageHandlerFactory
    {
        public static IMessageHandler CreateMessageHandler(string component, int subModule, string componentName)
        {
            return new torneTec.HostStandIn.ConsoleMessageHandler(component, subModule, componentName);
        }
    }
}

namespace torneTec.Common.MessageHandler.MessageWrapper
{
    using torneTec.Common.MessageHandlerInterfaces;

    public class MessageWrapper
    {
        private readonly IMessageHandler m_Handler;

        public MessageWrapper(string component, int subModule, string componentName)
        {
            m_Handler = MessageHandlerFactory.CreateMessageHandler(component, subModule, componentName);
        }

        public DialogResultCode Submit(BaseMessage message)
        {
            return m_Handler.SubmitMessage(message);
        }

        /// <summary>A context for the work that the message is about; the stand-in only keeps the message.</summary>
        public MessageWrapperContext CreateLazyContext(BaseMessage message)
        {
            return new MessageWrapperContext(message);
        }
    }

    public class MessageWrapperContext : IDisposable
    {
        public MessageWrapperContext(BaseMessage message)
        {
            Message = message;
        }

        public BaseMessage Message { get; private set; }

        public void Dispose()
        {
        }
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.Misc
{
    /// <summary>Holds the wizard modes of the property sheet wrapper.</summary>
    public class PropSheetWizardWrapper
    {
        public enum DSCPropSheetWizard_Mode { DSWIZARD_MODE_WIZARDMODELESS_PE = 1 }
    }

    /// <summary>The host's wizard sheet: shows the pages on the console (see HostStandIn.Wizard).</summary>
    public class DSCPropSheetWizardWrapper : IDisposable
    {
        private Dictionary<int, object> m_PropertyObjects = new Dictionary<int, object>();

        public bool Create(IntPtr parent) { return true; }
        public void SetWizardMode(PropSheetWizardWrapper.DSCPropSheetWizard_Mode mode) { }
        public void SetResizeToPage(bool resize) { }
        public void SetPropertyObjects(Dictionary<int, object> propertyObjects) { m_PropertyObjects = propertyObjects; }
        public void SetSerializeHelper(IntPtr serializer) { }
        public void EnableHelp(IntPtr application) { }

        public IntPtr DoModal()
        {
            return torneTec.HostStandIn.Wizard.Run(m_PropertyObjects) ? new IntPtr(1) : IntPtr.Zero;
        }

        public void Dispose() { }
    }
}
