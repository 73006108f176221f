// Stand-in for the host's interface assembly torneTec.InterfaceDefinitions.PlatformManagement:
// the interfaces, enums, delegates and event argument classes the plug-in uses, declared from
// their callers. Only the event argument classes and the constants hold code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using torneTec.PlatformManagement.Automation;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.InterfaceDefinitions.PlatformManagement
{
    #region Feature manager

    /// <summary>A feature provider named in the feature configuration.</summary>
    public interface IFeatureProvider
    {
        bool Create(object featureManager, object configuration);
        object Feature { get; }
        long VerifyConfiguration();
    }

    /// <summary>The host's coordinator; hands out the command manager.</summary>
    public interface ICoordinator
    {
        object CommandManager { get; }
    }

    public interface IFeatureManager
    {
        object GetFeature(string name);
        object GetPlatformObjectAccess();
        ICoordinator Coordinator { get; }
        void UpdateGUI(FeatureManagerUpdate update, UpdatePlatformEventArgs e);
    }

    public class ComponentStateEventArgs : EventArgs
    {
    }

    public interface IComponentStateEvents
    {
        event EventHandler<ComponentStateEventArgs> OnConnectToOtherComponents;
        event EventHandler<ComponentStateEventArgs> OnRemoveComponentConnections;
        event EventHandler<ComponentStateEventArgs> OnStartupCompleted;
        event EventHandler<ComponentStateEventArgs> OnDisconnect;
    }

    public interface IObjectFactory
    {
        T CreateFromQualifiedName<T>(string name, bool createNew = false, object parameter = null);
    }

    public static class ObjectFactoryTypeNames
    {
        public const string ServiceProvider = "ServiceProvider";
        public const string AddPlatformPropertyObject = "AddPlatformPropertyObject";
        public const string AddPlatformControl = "AddPlatformControl";
        public const string SelectHexFileControl = "SelectHexFileControl";
        public const string SelectHexFilePropertyObject = "SelectHexFilePropertyObject";
        public const string PropSheetWizardWrapper = "PropSheetWizardWrapper";
    }

    public static class PlatformManagementConstants
    {
        public const string s_PlatformManagement = "PlatformManagement";
        public const string s_FeatureProviderProjectExperimentSupport = "ProjectExperimentSupport";
        public const string s_FeatureProviderNavigator = "PlatformNavigator";
        public const string s_FeatureProviderPlatformDialogs = "PlatformDialogs";
        public const string s_FeatureProviderGlobaleStateManager = "GlobalStateManager";

        public static string GetComponentName()
        {
            return "Platform Management";
        }

        public enum Equipment
        {
            PlatformAdd = SupportedProjectExperimentCommands.ADDPLATFORM
        }
    }

    public enum FeatureManagerUpdate { Mark = 1 }

    public class UpdatePlatformEventArgs : EventArgs
    {
        public string m_DisplayText;
        public string m_NodeName;

        public UpdatePlatformEventArgs(string displayText, string nodeName)
        {
            m_DisplayText = displayText;
            m_NodeName = nodeName;
        }
    }

    #endregion

    #region Platforms

    public interface IPlatformObject
    {
        string PoName { get; }
        string PoDisplayName { get; }
        object PoInternalInterfaces { get; }
        PlatformType ProvidedPlatformType { get; }
        bool PoActive { get; }
    }

    public interface IBasePlatform
    {
        void Connect();
        void Disconnect();
        object GetPlatformState(PlatformStates state);
    }

    public interface IPlatformProperties
    {
        bool GetProperty(PlatformProperty property, out object value);
        void SetProperty(PlatformProperty property, object value);
    }

    /// <summary>One property: DeviceMembership and ProjectExperimentMembership share a value.</summary>
    public enum PlatformProperty
    {
        DeviceMembership = 1,
        ProjectExperimentMembership = 1,
        IsInExperimentOnly = 2,
        HexFile = 3,
        IsSimulated = 4,
        GlobalState = 5
    }

    public enum PlatformStates
    {
        Connection = 1,
        psConnect = 1
    }

    public enum ConnectionState
    {
        csObsolete = 0,
        Connected = 1,
        Disconnected = 2,
        CONNECTIONTODEVICESHUTDOWN = 2
    }

    public interface IPlatformGroup
    {
        IEnumerable GetChildren();
    }

    [Guid("8A7C1E30-5B2D-4F61-9C3A-2E4D6B8F0A11")]
    public interface IPlatformObjectAccess
    {
        IPlatformObject GetPlatformObject(string name);
        object GetPlatformObjects();
        object GetPlatformObjectsByType(int kind, long platformType);
        IDictionary SupportedPlatforms { get; }
        void AddHiddenPlatformObject(string name);
        void ClearHiddenPlatformObjects();
        void RemovePlatformObject(IPlatformObject platform);
    }

    public interface IPlatformObjectManager
    {
        bool DestroyPlatform(string name);
    }

    public interface IPlatformCalibration
    {
        bool AddMemoryImage(int processorType, int requestedIndex, out int index);
        bool LoadMemoryImage(int index, string file, torneTec.Common.InterfaceDefinitions.DeviceInterfacesEnums.HexFileFormats format);
        bool RemoveMemoryImage(int index);
    }

    public interface IPlatformAutomation2
    {
        void DownloadRtApplicationWithDialogs(string application, bool silent);
    }

    public class PlatformObjectEventArgs : EventArgs
    {
        public enum EventReason { Internal, External, ExternalRemove, UserAdd, UserLinkRemove }

        private readonly IPlatformObject m_PlatformObject;

        public PlatformObjectEventArgs(PlatformType platformType, IPlatformObject platformObject)
        {
            m_PlatformObject = platformObject;
        }

        public IPlatformObject PlatformObject { get { return m_PlatformObject; } }
        public EventReason Reason { get; set; }
        public object Tag { get; set; }
    }

    public interface IPlaformManagementEvents
    {
        event EventHandler<PlatformObjectEventArgs> OnNewPlatformObject;
        event EventHandler<PlatformObjectEventArgs> OnRemovePlatformObject;
    }

    public interface IPlaformObjectEvents
    {
        event EventHandler<EventArgs> OnUpdate;
        event EventHandler<EventArgs> OnRecreate;
        event EventHandler<UpdatePlatformEventArgs> OnUpdateNode;
    }

    public enum PlatformPropertiesSupplement { Validation = 2 }
    public enum NotifyCommand { GN_REMOVE_FROM_TREE = 3 }

    #endregion

    #region Global state

    public enum GlobalState { NoState = 0, gsHardware = 1, gsPersonality = 2 }
    public enum GlobalNotification { StateInfo = 1 }
    public enum TransitionResult { Disallowed = 0, OK = 1, Failed = 2 }

    public class GlobalStateEventArgs
    {
        private readonly GlobalState m_State;
        private readonly int m_NewValue;
        private readonly int m_OldValue;
        private readonly object[] m_Params;

        public GlobalStateEventArgs(GlobalState state, int newValue, int oldValue, object[] parameters, TransitionResult result)
        {
            m_State = state;
            m_NewValue = newValue;
            m_OldValue = oldValue;
            m_Params = parameters;
            Result = result;
        }

        public GlobalState State { get { return m_State; } }
        public int NewValue { get { return m_NewValue; } }
        public int OldValue { get { return m_OldValue; } }
        /// <summary>The new value; for a notification, its id.</summary>
        public int StateInfo { get { return m_NewValue; } }
        public object Params { get { return m_Params; } }
        public TransitionResult Result { get; set; }
    }

    public delegate void GlobalStateEventHandler(object sender, ref GlobalStateEventArgs e);

    [Guid("3F0B9D52-7C1A-4E88-A6D4-91B2C3E5F702")]
    public interface IGlobalStateProvider
    {
        bool GetGlobalState(GlobalState state, out int value);
        bool SetGlobalState(GlobalState state, int value, object[] infos, out TransitionResult success);
        bool SendGlobalNotification(GlobalNotification notification, object[] infos);
        event GlobalStateEventHandler GlobalNotification;
        event GlobalStateEventHandler StateChange;
        event GlobalStateEventHandler StateChanged;
        event GlobalStateEventHandler StateChanging;
    }

    #endregion

    #region Other features

    public interface IAddPlatformPreselectionProvider
    {
        int PreSelectedPlatform { get; set; }
    }

    public delegate void AddPlatformEventHandler(PlatformObjectEventArgs e);
    public delegate void RemovePlatformEventHandler(PlatformObjectEventArgs e);

    public interface IAddPlatformProvider
    {
        void AddPlatformToExperiment(IPlatformObject platform);
        void AddPlatformToProject(IPlatformObject platform);
        event AddPlatformEventHandler PlatformAddedToExperiment;
        event AddPlatformEventHandler PlatformAddedToProject;
        event RemovePlatformEventHandler PlatformRemovedFromExperiment;
        event RemovePlatformEventHandler PlatformRemovedFromProject;
    }

    public interface IAddPlatformProviderInternal
    {
        Automation.IAddPlatformPropertyObjectInternal AddPlatformPoInternal { get; }
    }

    public interface IConfigurePlatform
    {
        void ConfigurePlatform(IPlatformObject platform);
    }

    public interface IPlatformDialogs
    {
        void HandleDeviceContextMenuEntry(IPlatformObject platform, string nodePath, int commandId);
    }

    public enum SelectionChangedOriginator { NAVIGATOR_TREE = 1 }

    public interface ISelectedPlatformProvider
    {
        void SetSelectedPlatform(string platformName, string nodePath, SelectionChangedOriginator originator);
    }

    public interface ISdfParser
    {
        string GetTargetPath(string sdfFile);
    }

    public interface IPlatformIconProvider
    {
        int IconOffset { get; }
        int StateIconOffset { get; }
    }

    public interface IPlatformNavigatorProvider
    {
        ImageList GetExperimentIconsList();
        ImageList GetExperimentStateIconsList();
    }

    public interface IUserManagerProvider
    {
        object RegisterUserData(int levels, Guid userDataObject);
        event EventHandler<EventArgs> Serialize;
        event EventHandler<EventArgs> Deserialize;
    }

    /// <summary>Handed to Serialize/Deserialize subscribers as the sender.</summary>
    public interface IUserManagerData
    {
        bool GetData(string path, out object data);
        bool SetData(string path, object data);
    }

    public interface IPageInfo
    {
        object PropertyObject { get; }
        int Priority { get; }
    }

    #endregion

    #region Project and experiment support

    public enum DSRootNavigatorItemTypes
    {
        PLATFORM_TYPE = 6,
        PM_GROUP_MEMBER = 7,
        PLATFORM_MANAGEMENT_ROOT_ITEM = 8,
        PM_GROUP = 9
    }

    /// <summary>Context command ids, kept clear of 10-99.</summary>
    public enum SupportedProjectExperimentCommands
    {
        ADDPLATFORM = 101,
        CONFIGUREPLATFORM = 102,
        CONNECTPLATFORM = 103,
        RESETDD = 104
    }

    public delegate void OnCommandEventHandler(ref CommandEventArgs e);
    public delegate void OnCommandMultipleItemsEventHandler(CommandMultipleItemsEventArgs e);
    public delegate void OnProvideCommandsEventHandler(ref ProvideCommandsEventArgs e);
    public delegate void OnProvideCommandsMultipleItemsEventHandler(ProvideCommandsMultipleItemsEventArgs e);
    public delegate void OnProvideWizardPagesHandler(ref ProvideWizardPagesEventArgs e);
    public delegate void OnRemoveItemHandler(ref RemoveItemEventArgs e);
    public delegate void OnProjectExperimentUpdateHandler(ProjectExperimentUpdateArgs e);
    public delegate void OnExperimentInformationSerialisationHandler(OnExperimentInformationSerialisationArgs e);
    public delegate void OnItemEventHandler(ItemEventArgs e);
    public delegate void OnFocusEventHandler(FocusEventArgs e);
    public delegate void OnInsertItemsEventHandler(InsertItemsEventArgs e, ref int result);

    public interface IProjectExperimentSupportEvents
    {
        event OnCommandEventHandler OnCommand;
        event OnCommandMultipleItemsEventHandler OnCommandMultipleItems;
        event OnProvideCommandsEventHandler OnProvideCommands;
        event OnProvideCommandsMultipleItemsEventHandler OnProvideCommandsMultipleItems;
        event OnProvideWizardPagesHandler OnProvideWizardPages;
        event OnExperimentInformationSerialisationHandler OnReadExperimentInformation;
        event OnExperimentInformationSerialisationHandler OnReadProjectInformation;
        event OnExperimentInformationSerialisationHandler OnSaveProjectInformation;
        event OnExperimentInformationSerialisationHandler OnSaveExperimentInformation;
        event OnExperimentInformationSerialisationHandler OnReadLegacyExperimentInformation;
        event OnInsertItemsEventHandler OnInsertItems;
        event OnProjectExperimentUpdateHandler OnExperimentUpdated;
        event OnProjectExperimentUpdateHandler OnExperimentUpdating;
        event OnProjectExperimentUpdateHandler OnProjectUpdated;
        event OnProjectExperimentUpdateHandler OnProjectUpdating;
        event OnItemEventHandler OnReloadItemData;
        event OnRemoveItemHandler OnRemoveItem;
        event OnFocusEventHandler OnGainFocus;
        event OnFocusEventHandler OnLoseFocus;
    }

    public class CommandEventArgs
    {
        private readonly IDSNavigatorItem m_NavigatorItem;
        private readonly int m_CommandID;

        public CommandEventArgs(IDSNavigatorItem navigatorItem, int commandID)
        {
            m_NavigatorItem = navigatorItem;
            m_CommandID = commandID;
        }

        public object NavigatorItem { get { return m_NavigatorItem; } }
        public int CommandID { get { return m_CommandID; } }
        public bool CommandHandled { get; set; }
        public IPlatformObject PlatformObject { get; set; }
    }

    public class ProvideCommandsEventArgs
    {
        public ProvideCommandsEventArgs(IDSNavigatorItem navigatorItem, List<string> commands, List<int> ids, List<int> keys, int defaultCommand)
        {
            NavigatorItem = navigatorItem;
            Commands = commands;
            Ids = ids;
            Keys = keys;
            Default = defaultCommand;
        }

        public object NavigatorItem { get; private set; }
        public List<string> Commands { get; private set; }
        public List<int> Ids { get; private set; }
        public List<int> Keys { get; private set; }
        public int Default { get; set; }
    }

    public class CommandMultipleItemsEventArgs
    {
        public CommandMultipleItemsEventArgs(List<object> items, int commandID)
        {
            Items = items;
            CommandID = commandID;
        }

        public List<object> Items { get; private set; }
        public int CommandID { get; private set; }
    }

    public class ProvideCommandsMultipleItemsEventArgs
    {
        public ProvideCommandsMultipleItemsEventArgs(List<object> items, List<string> commands, List<int> ids, List<int> keys, int defaultCommand)
        {
            Items = items;
            Commands = commands;
            Ids = ids;
            Keys = keys;
            Default = defaultCommand;
        }

        public List<object> Items { get; private set; }
        public List<string> Commands { get; private set; }
        public List<int> Ids { get; private set; }
        public List<int> Keys { get; private set; }
        public int Default { get; set; }
    }

    public class ProvideWizardPagesEventArgs
    {
        private readonly List<IPageInfo> m_Pages = new List<IPageInfo>();

        public ProvideWizardPagesEventArgs(int purpose)
        {
            Purpose = purpose;
        }

        public int Purpose { get; private set; }
        public IEnumerable Pages { get { return m_Pages; } }

        public void AddWizardPage(IPageInfo page)
        {
            m_Pages.Add(page);
        }
    }

    public class RemoveItemEventArgs
    {
        public RemoveItemEventArgs(IDSNavigatorItem navigatorItem)
        {
            NavigatorItem = navigatorItem;
        }

        public object NavigatorItem { get; private set; }
        public int Result { get; set; }
    }

    public class ProjectExperimentUpdateArgs
    {
        public ProjectExperimentUpdateArgs(object currentProjectOrExperiment, UpdateReason reason)
        {
            CurrentProjectOrExperiment = currentProjectOrExperiment;
            Reason = reason;
        }

        public object CurrentProjectOrExperiment { get; private set; }
        public UpdateReason Reason { get; private set; }
    }

    public class OnExperimentInformationSerialisationArgs
    {
        public OnExperimentInformationSerialisationArgs(torneTec.Common.Serialization.IDSSerialize stream)
        {
            Stream = stream;
        }

        public torneTec.Common.Serialization.IDSSerialize Stream { get; private set; }
    }

    public class ItemEventArgs
    {
        public ItemEventArgs(IDSNavigatorItem item)
        {
            Item = item;
        }

        public IDSNavigatorItem Item { get; private set; }
    }

    public class InsertItemsEventArgs
    {
        public InsertItemsEventArgs(IDSNavigatorItem item, IDSNavigatorItem parentItem, int flags)
        {
            Item = item;
            ParentItem = parentItem;
            Flags = flags;
        }

        public IDSNavigatorItem Item { get; private set; }
        public IDSNavigatorItem ParentItem { get; private set; }
        public int Flags { get; private set; }
    }

    public class FocusEventArgs
    {
        public FocusEventArgs(ArrayList selectedItems, int cookie)
        {
            SelectedItems = selectedItems;
            Cookie = cookie;
        }

        public ArrayList SelectedItems { get; private set; }
        public int Cookie { get; private set; }
    }

    /// <summary>Project/experiment helper that other components call (ProjectExperimentSupportProvider).</summary>
    public interface IProjectExperimentHelper
    {
        object GetActiveExperiment();
        string GetActiveExperimentsName();
        object GetActiveProject();
        bool IsPlatformInExperiment(IPlatformObject platformObject);
        bool IsPlatformInProject(IPlatformObject platformObject);
        bool IsPlatformNameInStream(object stream, string name);
        List<IPlatformObject> GetAllPlatformObjectsFromActiveExperiment();
        List<IPlatformObject> GetAllPlatformObjectsFromActiveProject();
        void AddPlatformToExperiment(object experiment, IPlatformObject platformObject);
        IDSNavigatorItem4 CreateNavigatorItemByPlatformObject(IPlatformObject platformObject);
        void AddPlatformToCurrentProject(IPlatformObject platformObject);
        void AppendInfoText(string platformName, string infoText);
        bool IsPlatformNameInAnyExperiment(string platformName, out string[] experimentNames);
        bool IsMPMemberInExperiment(IPlatformObject platformObject);
        bool IsMPMemberInProject(IPlatformObject platformObject);
        IPlatformObject GetCorrespondingPlatformObject(object navigatorItem);
        IPlatformObject GetMpGroupParent(object navigatorItem);
        bool IsMpMemberItem(object navigatorItem);
        bool IsPlatformItem(object navigatorItem);
        void RemoveNavigatorItemForPlatformObject(IPlatformObject po, bool inProject);
        object GetCorrespondingMpMemberItem(IPlatformObject mpMember, bool fromProject);
        object GetCorrespondingPlatformItem(IPlatformObject platform, bool fromProject);
        void SelectNavigatorItem(object navigatorItem);
        INavigatorItemSupportEvents GetNewNavigatorEventsObject(IPlatformObject platform, bool mpMember, bool projectItem);
    }

    public delegate void ItemChangedHandler(IDSNavigatorItem item, string property);
    public delegate int ItemChangingHandler(IDSNavigatorItem item, string property);
    public delegate void ItemClickedHandler(IDSNavigatorItem item, int firstSelection);
    public delegate void ItemSelectedHandler(IDSNavigatorItem item, int selectedCount);
    public delegate void ItemVisibleHandler(IDSNavigatorItem item, int visible);
    public delegate int ItemVisibilityChangingHandler(IDSNavigatorItem item, int visible);
    public delegate void ItemExpandedHandler(IDSNavigatorItem item, TreeExpandOptions expandAction);

    public delegate void OnItemChangedEventHandler(IDSNavigatorItem item, string property);
    public delegate int OnItemChangingEventHandler(IDSNavigatorItem item, string property);
    public delegate void OnItemClickedEventHandler(IDSNavigatorItem item, int firstSelection);
    public delegate void OnItemExpandedEventHandler(IDSNavigatorItem item, TreeExpandOptions expandAction);
    public delegate void OnItemSelectedEventHandler(IDSNavigatorItem item, int selectedCount);
    public delegate int OnItemVisibilityChangingEventHandler(IDSNavigatorItem item, int visible);
    public delegate void OnItemVisibleEventHandler(IDSNavigatorItem item, int visible);

    public interface INavigatorItemSupportEvents
    {
        event OnItemChangedEventHandler OnItemChanged;
        event OnItemChangingEventHandler OnItemChanging;
        event OnItemClickedEventHandler OnItemClicked;
        event OnItemExpandedEventHandler OnItemExpanded;
        event OnItemSelectedEventHandler OnItemSelected;
        event OnItemVisibilityChangingEventHandler OnItemVisibilityChanging;
        event OnItemVisibleEventHandler OnItemVisible;
        object RelatedItem { get; }
        bool Advise();
        void Unadvise();
        ItemChangedHandler ItemChangedFunctor { set; }
        ItemChangingHandler ItemChangingFunctor { set; }
        ItemClickedHandler ItemClickedFunctor { set; }
        ItemExpandedHandler ItemExpandedFunctor { set; }
        ItemSelectedHandler ItemSelectedFunctor { set; }
        ItemVisibilityChangingHandler ItemVisibilityChangingFunctor { set; }
        ItemVisibleHandler ItemVisibleFunctor { set; }
    }

    #endregion
}
