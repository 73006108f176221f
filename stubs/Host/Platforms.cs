// Stand-ins for the host's platform management and its real-time hardware: the platform object
// access/manager service, and a platform (device) that keeps its properties, connection state,
// group members, memory images, menu entries and downloaded application in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesEnums;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;

namespace torneTec.HostStandIn
{
    /// <summary>The host's platform objects: platforms by name.</summary>
    public class PlatformObjects : IPlatformObjectAccess, IPlatformObjectManager
    {
        private readonly FeatureManager m_Host;
        private readonly Dictionary<string, Platform> m_Platforms = new Dictionary<string, Platform>();
        private readonly HashSet<string> m_Hidden = new HashSet<string>();
        private readonly Dictionary<PlatformType, string[]> m_Supported = new Dictionary<PlatformType, string[]>();

        public PlatformObjects(FeatureManager host)
        {
            m_Host = host;
            foreach (PlatformType type in Enum.GetValues(typeof(PlatformType)))
            {
                m_Supported[type] = new string[] { type.ToString(), type + " platform", "" };
            }
        }

        /// <summary>Makes a platform with a new name and announces it.</summary>
        public Platform CreatePlatform(string name, PlatformType type, bool simulated, string hexFile, IEnumerable<string> menuEntries)
        {
            if (GetPlatformObject(name) != null)
            {
                throw new ArgumentException("platform " + name + " exists");
            }
            Platform platform = new Platform(name, type, simulated, hexFile, menuEntries);
            m_Platforms[name] = platform;
            m_Host.RaiseNewPlatformObject(new PlatformObjectEventArgs(type, platform));
            return platform;
        }

        /// <summary>Adds a member to a group platform, announced as an external change.</summary>
        public Platform AddMember(Platform group, string name, PlatformType type)
        {
            Platform member = new Platform(name, type, true, "", null);
            group.Members.Add(member);
            PlatformObjectEventArgs e = new PlatformObjectEventArgs(group.ProvidedPlatformType, group);
            e.Reason = PlatformObjectEventArgs.EventReason.External;
            e.Tag = member;
            m_Host.RaiseNewPlatformObject(e);
            return member;
        }

        /// <summary>Removes a member from its group platform, announced as an external change.</summary>
        public void RemoveMember(Platform group, Platform member)
        {
            PlatformObjectEventArgs e = new PlatformObjectEventArgs(group.ProvidedPlatformType, group);
            e.Reason = PlatformObjectEventArgs.EventReason.ExternalRemove;
            e.Tag = member;
            m_Host.RaiseRemovePlatformObject(e);
            group.Members.Remove(member);
        }

        public bool IsHidden(string name)
        {
            return m_Hidden.Contains(name);
        }

        #region IPlatformObjectAccess

        /// <summary>A platform or group member by name; null for null or an unknown name.</summary>
        public IPlatformObject GetPlatformObject(string name)
        {
            if (name == null)
            {
                return null;
            }
            Platform platform;
            if (m_Platforms.TryGetValue(name, out platform))
            {
                return platform;
            }
            return m_Platforms.Values.SelectMany(p => p.Members).FirstOrDefault(m => m.PoName == name);
        }

        /// <summary>The platforms that are not hidden.</summary>
        public object GetPlatformObjects()
        {
            Dictionary<string, IPlatformObject> result = new Dictionary<string, IPlatformObject>();
            foreach (Platform platform in m_Platforms.Values)
            {
                if (!m_Hidden.Contains(platform.PoName))
                {
                    result[platform.PoName] = platform;
                }
            }
            return result;
        }

        /// <summary>Kind 1 are the seekers of a platform type; the host makes none.</summary>
        public object GetPlatformObjectsByType(int kind, long platformType)
        {
            return new Dictionary<string, IPlatformObject>();
        }

        public IDictionary SupportedPlatforms { get { return m_Supported; } }

        public void AddHiddenPlatformObject(string name)
        {
            m_Hidden.Add(name);
        }

        public void ClearHiddenPlatformObjects()
        {
            m_Hidden.Clear();
        }

        public void RemovePlatformObject(IPlatformObject platform)
        {
            if (platform != null && m_Platforms.Remove(platform.PoName))
            {
                HostConsole.WriteLine("platform " + platform.PoName + " removed");
                m_Host.RaiseRemovePlatformObject(new PlatformObjectEventArgs(platform.ProvidedPlatformType, platform));
            }
        }

