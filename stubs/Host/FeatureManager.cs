// Stand-in for the host program's feature manager: loads the plug-in's feature providers from
// FeatureProviders.xml, creates the host's own parts (service provider, platform objects, project
// manager, global state manager, user data manager, command manager, component services, the
// host's own features) and raises the component and platform events the providers subscribe to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using torneTec.Common.FeatureManager;
using torneTec.GlobalStateManagerInternalLib5;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.Common.UserData;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.HostStandIn
{
    public class FeatureManager : IFeatureManager, IComponentStateEvents, IPlaformManagementEvents, IPlaformObjectEvents,
                                  IObjectFactory, ITransactionState, ICoordinator
    {
        #region Fields

        private readonly Dictionary<string, object> m_Features = new Dictionary<string, object>();
        private readonly ServiceProvider m_ServiceProvider = new ServiceProvider();

        #endregion

        #region Construction

        public FeatureManager()
        {
            Current = this;
            Platforms = new PlatformObjects(this);
            ProjectManager = new ProjectManager();
            GlobalStateManager = new GlobalStateManager();
            UserDataManager = new UserDataManager();
            CommandManager = new CommandManager();
            ComponentServices = new ComponentServices(this);

            m_ServiceProvider.RegisterService(Platforms, typeof(IPlatformObjectAccess).GUID);
            m_ServiceProvider.RegisterService(ProjectManager, typeof(IDSProjectManager).GUID);
            m_ServiceProvider.RegisterService(GlobalStateManager, typeof(_GlobalStateManager).GUID);
            m_ServiceProvider.RegisterService(UserDataManager, typeof(IDSUserDataManager).GUID);
            m_ServiceProvider.RegisterService(ComponentServices, typeof(IComponentServices).GUID);
        }

        /// <summary>The running host; the object factory hands out its parts.</summary>
        public static FeatureManager Current { get; private set; }

        public ServiceProvider ServiceProvider { get { return m_ServiceProvider; } }
        public PlatformObjects Platforms { get; private set; }
        public ProjectManager ProjectManager { get; private set; }
        public GlobalStateManager GlobalStateManager { get; private set; }
        public UserDataManager UserDataManager { get; private set; }
        public CommandManager CommandManager { get; private set; }
        public ComponentServices ComponentServices { get; private set; }

        /// <summary>True while a provider holds the update transaction suspended.</summary>
        public bool UpdatesSuspended { get; private set; }

        /// <summary>The loaded features by name, the plug-in's first, then the host's own.</summary>
        public IDictionary<string, object> Features { get { return m_Features; } }

        #endregion

        #region Loading and connecting

        /// <summary>
        /// Creates each provider named in the feature configuration, calls its Create with its
        /// element and serves its Feature under the given name; then adds the host's own features.
        /// </summary>
        public void Load(string configurationFile)
        {
            XmlDocument document = new XmlDocument();
            document.Load(configurationFile);
            foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Feature"))
            {
                Type type = Type.GetType(element.GetAttribute("Class"), true);
                IFeatureProvider provider = (IFeatureProvider)Activator.CreateInstance(type);
                if (!provider.Create(this, element))
                {
                    throw new InvalidOperationException("Feature " + element.GetAttribute("Name") + " could not be created");
                }
                m_Features[element.GetAttribute("Name")] = provider.Feature;
            }

            m_Features["DMContextMenuProvider"] = new DMContextMenuProvider();
            m_Features["SdfParserProvider"] = new SdfParserProvider();
            m_Features[PlatformManagementConstants.s_FeatureProviderPlatformDialogs] = new PlatformDialogs(this);
        }

        public void Connect()
        {
            Raise(OnConnectToOtherComponents);
            Raise(OnStartupCompleted);
        }

        public void Disconnect()
        {
            Raise(OnRemoveComponentConnections);
            Raise(OnDisconnect);
        }

        private void Raise(EventHandler<ComponentStateEventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, new ComponentStateEventArgs());
            }
        }

        #endregion

        #region Platform events

        public void RaiseNewPlatformObject(PlatformObjectEventArgs e)
        {
            OnNewPlatformObject?.Invoke(this, e);
        }

        public void RaiseRemovePlatformObject(PlatformObjectEventArgs e)
        {
            OnRemovePlatformObject?.Invoke(this, e);
        }

        /// <summary>Asks every subscriber to refresh all platforms.</summary>
        public void RaiseUpdate()
        {
            OnUpdate?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IFeatureManager

        public object GetFeature(string name)
        {
            object feature;
            return (name != null && m_Features.TryGetValue(name, out feature)) ? feature : null;
        }

        public object GetPlatformObjectAccess()
        {
            return Platforms;
        }

        public ICoordinator Coordinator { get { return this; } }

        object ICoordinator.CommandManager { get { return CommandManager; } }

        public void UpdateGUI(FeatureManagerUpdate update, UpdatePlatformEventArgs e)
        {
            OnUpdateNode?.Invoke(this, e);
        }

        #endregion

        #region Events

        public event EventHandler<ComponentStateEventArgs> OnConnectToOtherComponents;
        public event EventHandler<ComponentStateEventArgs> OnRemoveComponentConnections;
        public event EventHandler<ComponentStateEventArgs> OnStartupCompleted;
        public event EventHandler<ComponentStateEventArgs> OnDisconnect;
        public event EventHandler<PlatformObjectEventArgs> OnNewPlatformObject;
        public event EventHandler<PlatformObjectEventArgs> OnRemovePlatformObject;
        public event EventHandler<EventArgs> OnUpdate;
        public event EventHandler<EventArgs> OnRecreate;
        public event EventHandler<UpdatePlatformEventArgs> OnUpdateNode;

        #endregion

        #region IObjectFactory, ITransactionState

        public T CreateFromQualifiedName<T>(string name, bool createNew = false, object parameter = null)
        {
            object created = null;
            switch (name)
            {
                case ObjectFactoryTypeNames.ServiceProvider:
                    created = m_ServiceProvider;
                    break;
                case ObjectFactoryTypeNames.AddPlatformPropertyObject:
                    created = new AddPlatformPropertyObject();
                    break;
                case ObjectFactoryTypeNames.AddPlatformControl:
                    created = new AddPlatformControl(this);
                    break;
                case ObjectFactoryTypeNames.SelectHexFilePropertyObject:
                    created = new SelectHexFilePropertyObject();
                    break;
                case ObjectFactoryTypeNames.SelectHexFileControl:
                    created = new SelectHexFileControl();
                    break;
                case ObjectFactoryTypeNames.PropSheetWizardWrapper:
                    created = new torneTec.Common.Foundation.GUIDataStructures.Misc.DSCPropSheetWizardWrapper();
                    break;
            }
            return (T)created;
        }

        public void SetTransactionState(TransactionState state, bool suspend)
        {
            UpdatesSuspended = suspend;
        }

        #endregion
    }
}
