// Stand-in for the host's project manager and navigator: projects, experiments, their navigator
// trees and items, and the connection points through which components receive navigator events.
// The host actions (context menu, command, delete, switches) call every advised sink.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.HostStandIn
{
    /// <summary>A connection point: the sinks advised for one event interface.</summary>
    public class ConnectionPoint : IConnectionPoint
    {
        private readonly Guid m_Interface;
        private readonly IConnectionPointContainer m_Container;
        private readonly Dictionary<int, object> m_Sinks = new Dictionary<int, object>();
        private int m_NextCookie = 1;

        public ConnectionPoint(Guid eventInterface, IConnectionPointContainer container)
        {
            m_Interface = eventInterface;
            m_Container = container;
        }

        public IEnumerable<object> Sinks { get { return m_Sinks.Values.ToList(); } }

        public void GetConnectionInterface(out Guid pIID) { pIID = m_Interface; }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = m_Container; }

        /// <summary>
        /// Accepts any object as a sink without checking that it implements the event interface,
        /// unlike a COM connection point, which refuses such a sink with CONNECT_E_CANNOTCONNECT;
        /// in this stub a sink of the wrong type is kept and then passed over by the OfType filters
        /// in the callers. Cookies start at 1 and are never reused.
        /// </summary>
        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = m_NextCookie++;
            m_Sinks[pdwCookie] = pUnkSink;
        }

        /// <summary>
        /// An unknown or already removed cookie is ignored silently here, whereas a COM connection
        /// point returns CONNECT_E_NOCONNECTION for a cookie it does not hold.
        /// </summary>
        public void Unadvise(int dwCookie) { m_Sinks.Remove(dwCookie); }
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
    }

    /// <summary>Finds connection points by event interface GUID.</summary>
    public abstract class ConnectionPointContainer : IConnectionPointContainer
    {
        private readonly Dictionary<Guid, ConnectionPoint> m_Points = new Dictionary<Guid, ConnectionPoint>();

        protected ConnectionPoint AddConnectionPoint(Type eventInterface)
        {
            ConnectionPoint point = new ConnectionPoint(eventInterface.GUID, this);
            m_Points[eventInterface.GUID] = point;
            return point;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }

        /// <summary>
        /// An event interface GUID that has no connection point gives null here, unlike a COM
        /// container, which returns CONNECT_E_NOCONNECTION; through COM interop that failure
        /// arrives as a COMException rather than as a null result.
        /// </summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ConnectionPoint point;
            ppCP = m_Points.TryGetValue(riid, out point) ? point : null;
        }
    }

    /// <summary>A navigator item.</summary>
    public class NavigatorItem : ConnectionPointContainer, IDSNavigatorItem4, IDSNavigatorItem3
    {
        private readonly ConnectionPoint m_Events;

        public NavigatorItem()
        {
            m_Events = AddConnectionPoint(typeof(IDSNavigatorItemEvents));
            Children = new List<NavigatorItem>();
            Name = "";
            ComponentName = "";
            StoragePath = "";
            Targets = "";
            DisplayName = "";
            InfoText = "";
        }

        public List<NavigatorItem> Children { get; private set; }
        public NavigatorTree Tree { get; internal set; }
        public string InfoText { get; private set; }
        public int UserDataLong { get; set; }
        public IDSNavigatorItem LinkedItem { get; set; }
        public int ExtendedFlags { get; set; }

        public int Type { get; set; }
        public string Name { get; set; }
        public string ComponentName { get; set; }
        public string StoragePath { get; set; }
        public object UserDataUnknown { get; set; }
        public int Icon { get; set; }
        public int StateImage { get; set; }
        public int Scope { get; internal set; }
        public IDSNavigatorItem Parent { get; internal set; }
        public int Flags { get; set; }
        public string Targets { get; set; }
        public string DisplayName { get; set; }

        public void AppendInfoText(string text)
        {
            InfoText += text;
        }

        /// <summary>Selects the item in the navigator; advised sinks hear of it.</summary>
        public void Select()
        {
            HostConsole.WriteLine("selected " + Name);
            foreach (IDSNavigatorItemEvents3 sink in m_Events.Sinks.OfType<IDSNavigatorItemEvents3>())
            {
                sink.ItemSelected(this, 1);
            }
        }

        public IEnumerable<NavigatorItem> SelfAndDescendants()
        {
            yield return this;
            foreach (NavigatorItem item in Children.SelectMany(c => c.SelfAndDescendants()))
            {
                yield return item;
            }
        }
    }

    /// <summary>The navigator tree of a project or an experiment.</summary>
    public abstract class NavigatorTree : IDSNavigatorTree
    {
        private readonly NavigatorItem m_Root;
        private readonly IDSNavigatorItemScope m_Scope;

        protected NavigatorTree(string name, IDSNavigatorItemScope scope)
        {
            Name = name;
            m_Scope = scope;
            m_Root = new NavigatorItem();
            m_Root.Type = (int)DSRootNavigatorItemTypes.PLATFORM_MANAGEMENT_ROOT_ITEM;
            m_Root.Name = "PlatformManagement";
            m_Root.ComponentName = "PlatformManagement";
            m_Root.Scope = (int)scope;
            m_Root.Tree = this;
        }

        public string Name { get; private set; }
        public NavigatorItem Root { get { return m_Root; } }

        /// <summary>Every item below the root.</summary>
        public IEnumerable<NavigatorItem> Items { get { return m_Root.SelfAndDescendants().Skip(1); } }

        /// <summary>The first item with the key's name and type.</summary>
        public IDSNavigatorItem GetItem(IDSNavigatorItem key, int flags, int reserved)
        {
            return Items.FirstOrDefault(i => i.Name == key.Name && i.Type == key.Type);
        }

        public NavigatorItem FindByName(string name)
        {
            return Items.FirstOrDefault(i => i.Name == name);
        }

        public IDSNavigatorItem GetRootItem(string component, string path)
        {
            return m_Root;
        }

        /// <summary>Adds the item below its parent (the root when null); an item already in the tree stays once.</summary>
        public void AddItem(IDSNavigatorItem item, IDSNavigatorItem parent)
        {
            NavigatorItem navigatorItem = (NavigatorItem)item;
            NavigatorItem parentItem = (parent as NavigatorItem) ?? m_Root;
            if (Items.Contains(navigatorItem))
            {
                return;
            }
            parentItem.Children.Add(navigatorItem);
            navigatorItem.Parent = parentItem;
            navigatorItem.Scope = (int)m_Scope;
            navigatorItem.Tree = this;
        }

        public void RemoveItem(IDSNavigatorItem item)
        {
            foreach (NavigatorItem candidate in m_Root.SelfAndDescendants().ToList())
            {
                if (candidate.Children.Remove(item as NavigatorItem))
                {
                    return;
                }
            }
        }
    }

    public class Experiment : NavigatorTree, IDSExperiment
    {
        public Experiment(string name) : base(name, IDSNavigatorItemScope.IS_LOCAL)
        {
        }
    }

    public class Project : NavigatorTree, IDSProject
    {
        public Project(string name) : base(name, IDSNavigatorItemScope.IS_GLOBAL)
        {
            Experiments = new List<Experiment>();
        }

        public List<Experiment> Experiments { get; private set; }
        public Experiment ActiveExperiment { get; set; }

        public IDSExperiment GetActiveExperiment() { return ActiveExperiment; }
        public int ExperimentCount { get { return Experiments.Count; } }
        public IDSExperiment GetExperiment(int index) { return Experiments[index]; }
    }

    /// <summary>The host's project manager.</summary>
    public class ProjectManager : ConnectionPointContainer, IDSProjectManager4
    {
        private readonly ConnectionPoint m_ProjectManagerEvents;
        private readonly ConnectionPoint m_LegacyImportEvents;
        private readonly List<Project> m_Projects = new List<Project>();
        private int m_IconCount = 64;
        private int m_StateIconCount = 16;

        public ProjectManager()
        {
            m_ProjectManagerEvents = AddConnectionPoint(typeof(IDSProjectManagerEvents));
            m_LegacyImportEvents = AddConnectionPoint(typeof(IDSLegacyFileImportEvents));
            IconOffsets = new List<int>();
            StateIconOffsets = new List<int>();
        }

        public Project ActiveProject { get; private set; }
        /// <summary>The offsets handed out by AddIcons and AddStateIcons.</summary>
        public List<int> IconOffsets { get; private set; }
        public List<int> StateIconOffsets { get; private set; }

        public IEnumerable<IDSProjectManagerEvents> Sinks
        {
            get { return m_ProjectManagerEvents.Sinks.OfType<IDSProjectManagerEvents>(); }
        }

        public IEnumerable<IDSLegacyFileImportEvents> LegacyImportSinks
        {
            get { return m_LegacyImportEvents.Sinks.OfType<IDSLegacyFileImportEvents>(); }
        }

        #region IDSProjectManager

        public IDSNavigatorItem NewItem()
        {
            return new NavigatorItem();
        }

        public IDSProject GetActiveProject()
        {
            return ActiveProject;
        }

        /// <summary>Appends an icon list to the navigator's images; returns where it starts.</summary>
        public int AddIcons(int imageList)
        {
            int offset = m_IconCount;
            m_IconCount += 32;
            IconOffsets.Add(offset);
            return offset;
        }

        public int AddStateIcons(int imageList)
        {
            int offset = m_StateIconCount;
            m_StateIconCount += 8;
            StateIconOffsets.Add(offset);
            return offset;
        }

        #endregion

        #region Host actions

        /// <summary>Opens (making it when new) a project and switches to it.</summary>
        public Project OpenProject(string name)
        {
            Project project = m_Projects.FirstOrDefault(p => p.Name == name);
            if (project == null)
            {
                project = new Project(name);
                m_Projects.Add(project);
            }
            foreach (IDSProjectManagerEvents3 sink in Sinks.OfType<IDSProjectManagerEvents3>())
            {
                sink.ProjectUpdating(ActiveProject, UpdateReason.Switch);
            }
            ActiveProject = project;
            foreach (IDSProjectManagerEvents3 sink in Sinks.OfType<IDSProjectManagerEvents3>())
            {
                sink.ProjectUpdated(project, UpdateReason.Switch);
            }
            return project;
        }

        /// <summary>Opens (making it when new) an experiment of the active project and switches to it.</summary>
        public Experiment OpenExperiment(string name)
        {
            Project project = ActiveProject;
            if (project == null)
            {
                HostConsole.WriteLine("no project is open");
                return null;
            }
            Experiment experiment = project.Experiments.FirstOrDefault(e => e.Name == name);
            if (experiment == null)
            {
                experiment = new Experiment(name);
                project.Experiments.Add(experiment);
            }
            foreach (IDSProjectManagerEvents3 sink in Sinks.OfType<IDSProjectManagerEvents3>())
            {
                sink.ExperimentUpdating(project.ActiveExperiment, UpdateReason.Switch);
            }
            project.ActiveExperiment = experiment;
            foreach (IDSProjectManagerEvents3 sink in Sinks.OfType<IDSProjectManagerEvents3>())
            {
                sink.ExperimentUpdated(experiment, UpdateReason.Switch);
            }
            return experiment;
        }

        /// <summary>Asks every component for an item's context menu entries.</summary>
        public List<KeyValuePair<string, int>> ContextMenu(IDSNavigatorItem item)
        {
            List<KeyValuePair<string, int>> entries = new List<KeyValuePair<string, int>>();
            foreach (IDSProjectManagerEvents sink in Sinks)
            {
                Strings commands;
                Longs ids;
                Longs keys;
                int defaultCommand;
                sink.ProvideCommands(item, out commands, out ids, out keys, out defaultCommand);
                for (int i = 0; i < commands.Count && i < ids.Count; i++)
                {
                    entries.Add(new KeyValuePair<string, int>(commands.Item(i), ids.Item(i)));
                }
            }
            return entries;
        }

        /// <summary>Runs a context menu command on an item.</summary>
        public void Command(IDSNavigatorItem item, int commandId)
        {
            foreach (IDSProjectManagerEvents sink in Sinks)
            {
                sink.Command(item, commandId);
            }
        }

        /// <summary>Deletes an item: removed when a component answers non-zero.</summary>
        public bool Delete(NavigatorItem item)
        {
            int result = 0;
            foreach (IDSProjectManagerEvents sink in Sinks)
            {
                result |= sink.RemoveItem(item);
            }
            if (result != 0 && item.Tree != null)
            {
                item.Tree.RemoveItem(item);
            }
            return result != 0;
        }

        #endregion
    }
}