        #endregion

        #region IPlatformObjectManager

        public bool DestroyPlatform(string name)
        {
            Platform platform;
            if (name == null || !m_Platforms.TryGetValue(name, out platform))
            {
                return false;
            }
            m_Platforms.Remove(name);
            HostConsole.WriteLine("platform " + name + " destroyed");
            m_Host.RaiseRemovePlatformObject(new PlatformObjectEventArgs(platform.ProvidedPlatformType, platform));
            return true;
        }

        #endregion
    }

    /// <summary>A device menu entry of a platform.</summary>
    public class MenuEntry
    {
        public int Id;
        public string Text;
        public MenuItemFlags Flags = MenuItemFlags.STRING;
        /// <summary>1: shown in context menus; 0: tree only.</summary>
        public int TreeOrContext = 1;
    }

    /// <summary>The device stand-in: one platform of the real-time hardware.</summary>
    public class Platform : IPlatformObject, IPlatformProperties, IBasePlatform, IPlatformGroup, IPlatformCalibration,
                            IPlatformAutomation2, INavigatorNodes, INavigatorNodes2
    {
        public const string DeviceNode = "Device";
        public const int FirstMenuId = 201;

        private readonly string m_Name;
        private readonly PlatformType m_Type;
        private readonly Dictionary<PlatformProperty, object> m_Properties = new Dictionary<PlatformProperty, object>();
        private readonly HashSet<int> m_MemoryImages = new HashSet<int>();
        private int m_NextMemoryImage = 0;

        public Platform(string name, PlatformType type, bool simulated, string hexFile, IEnumerable<string> menuEntries)
        {
            m_Name = name;
            m_Type = type;
            State = ConnectionState.csObsolete;
            Members = new List<Platform>();
            MenuEntries = new List<MenuEntry>();
            m_Properties[PlatformProperty.ProjectExperimentMembership] = 0;
            m_Properties[PlatformProperty.IsSimulated] = simulated;
            m_Properties[PlatformProperty.HexFile] = hexFile ?? "";
            m_Properties[(PlatformProperty)PlatformPropertyDefinitions.DEVICE_DRIVER_CONFIGURATION_INTERFACE_SUPPORT] =
                simulated ? 0 : (int)PlatformPropertyDefinitions.DEVICE_DRIVER_CONFIGURATION_INTERFACE_SUPPORT_AVAILABLE;
            foreach (string text in menuEntries ?? Enumerable.Empty<string>())
            {
                MenuEntries.Add(new MenuEntry { Id = FirstMenuId + MenuEntries.Count, Text = text });
            }
        }

        public ConnectionState State { get; private set; }
        public List<Platform> Members { get; private set; }
        public List<MenuEntry> MenuEntries { get; private set; }
        public string DownloadedApplication { get; private set; }

        /// <summary>Runs one of the device's own menu entries.</summary>
        public void RunMenuEntry(int id)
        {
            MenuEntry entry = MenuEntries.FirstOrDefault(m => m.Id == id);
            HostConsole.WriteLine(entry != null ? m_Name + ": " + entry.Text + " done" : m_Name + ": no menu entry " + id);
        }

        #region IPlatformObject

        public string PoName { get { return m_Name; } }
        public string PoDisplayName { get { return m_Name; } }
        public object PoInternalInterfaces { get { return this; } }
        public PlatformType ProvidedPlatformType { get { return m_Type; } }
        public bool PoActive { get { return true; } }

        #endregion

        #region IPlatformProperties

        public bool GetProperty(PlatformProperty property, out object value)
        {
            return m_Properties.TryGetValue(property, out value);
        }

        /// <summary>Keeps an enum value as its int, as a COM property would.</summary>
        public void SetProperty(PlatformProperty property, object value)
        {
            m_Properties[property] = value is Enum ? Convert.ToInt32(value) : value;
        }

        #endregion

        #region IBasePlatform

        public void Connect()
        {
            State = ConnectionState.Connected;
            HostConsole.WriteLine("platform " + m_Name + " connected");
        }

        public void Disconnect()
        {
            State = ConnectionState.Disconnected;
            HostConsole.WriteLine("platform " + m_Name + " disconnected");
        }

        public object GetPlatformState(PlatformStates state)
        {
            return State;
        }

        #endregion

        #region IPlatformGroup

        public IEnumerable GetChildren()
        {
            return Members.ToArray();
        }

        #endregion

        #region IPlatformCalibration

        public bool AddMemoryImage(int processorType, int requestedIndex, out int index)
        {
            index = m_NextMemoryImage++;
            m_MemoryImages.Add(index);
            return true;
        }

        /// <summary>Loads when the file exists and each non-empty line is an Intel HEX or S-record.</summary>
        public bool LoadMemoryImage(int index, string file, HexFileFormats format)
        {
            if (!m_MemoryImages.Contains(index) || !File.Exists(file))
            {
                return false;
            }
            foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                if (!line.StartsWith(":") && !line.StartsWith("S"))
                {
                    return false;
                }
            }
            return true;
        }

