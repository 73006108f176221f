using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using torneTec.Common.ComBase;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.ProjectExperimentInternalLib5;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesEnums;
using DeviceInterfacesLib = torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using NavigatorItems = torneTec.Common.ComBase.NavigatorItems;

namespace torneTec.PlatformManagement.FeatureProvider
{
    /// <summary>
    /// This class provides a project and experiment support for all PlatformManagement platforms
    /// </summary>
    [Guid("23797917-ED56-4e4a-96CD-59D9C18E9EF0"), ComVisible(true)]
    [ProgId("torneTec.PlatformManagement.FeatureProvider.ProjectExperimentSupportProvider.2")]
    public class ProjectExperimentSupportProvider : IDSProjectExperimentSupport,
                                                    IFeatureProvider,
                                                    IProjectExperimentSupportEvents,
                                                    IProjectExperimentHelper,
                                                    IDSProjectManagerEvents3,
                                                    IDSLegacyFileImportEvents
    {
        #region members

        private IFeatureManager m_FeatureManager;
        private IPlatformIconProvider m_IconProvider;

        private int m_ProjectManagerEventsCookie = 0;
        private int m_LegacyFileImportEventsCookie = 0;
        #endregion

        #region IFeatureProvider implementation

        /// <summary>
        /// Create of feature.
        /// Beginn of Registry with IFeatureManager Interface
        /// </summary>
        public bool Create(object featureManager, object configuration)
        {
            // A feature manager that does not implement IFeatureManager leaves m_FeatureManager
            // null. VerifyConfiguration then reports DS_E_NOT_IMPLEMENTED, while Create still
            // returns true.
            m_FeatureManager = featureManager as IFeatureManager;
            IComponentStateEvents csEvents = m_FeatureManager as IComponentStateEvents;
            if (csEvents != null)
            {
                csEvents.OnStartupCompleted += new EventHandler<ComponentStateEventArgs>(stateEvents_OnStartupCompleted);
                csEvents.OnConnectToOtherComponents += new EventHandler<ComponentStateEventArgs>(stateEvents_OnConnectToOtherComponents);
                csEvents.OnDisconnect += new EventHandler<ComponentStateEventArgs>(stateEvents_OnDisconnect);
            }
            IPlaformObjectEvents platformEvents = m_FeatureManager as IPlaformObjectEvents;
            if (platformEvents != null)
            {
                // A general update and a recreate both trigger the same full refresh of every
                // platform's icon and state image.
                platformEvents.OnUpdate += new EventHandler<EventArgs>(poEvents_OnUpdateTree);
                platformEvents.OnRecreate += new EventHandler<EventArgs>(poEvents_OnUpdateTree);
                // Single-node updates refresh only the item whose name matches the event's display
                // text.
                platformEvents.OnUpdateNode += new EventHandler<UpdatePlatformEventArgs>(poEvents_OnUpdateNode);
            }
            return true;
        }

        private void stateEvents_OnDisconnect(object sender, ComponentStateEventArgs e)
        {

            // The project manager is looked up again at disconnect rather than cached. If the
            // service is gone, nothing is unadvised.
            System.Runtime.InteropServices.ComTypes.IConnectionPointContainer icpContainer = (ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager4) as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
            if (icpContainer != null)
            {
                System.Runtime.InteropServices.ComTypes.IConnectionPoint icp;
                Guid projectManagerEventsGuid = typeof(IDSProjectManagerEvents).GUID;
                icpContainer.FindConnectionPoint(ref projectManagerEventsGuid, out icp);
                if (icp != null)
                {
                    // Unadvise uses the cookie stored when the sink was advised in
                    // stateEvents_OnConnectToOtherComponents.
                    icp.Unadvise(m_ProjectManagerEventsCookie);
                }
                // The legacy import sink is unadvised with its own cookie.
                Guid legacyFileImportEventsGuid = typeof(IDSLegacyFileImportEvents).GUID;
                icpContainer.FindConnectionPoint(ref legacyFileImportEventsGuid, out icp);
                if (icp != null)
                {
                    icp.Unadvise(m_LegacyFileImportEventsCookie);
                }
            }
        }

        private void stateEvents_OnConnectToOtherComponents(object sender, ComponentStateEventArgs e)
        {
            // The icon provider is fetched in the connect phase, not in Create. The item creation
            // code in this class reads its offsets, and the cast yields null if the feature is
            // missing or of another type.
            m_IconProvider = m_FeatureManager.GetFeature("PlatformIcons") as IPlatformIconProvider;

            IDSProjectManager4 projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager4;
            if (projectManager != null)
            {
                System.Runtime.InteropServices.ComTypes.IConnectionPointContainer icpContainer = projectManager as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
                if (icpContainer != null)
                {
                    System.Runtime.InteropServices.ComTypes.IConnectionPoint icp;
                    Guid projectManagerEventsGuid = typeof(IDSProjectManagerEvents).GUID;
                    icpContainer.FindConnectionPoint(ref projectManagerEventsGuid, out icp);
                    if (icp != null)
                    {
                        // The cookie is kept so stateEvents_OnDisconnect can unadvise the same
                        // sink. If no connection point is found, the cookie stays 0.
                        icp.Advise(this, out m_ProjectManagerEventsCookie);
                    }

                    // The same icp variable is reused for the legacy import connection point. Its
                    // advise cookie is stored separately from the project manager cookie.
                    Guid legacyFileImportEventsGuid = typeof(IDSLegacyFileImportEvents).GUID;
                    icpContainer.FindConnectionPoint(ref legacyFileImportEventsGuid, out icp);
                    if (icp != null)
                    {
                        icp.Advise(this, out m_LegacyFileImportEventsCookie);
                    }
                }
            }
        }

        private void stateEvents_OnStartupCompleted(object sender, ComponentStateEventArgs e)
        {
            IDSProjectManager4 projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager4;
        }

        /// <summary>
        /// Return feature object
        /// </summary>
        public object Feature
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Verify configuration given in Create
        /// </summary>
        /// <returns>Value</returns>
        public System.Int64 VerifyConfiguration()
        {
            // Only a missing feature manager fails verification. The configuration passed to
            // Create is never examined.
            if (m_FeatureManager == null)
                return (System.Int64)(ErrorCode.DS_E_NOT_IMPLEMENTED);

            return (System.Int64)(ErrorCode.DS_OK);
        }

        #endregion

        #region IProjectAndExperimentSupport Members

        /// <summary>
        /// This event is fired when the user selects a command from the context menu.
        /// </summary>
        public event OnCommandEventHandler OnCommand;

        /// <summary>
        /// This event is fired when the user selects a command from the context menu.
        /// The selection can contain items from heterogeneous providers.
        /// </summary>
        public event OnCommandMultipleItemsEventHandler OnCommandMultipleItems;

        /// <summary>
        /// This event is fired to provide context menu commands to be displayed by the navigator.
        /// This event is fired for each component on the selected item's level. Therefore it's
        /// possible that this event is fired for two components on the target level.
        /// </summary>
        public event OnProvideCommandsEventHandler OnProvideCommands;

        /// <summary>
        /// This event is fired to provide context menu commands to be displayed by the navigator.
        /// The selection can contain items from heterogeneous providers.
        /// </summary>
        public event OnProvideCommandsMultipleItemsEventHandler OnProvideCommandsMultipleItems;

        public event OnProvideWizardPagesHandler OnProvideWizardPages;

        /// <summary>
        /// Deserializes the project initialisation data (extends the Experiment). 
        /// This event is fired when a project is loaded from disk.
        /// </summary>
        public event OnExperimentInformationSerialisationHandler OnReadExperimentInformation;

        /// <summary>
        /// Deserializes the project experiment information (extends the Project). 
        /// The event is fired when this component is connected to the navigator.
        /// </summary>
        public event OnExperimentInformationSerialisationHandler OnReadProjectInformation;

        /// <summary>
        /// Serializes the project experiment information (extends the Project).
        /// This event is fired when a project is saved to disk.
        /// </summary>
        public event OnExperimentInformationSerialisationHandler OnSaveProjectInformation;

        /// <summary>
        /// Serializes the project initialisation data (extends the Experiment).
        /// This event is fired when a project is saved to disk.
        /// </summary>
        public event OnExperimentInformationSerialisationHandler OnSaveExperimentInformation;

        /// <summary>
        /// This event is fired when an object is inserted into the navigator.
        /// This event is fired for each component on the source and target level.
        /// Therefore it's possible that this event is fired for four components: the source 
        /// object's component and its level, the target item's component and its level.
        /// </summary>
        public event OnInsertItemsEventHandler OnInsertItems;

        /// <summary>
        /// This method is called in various cases to signal the component that 
        /// an item is modified (sent to the component that created the item).
        /// This event is only fired for known items.
        /// </summary>
        public event OnProjectExperimentUpdateHandler OnExperimentUpdated;
        public event OnProjectExperimentUpdateHandler OnExperimentUpdating;
        public event OnProjectExperimentUpdateHandler OnProjectUpdated;
        public event OnProjectExperimentUpdateHandler OnProjectUpdating;

        /// <summary>
        /// This event is fired to force a loaded item (i.e. an item that has been read from 
        /// a project experiment file) to reload the externally linked configuration data.
        /// </summary>
        public event OnItemEventHandler OnReloadItemData;

        /// <summary>
        /// This event is fired to give the opportunity to delete the items.
        /// This event is fired for each component on the source and target level.
        /// Therefore it's possible that this event is fired for four components: the source 
        /// object's component and its level, the target item's component and its level.
        /// </summary>
        public event OnRemoveItemHandler OnRemoveItem;

        public event OnExperimentInformationSerialisationHandler OnReadLegacyExperimentInformation;

        /// <summary>
        /// Notify all singing component, when an item gains focus. (Namespace Navigator ceased to exist).
        /// </summary>
        public event OnFocusEventHandler OnGainFocus;

        /// <summary>
        /// Notify all singing component, when an item looses focus.  (Namespace Navigator ceased to exist).
        /// </summary>
        public event OnFocusEventHandler OnLoseFocus;

        #region IDSProjectManagerEvents Members

        /// <summary>
        /// Returning 0 declines every file offered by the navigator.
        /// </summary>
        public int CanHandleFile(string FileName, IDSNavigatorItem ParentItem)
        {
            return 0;
        }

        public void Command(IDSNavigatorItem Item, int CommandID)
        {
            string nodePath = "";
            IPlatformObject po = null;
            // Boards address their own "Device" node. For other item types po stays null and
            // nodePath stays empty.
            if (Item.Type == (int)ItemType.itBoard)//Platform
            {
                po = PlatformHelper.GetPlatformObject(Item.Name);
                nodePath = "Device";
            }
            else if (Item.Type == (int)ItemType.itBoardGroup)//MpMember
            {
                po = PlatformHelper.GetPlatformObject(Item.Name);
                // A group member's navigator parent is the group platform's item. The group
                // platform and the member's display name together give the child node path passed
                // to the dialogs feature.
                IPlatformObject poGroup = GetMpGroupParent(Item);
                string name = po != null ? po.PoDisplayName : "";
                nodePath = PlatformHelper.GetChildNodeName(poGroup, name);
            }
            CommandEventArgs e = new CommandEventArgs(Item, CommandID);
            e.PlatformObject = po;
            if (OnCommand != null)
            {
                // Each handler runs inside its own try block. An exception from one subscriber is
                // caught and the remaining subscribers still run. Nothing is rethrown to the
                // navigator.
                foreach (Delegate handler in OnCommand.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(e);
                    }
                    catch (Exception exception)
                    {
                        object target = handler == null ? null : handler.Target;
                        if (target != null)
                        {
                            System.Diagnostics.Trace.WriteLine(string.Format("OnProvideCommands: Unhandled exception ({0}) in {1}.", exception.GetType(), target.ToString()));
                        }
                    }
                }
                // The built-in device context menu handling runs only when no subscriber set
                // CommandHandled. It is inside the subscriber check, so with no OnCommand
                // subscribers the dialogs feature is never asked. Only platform and group member
                // items reach it.
                if (!e.CommandHandled)
                {
                    if (Item.Type == (int)ItemType.itBoard || Item.Type == (int)ItemType.itBoardGroup)//Platform or MpMember
                    {
                        IPlatformDialogs pd = m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderPlatformDialogs) as IPlatformDialogs;
                        if (pd != null)
                        {
                            pd.HandleDeviceContextMenuEntry(po, nodePath, CommandID);
                        }
                    }
                }
            }
        }

        public void CommandMultipleItems(Unknowns Items, int CommandID)
        {
            List<object> items = new List<object>();
            // The COM collection is copied into a plain list so handlers receive an ordinary
            // enumerable. Every element must be an IDSNavigatorItem, or the foreach cast throws.
            foreach (IDSNavigatorItem item in Items)
            {
                items.Add(item);
            }

            CommandMultipleItemsEventArgs e = new CommandMultipleItemsEventArgs(items, CommandID);
            if (OnCommandMultipleItems != null)
            {
                foreach (Delegate handler in OnCommandMultipleItems.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(e);
                    }
                    catch (Exception exception)
                    {
                        object target = handler == null ? null : handler.Target;
                        if (target != null)
                        {
                            System.Diagnostics.Trace.WriteLine(string.Format("OnProvideCommands: Unhandled exception ({0}) in {1}.", exception.GetType(), target.ToString()));
                        }
                    }
                }
            }
        }

        public void CreateReport(string DisplayName, IDSReportCollector ReportStream)
        {
        }

        public string EditReportSettings(string DisplayName)
        {
            return "";
        }

        public void GetReportContentProviders(out Strings DisplayNames, out Strings Settings)
        {
            DisplayNames = new Strings();
            Settings = new Strings();
        }

        public int InsertItem(IDSNavigatorItem Item, IDSNavigatorItem ParentItem, int Flags)
        {
            int result = (int)ErrorCode.DS_OK;
            if (OnInsertItems != null)
            {
                InsertItemsEventArgs args = new InsertItemsEventArgs(Item, ParentItem, Flags);
                // The result is boxed into the argument array so handlers can change it. It starts
                // as DS_OK, so with no handlers, or when all handlers throw, InsertItem returns
                // DS_OK.
                object[] insertResult = { args, result };

                foreach (Delegate handler in OnInsertItems.GetInvocationList())
                {
                    try
                    {
                        // DynamicInvoke spreads the array over the handler's two parameters and
                        // writes a by-reference second parameter back into insertResult[1]. The
                        // same array goes to every handler, so each one sees the value left by the
                        // previous one. Once any handler reports DS_ERROR_UNKNOWN_ITEM, the method
                        // returns that code even if later handlers report something else.
                        handler.DynamicInvoke(insertResult);
                        if ((int)insertResult[1] == (int)ErrorCode.DS_ERROR_UNKNOWN_ITEM)
                        {//We found our platform
                            result = (int)ErrorCode.DS_ERROR_UNKNOWN_ITEM;
                        }
                    }
                    catch (Exception exception)
                    {
                        object target = handler == null ? null : handler.Target;
                        if (target != null)
                        {
                            System.Diagnostics.Trace.WriteLine(string.Format("OnProvideCommands: Unhandled exception ({0}) in {1}.", exception.GetType(), target.ToString()));
                        }
                    }
                }
            }

            return result;
        }

        public void ProvideCommands(IDSNavigatorItem Item, out Strings Commands, out Longs IDs, out Longs Keys, out int Default)
        {
            // This is called only for its side effect of loading the platforms of the active
            // experiment before subscribers build their commands. The returned list is discarded.
            GetAllPlatformObjectsFromActiveExperiment();//make sure the dictionary is filled with platforms

            List<string> commandList = new List<string>();
            List<int> idList = new List<int>();
            List<int> keyList = new List<int>();
            Commands = new Strings();
            Keys = new Longs();
            IDs = new Longs();
            Default = 0;
            ProvideCommandsEventArgs e = new ProvideCommandsEventArgs(Item, commandList, idList, keyList, Default);
            if (OnProvideCommands != null)
            {
                foreach (Delegate handler in OnProvideCommands.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(e);
                    }
                    catch (Exception exception)
                    {
                        object target = handler == null ? null : handler.Target;
                        if (target != null)
                        {
                            System.Diagnostics.Trace.WriteLine(string.Format("OnProvideCommands: Unhandled exception ({0}) in {1}.", exception.GetType(), target.ToString()));
                        }
                    }
                }

                // Subscribers fill the plain lists, which are copied into the COM collections
                // after all handlers ran. With no subscribers, the out collections stay empty and
                // Default stays 0. A default set by a handler is read back from the arguments.
                Default = e.Default;
                foreach (string s in commandList)
                {
                    Commands.Add(s);
                }
                foreach (int i in idList)
                {
                    IDs.Add(i);
                }
                foreach (int i in keyList)
                {
                    Keys.Add(i);
                }
            }

        }

        public void ProvideCommandsMultipleItems(Unknowns Items, out Strings Commands, out Longs IDs, out Longs Keys, out int Default)
        {
            List<object> items = new List<object>();
            foreach (IDSNavigatorItem item in Items)
            {
                items.Add(item);
            }
            List<string> commandList = new List<string>();
            List<int> idList = new List<int>();
            List<int> keyList = new List<int>();
            Commands = new Strings();
            Keys = new Longs();
            IDs = new Longs();
            Default = 0;
            ProvideCommandsMultipleItemsEventArgs e = new ProvideCommandsMultipleItemsEventArgs(items, commandList, idList, keyList, Default);
            if (OnProvideCommandsMultipleItems != null)
            {
                foreach (Delegate handler in OnProvideCommandsMultipleItems.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(e);
                    }
                    catch (Exception exception)
                    {
                        object target = handler == null ? null : handler.Target;
                        if (target != null)
                        {
                            System.Diagnostics.Trace.WriteLine(string.Format("OnProvideCommands: Unhandled exception ({0}) in {1}.", exception.GetType(), target.ToString()));
                        }
                    }
                }

                Default = e.Default;
                foreach (string s in commandList)
                {
                    Commands.Add(s);
                }
                foreach (int i in idList)
                {
                    IDs.Add(i);
                }
                foreach (int i in keyList)
                {
                    Keys.Add(i);
                }
            }

        }

        public void ProvideWizardPages(WizardType Purpose, out Unknowns PPGObjects, out Longs Priorities)
        {
            PPGObjects = new Unknowns();
            Priorities = new Longs();
            if (OnProvideWizardPages != null)
            {
                ProvideWizardPagesEventArgs e = new ProvideWizardPagesEventArgs((int)Purpose);
                // The arguments are passed by reference so a handler may replace them. Pages are
                // read from whatever instance e refers to afterwards. Only the first-level
                // delegate call is made, so one throwing subscriber stops the rest.
                OnProvideWizardPages(ref e);
                // add pages to be displayed
                foreach (IPageInfo pi in e.Pages)
                {
                    // The object and priority collections are filled in step, so index n of both
                    // describes the same page.
                    PPGObjects.Add(pi.PropertyObject);
                    Priorities.Add(pi.Priority);
                }
            }
        }

        public Strings QueryImplicitlyDependentFiles(IDSNavigatorItem Item)
        {
            return new Strings();
        }

        public void ReadExperimentInformation(torneTec.Common.Serialization.IDSSerialize Stream)
        {
            if (this.OnReadExperimentInformation != null)
            {
                OnExperimentInformationSerialisationArgs args = new OnExperimentInformationSerialisationArgs(Stream);

                this.OnReadExperimentInformation(args);
            }
        }

        public void ReadProjectInformation(torneTec.Common.Serialization.IDSSerialize Stream)
        {
            if (this.OnReadProjectInformation != null)
            {
                this.OnReadProjectInformation(new OnExperimentInformationSerialisationArgs(Stream));
            }
        }

        public int ReleaseFileForExternalUse(string FileName)
        {
            // Files are always released at once, because this provider holds none.
            return (int)ErrorCode.DS_OK;
        }

        public void ReloadItemData(IDSNavigatorItem Item)
        {
            if (this.OnReloadItemData != null)
            {
                this.OnReloadItemData(new ItemEventArgs(Item));
            }
        }

        public int RemoveItem(IDSNavigatorItem Item)
        {
            RemoveItemEventArgs args = new RemoveItemEventArgs(Item);
            if (this.OnRemoveItem != null)
            {
                // The Result returned to the navigator is whatever the handlers leave in args.
                // With no subscribers it is the value RemoveItemEventArgs starts with.
                this.OnRemoveItem(ref args);
            }

            return args.Result;
        }

        public void SaveExperimentInformation(torneTec.Common.Serialization.IDSSerialize Stream)
        {
            if (this.OnSaveExperimentInformation != null)
            {
                OnExperimentInformationSerialisationArgs args = new OnExperimentInformationSerialisationArgs(Stream);

                this.OnSaveExperimentInformation(args);
            }
        }

        public void SaveItemData(IDSNavigatorItem Item)
        {
        }

        public void SaveProjectInformation(torneTec.Common.Serialization.IDSSerialize Stream)
        {
            if (this.OnSaveProjectInformation != null)
            {
                this.OnSaveProjectInformation(new OnExperimentInformationSerialisationArgs(Stream));
            }
        }
        #endregion

        #endregion

        #region IProjectExperimentHelper Members

        /// <summary>
        /// Return the ActiveExperiment
        /// </summary>
        /// <returns>The active experiment</returns>
        public object GetActiveExperiment()
        {
            return ProjectExperimentHelper.GetActiveExperiment();
        }

        /// <summary>
        /// Return the name of the active experiment
        /// </summary>
        /// <returns>The active experiment's name</returns>
        public string GetActiveExperimentsName()
        {
            return ProjectExperimentHelper.GetActiveExperimentsName();
        }

        /// <summary>
        /// Return the ActiveProject
        /// </summary>
        /// <returns>The active project</returns>
        public object GetActiveProject()
        {
            return ProjectExperimentHelper.GetActiveProject();
        }

        /// <summary>
        /// Check, if given IPlatformObject is member of the active experiment
        /// </summary>
        /// <param name="platformObject">The platformObject to search for</param>
        /// <returns>true, if the platformObject is in the active experiment</returns>
        public bool IsPlatformInExperiment(IPlatformObject platformObject)
        {
            return platformObject != null ? ProjectExperimentHelper.IsPlatformInExperiment(platformObject) : false;
        }

        /// <summary>
        /// Check, if given IPlatformObject is member of the active project
        /// </summary>
        /// <param name="platformObject">The platformObject to search for</param>
        /// <returns>true, if platformObject is in the active project</returns>
        public bool IsPlatformInProject(IPlatformObject platformObject)
        {
            return platformObject != null ? ProjectExperimentHelper.IsPlatformInProject(platformObject) : false;
        }

        /// <summary>
        /// Check, if a platform with the name is member of the given stream
        /// </summary>
        /// <param name="stream">The stream to search for the platform</param>
        /// <param name="name">The platform name to search for</param>
        /// <returns>true, if platform is in stream</returns>
        public bool IsPlatformNameInStream(object stream, string name)
        {
            torneTec.Common.Serialization.IDSSerialize serializeStream = stream as torneTec.Common.Serialization.IDSSerialize;

            // The argument is checked before the cast, so a non-null stream of another type
            // reaches the helper as null.
            return stream != null ? ProjectExperimentHelper.IsPlatformNameInStream(serializeStream, name) : false;
        }

        /// <summary>
        /// Get all IPlatformObjects of the active experiment
        /// </summary>
        /// <returns></returns>
        public List<IPlatformObject> GetAllPlatformObjectsFromActiveExperiment()
        {
            return ProjectExperimentHelper.GetAllPlatformObjectsFromActiveExperiment(m_FeatureManager);
        }

        /// <summary>
        /// Get all IPlatformObjects of the active project
        /// </summary>
        /// <returns>List of IPlatformObjects</returns>
        public List<IPlatformObject> GetAllPlatformObjectsFromActiveProject()
        {
            return ProjectExperimentHelper.GetAllPlatformObjectsFromActiveProject(m_FeatureManager);
        }
        #endregion

        #region IProjectExperimentHelper2 Members


        /// <summary>
        /// Add a platform to the active experiment
        /// </summary>
        /// <param name="experiment">The experiment to add platform to</param>
        /// <param name="platformObject">The platform to add to the experiment</param>
        public void AddPlatformToExperiment(object experiment, IPlatformObject platformObject)
        {
            IDSExperiment exp = experiment as IDSExperiment;

            if (platformObject != null && exp != null)
            {
                IDSNavigatorItem4 nItem = CreateNavigatorItemByPlatformObject(platformObject);
                if (nItem != null)
                {
                    // Platforms are placed under the "PlatformManagement" root of the experiment,
                    // the same component name that CreateNavigatorItemByPlatformObject stamps on
                    // the item.
                    IDSNavigatorItem root = exp.GetRootItem("PlatformManagement", "");

                    exp.AddItem(nItem, root);
                    IPlatformProperties prop = platformObject as IPlatformProperties;
                    // The platform must implement IPlatformProperties, because this cast is used
                    // without a null check. Group platforms pass the experiment membership on to
                    // every child that has properties.
                    prop.SetProperty(PlatformProperty.IsInExperimentOnly, (int)DeviceMembershipValue.dmExperiment);
                    // MpMember
                    IPlatformGroup pg = prop as IPlatformGroup;
                    if (pg != null)
                    {
                        foreach (IPlatformObject po in pg.GetChildren())
                        {
                            IPlatformProperties devProp = po as IPlatformProperties;
                            if (devProp != null)
                            {
                                devProp.SetProperty(PlatformProperty.IsInExperimentOnly, (int)DeviceMembershipValue.dmExperiment);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Create a new NavigatorItem of IPlatformObject
        /// </summary>
        /// <param name="platformObject">The platform to create a new NavigatorItem for</param>
        /// <returns>The new created NavigatorItem</returns>
        public IDSNavigatorItem4 CreateNavigatorItemByPlatformObject(IPlatformObject platformObject)
        {   // get the project manager from the service provider 
            IDSProjectManager4 projectManager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager4;

            if (projectManager != null)
            {
                // This returns null when the project manager service is missing or NewItem does
                // not yield an IDSNavigatorItem4. Callers then add nothing.
                IDSNavigatorItem4 item = projectManager.NewItem() as IDSNavigatorItem4;
                if (item != null)
                {
                    item.ComponentName = "PlatformManagement";
                    // The item name is the platform name. All later lookups in this class, such as
                    // GetItem and GetPlatformObject, find platform items by this name.
                    item.Name = platformObject.PoName;
                    item.UserDataUnknown = platformObject.PoInternalInterfaces;
                    item.Type = (int)ItemType.itBoard;
                    // The not-linked flag is ORed in so flags already set by NewItem are kept.
                    item.Flags = item.Flags | (int)ItemFlags.itfNotLinked;//The item refers to something that does not exist yet.
                    item.UserDataLong = (int)platformObject.ProvidedPlatformType;
                    // The device target is appended to any targets the new item already has, in
                    // the form "Device::" followed by the platform name.
                    item.Targets = item.Targets + "Device::" + platformObject.PoName;

                    DeviceInterfacesLib.INavigatorNodes prov = platformObject.PoInternalInterfaces as DeviceInterfacesLib.INavigatorNodes;
                    if (prov != null)
                    {
                        Int32 index;
                        prov.GetNodeTreeIcon("Device", out index);
                        // GetNodeTreeIcon returns an index relative to the platform icon set.
                        // IconOffset moves it into the navigator's shared image list, so tree icon
                        // 3 with IconOffset 100 becomes image 103. m_IconProvider is assigned only
                        // in stateEvents_OnConnectToOtherComponents. Calling this before that
                        // phase, or when the "PlatformIcons" feature is absent, dereferences null
                        // here.
                        item.Icon = index + m_IconProvider.IconOffset;
                        prov.GetNodeStateOverlay("Device", out index);
                        // The provider's state overlay is remapped into the navigator's state
                        // image list. Only overlays 5 and 6 get their own image, at
                        // StateIconOffset + 1 and StateIconOffset + 2. For example, with
                        // StateIconOffset 40, overlay 6 becomes 42. Every other overlay falls back
                        // to StateIconOffset itself, so a new overlay value shows the base state
                        // image until it is added to this check.
                        if (index == (int)DeviceInterfacesLib.StateIconIndex.CONNECTED_TO_DEVICES || index == (int)DeviceInterfacesLib.StateIconIndex.CONNECTIONTODEVICESHUTDOWN)
                        {
                            index = index - 4 + m_IconProvider.StateIconOffset;
                        }
                        else
                            index = m_IconProvider.StateIconOffset;
                        item.StateImage = index;

                        String text;
                        prov.GetNodeText("Device", out text);
                        item.DisplayName = text;
                    }
                    // The item is linked to itself, and ExtendedFlags is replaced outright, not
                    // combined.
                    item.LinkedItem = item;
                    item.ExtendedFlags = (int)ItemExtendedFlags.xifPartOfOrigCatalog;
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Add a platform to the current project
        /// </summary>
        /// <param name="platformObject">The platform to add to the project</param>
        public void AddPlatformToCurrentProject(IPlatformObject platformObject)
        {
            IDSProject proj = ProjectExperimentHelper.GetActiveProject();
            if (platformObject != null && proj != null)
            {
                IDSNavigatorItem4 nItem = CreateNavigatorItemByPlatformObject(platformObject);
                if (nItem != null)
                {
                    IDSNavigatorItem root = proj.GetRootItem("PlatformManagement", "");

                    proj.AddItem(nItem, root);
                    IPlatformProperties prop = platformObject as IPlatformProperties;
                    // Adding to the project marks the platform and all group children as global,
                    // the counterpart of dmExperiment in AddPlatformToExperiment.
                    prop.SetProperty(PlatformProperty.IsInExperimentOnly, (int)DeviceMembershipValue.dmGlobal);

                    // MpMember
                    IPlatformGroup pg = prop as IPlatformGroup;
                    if (pg != null)
                    {
                        foreach (IPlatformObject po in pg.GetChildren())
                        {
                            IPlatformProperties devProp = po as IPlatformProperties;
                            if (devProp != null)
                            {
                                devProp.SetProperty(PlatformProperty.IsInExperimentOnly, (int)DeviceMembershipValue.dmGlobal);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region IProjectExperimentHelper3 Members

        /// <summary>
        /// Appends infotext to a platformItem
        /// </summary>
        /// <param name="platformName">Name of the platform to get from active experiment</param>
        /// <param name="infoText">The text to append</param>
        public void AppendInfoText(string platformName, string infoText)
        {
            IDSNavigatorItem item = ProjectExperimentHelper.GetPlatformItemFromActiveExperiment(platformName);
            if (item != null)
            {
                item.AppendInfoText(infoText);
            }
        }
        #endregion

        #region helpers
        private void poEvents_OnUpdateNode(object sender, UpdatePlatformEventArgs e)
        {
            IDSExperiment experiment = ProjectExperimentHelper.GetActiveExperiment();
            IDSProjectManager manager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;
            if (m_FeatureManager != null && experiment != null && manager != null)
            {
                IPlatformObjectAccess platformAccess = (IPlatformObjectAccess)m_FeatureManager.GetPlatformObjectAccess();
                IPlatformIconProvider icons = (IPlatformIconProvider)m_FeatureManager.GetFeature("PlatformIcons");

                // The new item serves only as a search key of type and name. It is never added to
                // a tree.
                IDSNavigatorItem nItem = manager.NewItem();
                if (nItem != null)
                {
                    nItem.Type = (int)ItemType.itBoard;
                    nItem.Name = e.m_DisplayText;
                    // The experiment is searched first. The project is searched only when the
                    // experiment has no matching item, so an item present in both is refreshed
                    // only in the experiment.
                    IDSNavigatorItem item = experiment.GetItem(nItem, (int)ItemType.itNone, 0);
                    if (item == null) //maybe it's in the project
                    {
                        IDSProject project = ProjectExperimentHelper.GetActiveProject();
                        if (project != null)
                        {
                            item = project.GetItem(nItem, (int)ItemType.itNone, 0);
                        }
                    }
                    if (item != null)
                    {
                        IPlatformObject po = platformAccess.GetPlatformObject(e.m_DisplayText);
                        if (po != null)
                        {
                            DeviceInterfacesLib.INavigatorNodes prov = po.PoInternalInterfaces as DeviceInterfacesLib.INavigatorNodes;
                            if (prov != null)
                            {
                                Int32 index;
                                prov.GetNodeTreeIcon("Device", out index);
                                index += icons.IconOffset;
                                item.Icon = index;
                                prov.GetNodeStateOverlay("Device", out index);
                                if (index == (int)DeviceInterfacesLib.StateIconIndex.CONNECTED_TO_DEVICES || index == (int)DeviceInterfacesLib.StateIconIndex.CONNECTIONTODEVICESHUTDOWN)
                                    index = index - 4 + icons.StateIconOffset;
                                else
                                    index = icons.StateIconOffset;
                                item.StateImage = index;
                            }
                        }
                    }
                }
            }
        }

        private void poEvents_OnUpdateTree(object sender, EventArgs e)
        {
            IDSExperiment experiment = ProjectExperimentHelper.GetActiveExperiment();
            IDSProject project = ProjectExperimentHelper.GetActiveProject();
            IDSProjectManager manager = ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID) as IDSProjectManager;
            if (m_FeatureManager != null && experiment != null && manager != null)
            {
                IPlatformObjectAccess platformAccess = (IPlatformObjectAccess)m_FeatureManager.GetPlatformObjectAccess();
                IPlatformIconProvider icons = (IPlatformIconProvider)m_FeatureManager.GetFeature("PlatformIcons");

                // GetPlatformObjects must return a Dictionary of string to IPlatformObject, or the
                // cast yields null and the loop throws. Group children are refreshed as member
                // items under their own names.
                foreach (IPlatformObject po in (platformAccess.GetPlatformObjects() as Dictionary<string, IPlatformObject>).Values)
                {
                    UpdateState(experiment, project, manager, icons, po, ItemType.itBoard);
                    IPlatformGroup pg = po as IPlatformGroup;
                    if (pg != null)
                    {
                        foreach (IPlatformObject child in pg.GetChildren())
                        {
                            UpdateState(experiment, project, manager, icons, child, ItemType.itBoardGroup);
                        }
                    }
                }
            }
        }

        static private void UpdateState(IDSExperiment experiment, IDSProject project, IDSProjectManager projectManager, IPlatformIconProvider platformIcon, IPlatformObject po, ItemType navigatorItemType)
        {
            // This is static, so the icon offsets come only from the platformIcon argument.
            IDSNavigatorItem nItem = projectManager.NewItem();
            if (nItem != null)
            {
                nItem.Type = (int)navigatorItemType;
                nItem.Name = po.PoName;
                // Unlike poEvents_OnUpdateNode, this refreshes both the experiment item and the
                // project item when a platform appears in both.
                IDSNavigatorItem item = experiment.GetItem(nItem, (int)ItemType.itNone, 0);
                if (item != null)
                {
                    DeviceInterfacesLib.INavigatorNodes prov = po.PoInternalInterfaces as DeviceInterfacesLib.INavigatorNodes;
                    if (prov != null)
                    {
                        Int32 index;
                        prov.GetNodeTreeIcon("Device", out index);
                        index += platformIcon.IconOffset;
                        item.Icon = index;
                        prov.GetNodeStateOverlay("Device", out index);
                        if (index == (int)DeviceInterfacesLib.StateIconIndex.CONNECTED_TO_DEVICES || index == (int)DeviceInterfacesLib.StateIconIndex.CONNECTIONTODEVICESHUTDOWN)
                            index = index - 4 + platformIcon.StateIconOffset;
                        else
                            index = platformIcon.StateIconOffset;
                        item.StateImage = index;
                    }
                }
                item = project.GetItem(nItem, (int)ItemType.itNone, 0);//maybe it's in the project
                if (item != null)
                {
                    DeviceInterfacesLib.INavigatorNodes prov = po.PoInternalInterfaces as DeviceInterfacesLib.INavigatorNodes;
                    if (prov != null)
                    {
                        Int32 index;
                        prov.GetNodeTreeIcon("Device", out index);
                        index += platformIcon.IconOffset;
                        item.Icon = index;
                        prov.GetNodeStateOverlay("Device", out index);
                        if (index == (int)DeviceInterfacesLib.StateIconIndex.CONNECTED_TO_DEVICES || index == (int)DeviceInterfacesLib.StateIconIndex.CONNECTIONTODEVICESHUTDOWN)
                            index = index - 4 + platformIcon.StateIconOffset;
                        else
                            index = platformIcon.StateIconOffset;
                        item.StateImage = index;
                    }
                }
            }
        }
        #endregion

        #region IDSProjectManagerEvents Members

        #region IDSProjectManagerEvents3 Members
        public void ExperimentUpdated(IDSExperiment Experiment, UpdateReason Reason)
        {
            if (this.OnExperimentUpdated != null)
            {
                this.OnExperimentUpdated(new ProjectExperimentUpdateArgs(Experiment, Reason));
            }
        }

        public void ExperimentUpdating(IDSExperiment Experiment, UpdateReason Reason)
        {
            if (this.OnExperimentUpdating != null)
            {
                this.OnExperimentUpdating(new ProjectExperimentUpdateArgs(Experiment, Reason));
            }
        }

        public void ProjectUpdated(IDSProject Project, UpdateReason Reason)
        {
            if (this.OnProjectUpdated != null)
            {
                this.OnProjectUpdated(new ProjectExperimentUpdateArgs(Project, Reason));
            }
        }

        public void ProjectUpdating(IDSProject Project, UpdateReason Reason)
        {
            if (this.OnProjectUpdating != null)
            {
                this.OnProjectUpdating(new ProjectExperimentUpdateArgs(Project, Reason));
            }
        }
        #endregion 

        /// <summary>
        /// Both action-finished callbacks return 0 for every turn.
        /// </summary>
        public int ExperimentActionFinished(IDSExperiment Experiment, torneTec.ProjectExperimentInternalLib5.UpdateReason Reason, int Turn)
        {
            return 0;
        }

        public void GainFocus(NavigatorItems SelectedItems, int Cookie)
        {
            if (this.OnGainFocus != null)
            {
                // The COM selection is copied into an ArrayList in the same order, so handlers
                // never hold the navigator's collection itself.
                ArrayList arr = new ArrayList(SelectedItems.Count);
                for (int i = 0; i < SelectedItems.Count; i++)
                {
                    arr.Insert(i, SelectedItems.Item(i));
                }
                FocusEventArgs fea = new FocusEventArgs(arr, Cookie);
                this.OnGainFocus(fea);
            }
        }

        public void ItemUpdated(IDSNavigatorItem Item, UpdateReason Reason)
        {
        }

        public void ItemUpdating(IDSNavigatorItem Item, UpdateReason Reason)
        {
        }

        public void LoseFocus(NavigatorItems SelectedItems, int Cookie)
        {
            if (this.OnLoseFocus != null)
            {
                ArrayList arr = new ArrayList(SelectedItems.Count);
                for (int i = 0; i < SelectedItems.Count; i++)
                {
                    arr.Insert(i, SelectedItems.Item(i));
                }
                FocusEventArgs fea = new FocusEventArgs(arr, Cookie);
                this.OnLoseFocus(fea);
            }
        }

        public int ProjectActionFinished(IDSProject Project, torneTec.ProjectExperimentInternalLib5.UpdateReason Reason, int Turn)
        {
            return 0;
        }

        public void ProjectRootUpdated()
        {

        }

        public void ProjectRootUpdating()
        {

        }
        #endregion

        #region IProjectExperimentHelper3 Members


        /// <summary>
        /// Determines, if a platform (by name) is currently registered in any active  experiment
        /// </summary>
        /// <param name="platformName">Platform name</param>
        /// <param name="experimentNames">Return the name of all experiments, where the platform exists</param>
        /// <returns>true if the platfrom exists in at least one experiment, else false.</returns>
        public bool IsPlatformNameInAnyExperiment(string platformName, out string[] experimentNames)
        {
            return ProjectExperimentHelper.IsPlatformInAnyExperiment(platformName, out experimentNames);
        }

        /// <summary>
        /// Determines, if a MP-Member (platform that is used within group platform) is currently registered in the active experiment.
        /// The """real""" platform should also be an MP-Member then.
        /// </summary>
        /// <param name="platformObject">MP-Member platform</param>
        /// <returns>true if the platform has a representative heddel in the active expriment. Else false.</returns>
        public bool IsMPMemberInExperiment(IPlatformObject platformObject)
        {
            return ProjectExperimentHelper.IsMPMemberInExperiment(platformObject);
        }

        /// <summary>
        /// Determines, if a MP-Member (platform that is used within group platform) is currently registered in the active project.
        /// The """real""" platform should also be an MP-Member then.
        /// </summary>
        /// <param name="platformObject">MP-Member platform</param>
        /// <returns>true if the platform has a representative heddel in the project. Else false.</returns>
        public bool IsMPMemberInProject(IPlatformObject platformObject)
        {
            return ProjectExperimentHelper.IsMPMemberInProject(platformObject);
        }

        /// <summary>
        /// For a given IDSNavigatorItem, get the corresponding IPlatformObject.
        /// </summary>
        /// <param name="navigatorItem">The navigator item to get platform from</param>
        /// <returns>The real corresponding IPlatformObject, or null</returns>
        public IPlatformObject GetCorrespondingPlatformObject(object navigatorItem)
        {
            // navigatorItem must be an IDSNavigatorItem. A null or other object throws, because
            // the result of the as-cast is dereferenced.
            return PlatformHelper.GetPlatformObject((navigatorItem as IDSNavigatorItem).Name);
        }

        /// <summary>
        /// For a given IDSNavigatorItem of a MP-Member, get the IPlatformObject associated with the MP-Member Group node.
        /// </summary>
        /// <param name="navigatorItem">The navigator item of a MP-Member</param>
        /// <returns>The real IPlatformObject that is associated with the MP-Member Group node.</returns>
        public IPlatformObject GetMpGroupParent(object navigatorItem)
        {
            // This returns null for a top-level item that has no parent.
            IDSNavigatorItem parentNavigatorItem = (navigatorItem as IDSNavigatorItem).Parent;
            return parentNavigatorItem != null ? GetCorrespondingPlatformObject(parentNavigatorItem) : null;
        }

        /// <summary>
        /// Check if a navigator item represents a MP-Member node
        /// </summary>
        /// <param name="navigatorItem">NavigatorItem to check</param>
        /// <returns>true if navigatorItem represents a MP-Member node</returns>
        public bool IsMpMemberItem(object navigatorItem)
        {
            // A non-navigator argument makes item null and throws on the Type read.
            IDSNavigatorItem item = navigatorItem as IDSNavigatorItem;
            return (ItemType)item.Type == ItemType.itBoardGroup;
        }

        /// <summary>
        /// Check if a navigator item represents a Platform node
        /// </summary>
        /// <param name="navigatorItem">NavigatorItem to check</param>
        /// <returns>true if navigatorItem represents a Platform node</returns>
        public bool IsPlatformItem(object navigatorItem)
        {
            IDSNavigatorItem item = navigatorItem as IDSNavigatorItem;
            return (ItemType)item.Type == ItemType.itBoard;
        }

        /// <summary>
        /// Removes a NavigatorItem from an Experiment or a Project
        /// </summary>
        /// <param name="po">IPlatformObject to get NavigatorItem to be removed for</param>
        /// <param name="inProject">Indicates if NavigatorItem is from Project (true) or Experiment (false)</param>
        public void RemoveNavigatorItemForPlatformObject(IPlatformObject po, bool inProject)
        {
            if (inProject == true) //it's our global node in the project
            {
                IDSNavigatorItem4 globalItem = ProjectExperimentHelper.GetProjectGlobalPlatformItem(po.PoName);
                if (globalItem != null)
                {
                    // Inside a project the experiment holds a clone of the global item, so the
                    // clone is removed from the experiment before the global item is removed from
                    // the project.
                    if (ProjectExperimentHelper.IsPlatformInExperiment(po))
                    {//within a project the experiment references clones of the global items in the project; the clones will lost knowleadge about our hash list in the ProjectAndExperimentSupport.
                        IDSNavigatorItem4 niInExperiment = ProjectExperimentHelper.GetPlatformObjectsNavigatorItemInExperiment(po, ProjectExperimentHelper.GetActiveExperiment(), (int)ItemType.itBoard) as IDSNavigatorItem4;
                        ProjectExperimentHelper.GetActiveExperiment().RemoveItem(niInExperiment);
                    }
                    ProjectExperimentHelper.GetActiveProject().RemoveItem(globalItem);
                }
                else System.Diagnostics.Debug.Assert(false);
            }
            else//it's a experiment platform node, but we also have to check the global node in the active project.
            {
                // Experiment-only removal leaves any project item with the same platform
                // untouched.
                IDSNavigatorItem4 niInExperiment = ProjectExperimentHelper.GetPlatformObjectsNavigatorItemInExperiment(po, ProjectExperimentHelper.GetActiveExperiment(), (int)ItemType.itBoard) as IDSNavigatorItem4;
                ProjectExperimentHelper.GetActiveExperiment().RemoveItem(niInExperiment);
            }
        }

        /// <summary>
        /// Get a NavigatorItem of type MPMember of a platform from Project or Experiment
        /// </summary>
        /// <param name="mpMember">Platform to get MPMember NavigatorItem for</param>
        /// <param name="fromProject">Experiment (false) or Project (true) where to look for NavigatorItem</param>
        /// <returns/>
        public object GetCorrespondingMpMemberItem(IPlatformObject mpMember, bool fromProject)
        {
            if (fromProject)
            {
                return ProjectExperimentHelper.GetPlatformItemFromActiveProject(mpMember.PoName, (int)ItemType.itBoardGroup);
            }
            else
            {
                return ProjectExperimentHelper.GetPlatformItemFromActiveExperiment(mpMember.PoName, (int)ItemType.itBoardGroup);
            }
        }

        /// <summary>
        /// Get a NavigatorItem for platform from Project or Experiment
        /// </summary>
        /// <param name="platform">Platform to get NavigatorItem for</param>
        /// <param name="fromProject">Experiment (false) or Project (true) where to look for NavigatorItem</param>
        /// <returns/>
        public object GetCorrespondingPlatformItem(IPlatformObject platform, bool fromProject)
        {
            if (fromProject)
            {
                return ProjectExperimentHelper.GetPlatformItemFromActiveProject(platform.PoName, (int)ItemType.itBoard);
            }
            else
            {
                return ProjectExperimentHelper.GetPlatformItemFromActiveExperiment(platform.PoName, (int)ItemType.itBoard);
            }
        }

        /// <summary>
        /// Select a NavigatorItem
        /// </summary>
        /// <param name="navigatorItem">NavigatorItem to select</param>
        public void SelectNavigatorItem(object navigatorItem)
        {
            (navigatorItem as IDSNavigatorItem3).Select();
        }

        /// <summary>
        /// Get INavigatorItemSupportEvents from NavigatorItem
        /// </summary>
        /// <param name="platform">IPlatformObject to create INavigatorItemSupportEvents for</param>
        /// <returns>Object of INavigatorItemSupportEvents</returns>
        public INavigatorItemSupportEvents GetNewNavigatorEventsObject(IPlatformObject platform, bool mpMember, bool projectItem)
        {
            // The mpMember flag selects the item type searched: group member items when true,
            // board items when false. projectItem selects project or experiment. null is returned
            // when no matching item exists.
            if (mpMember)
            {
                IDSNavigatorItem item = GetCorrespondingMpMemberItem(platform, projectItem) as IDSNavigatorItem;
                if (item != null)
                {
                    return new NavigatorItemEventsSink(item);
                }
            }
            else
            {
                IDSNavigatorItem item = GetCorrespondingPlatformItem(platform, projectItem) as IDSNavigatorItem;
                if (item != null)
                {
                    return new NavigatorItemEventsSink(item);
                }
            }
            return null;
        }
        #endregion

        #region IDSLegacyFileImportEvents Members

        /// <summary>
        /// Legacy import data is passed to subscribers through the same argument type as regular
        /// experiment reads.
        /// </summary>
        public void ReadLegacyExperimentInformation(torneTec.Common.Serialization.IDSSerialize Stream)
        {
            if (this.OnReadLegacyExperimentInformation != null)
            {
                OnExperimentInformationSerialisationArgs args = new OnExperimentInformationSerialisationArgs(Stream);

                this.OnReadLegacyExperimentInformation(args);
            }
        }
        #endregion
    }
}
