// Stand-in for the host's user data manager: creates and keeps the registered user data objects
// and saves/loads them to an XML file through a serialize stream.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using torneTec.Common.Serialization;
using torneTec.Common.UserData;

namespace torneTec.HostStandIn
{
    public class UserDataManager : IDSUserDataManager
    {
        private readonly Dictionary<Guid, IDSUserDataInternal> m_UserData = new Dictionary<Guid, IDSUserDataInternal>();

        /// <summary>Levels 1: creates (once) the class with that GUID and keeps it; 0: the kept one.</summary>
        public object RegisterUserData(int levels, string userDataObject)
        {
            Guid id = new Guid(userDataObject);
            IDSUserDataInternal userData;
            if (!m_UserData.TryGetValue(id, out userData) && levels != 0)
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => LoadableTypes(a))
                    .First(t => t.IsClass && Attribute.IsDefined(t, typeof(GuidAttribute)) && t.GUID == id);
                userData = (IDSUserDataInternal)Activator.CreateInstance(type);
                userData.Level = UserSettingsLevel.User;
                m_UserData[id] = userData;
            }
            return userData;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public void Save(string file)
        {
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateElement("UserSettings"));
            XmlSerializeStream stream = new XmlSerializeStream(document.DocumentElement);
            foreach (IDSUserDataInternal userData in m_UserData.Values)
            {
                userData.Serialize(stream);
            }
            document.Save(file);
        }

        public void Load(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            XmlSerializeStream stream = new XmlSerializeStream(document.DocumentElement);
            foreach (IDSUserDataInternal userData in m_UserData.Values)
            {
                userData.Deserialize(stream);
            }
        }
    }

    /// <summary>A serialize stream over XML: nested Section elements holding typed Value elements.</summary>
    public class XmlSerializeStream : IDSSerialize
    {
        private XmlElement m_Current;

        public XmlSerializeStream(XmlElement root)
        {
            m_Current = root;
        }

        private IEnumerable<XmlElement> Children(string tag)
        {
            return m_Current.ChildNodes.OfType<XmlElement>().Where(e => e.Name == tag);
        }

        private XmlElement Find(string tag, string name)
        {
            return Children(tag).FirstOrDefault(e => string.Equals(e.GetAttribute("Name"), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Enters a subsection, making it when missing.</summary>
        public void OpenSection(ref string name)
        {
            XmlElement section = Find("Section", name);
            if (section == null)
            {
                NewSection(name);
                return;
            }
            name = section.GetAttribute("Name");
            m_Current = section;
        }

        public void NewSection(string name)
        {
            XmlElement section = m_Current.OwnerDocument.CreateElement("Section");
            section.SetAttribute("Name", name);
            m_Current.AppendChild(section);
            m_Current = section;
        }

        public void CloseSection()
        {
            if (m_Current.ParentNode is XmlElement parent)
            {
                m_Current = parent;
            }
        }

        /// <summary>Null or "": the first subsection's name; a name: the next one; null at the end.</summary>
        public void GetSubsection(ref string name)
        {
            List<XmlElement> sections = Children("Section").ToList();
            int next = 0;
            if (!string.IsNullOrEmpty(name))
            {
                string current = name;
                next = sections.FindIndex(e => e.GetAttribute("Name") == current) + 1;
                if (next == 0)
                {
                    next = sections.Count;
                }
            }
            name = next < sections.Count ? sections[next].GetAttribute("Name") : null;
        }

        public void ReadData(ref string name, out object value)
        {
            XmlElement element = Find("Value", name);
            value = element == null ? null
                : Convert.ChangeType(element.InnerText, Type.GetType(element.GetAttribute("Type")), CultureInfo.InvariantCulture);
        }

        public void WriteData(string name, object value)
        {
            XmlElement element = Find("Value", name);
            if (element == null)
            {
                element = m_Current.OwnerDocument.CreateElement("Value");
                element.SetAttribute("Name", name);
                m_Current.AppendChild(element);
            }
            element.SetAttribute("Type", value.GetType().FullName);
            element.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