        public bool RemoveMemoryImage(int index)
        {
            return m_MemoryImages.Remove(index);
        }

        #endregion

        #region IPlatformAutomation2

        public void DownloadRtApplicationWithDialogs(string application, bool silent)
        {
            DownloadedApplication = application;
            HostConsole.WriteLine("platform " + m_Name + ": application " + application + " downloaded");
        }

        #endregion

        #region INavigatorNodes

        private string MemberNode(int index)
        {
            return DeviceNode + "/" + Members[index].PoName;
        }

        public void GetFirstSubNode(string parentNode, ref long position, ref string nodeName)
        {
            position = Members.Count > 0 ? 0 : -1;
            nodeName = Members.Count > 0 ? MemberNode(0) : null;
        }

        public void GetNextSubNode(string parentNode, ref long position, ref string nodeName)
        {
            if (position >= 0 && position + 1 < Members.Count)
            {
                position++;
                nodeName = MemberNode((int)position);
            }
            else
            {
                position = -1;
                nodeName = null;
            }
        }

        public void GetNodeText(string node, out string text)
        {
            if (node == DeviceNode)
            {
                text = m_Name;
                return;
            }
            Platform member = Members.FirstOrDefault(m => node == DeviceNode + "/" + m.PoName);
            text = member != null ? member.PoDisplayName : "";
        }

        /// <summary>The tree icon of a platform is its type's image.</summary>
        public void GetNodeTreeIcon(string node, out int icon)
        {
            icon = (int)m_Type;
        }

        /// <summary>Overlay 5 connected, 6 disconnected, none before the first connection.</summary>
        public void GetNodeStateOverlay(string node, out int overlay)
        {
            switch (State)
            {
                case ConnectionState.Connected:
                    overlay = (int)StateIconIndex.CONNECTED_TO_DEVICES;
                    break;
                case ConnectionState.Disconnected:
                    overlay = (int)StateIconIndex.CONNECTIONTODEVICESHUTDOWN;
                    break;
                default:
                    overlay = 0;
                    break;
            }
        }

        #endregion

        #region INavigatorNodes2

        public void GetFirstMenuItem(string node, out int index)
        {
            index = MenuEntries.Count > 0 ? MenuEntries[0].Id : (int)StaticNodeLink.NOENTRY;
        }

        public void GetNextMenuItem(string node, ref int index)
        {
            int current = index;
            int position = MenuEntries.FindIndex(m => m.Id == current);
            index = (position >= 0 && position + 1 < MenuEntries.Count) ? MenuEntries[position + 1].Id : (int)StaticNodeLink.NOENTRY;
        }

        public void GetMenuItemAttribute(string node, int index, int attribute, out object value)
        {
            MenuEntry entry = MenuEntries.First(m => m.Id == index);
            switch ((AttributeFlags)attribute)
            {
                case AttributeFlags.MENUFLAGS:
                    value = (int)entry.Flags;
                    break;
                case AttributeFlags.TREEORCONTEXT:
                    value = entry.TreeOrContext;
                    break;
                default:
                    value = entry.Text;
                    break;
            }
        }

        public void GetFirstSubMenuItem(string node, int index, out int subIndex)
        {
            subIndex = (int)StaticNodeLink.NOENTRY;
        }

        #endregion
    }
}
