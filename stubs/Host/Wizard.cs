// Stand-ins for the host's wizard and the user's dialogs: the wizard sheet run on the console and
// its two pages (add platform, select hex file) with their property objects, models and
// controllers. The pages ask on the console; an empty answer on the add page cancels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Automation;
using torneTec.PlatformManagement.Automation;

namespace torneTec.HostStandIn
{
    /// <summary>Runs the wizard: pages by descending priority, then Finish or Cancel on every page.</summary>
    public static class Wizard
    {
        public static bool Run(Dictionary<int, object> propertyObjects)
        {
            List<KeyValuePair<PropertyObject, PageControl>> pages = propertyObjects
                .OrderByDescending(p => p.Key)
                .Select(p => p.Value as PropertyObject)
                .Where(p => p != null && p.UserControl is PageControl)
                .Select(p => new KeyValuePair<PropertyObject, PageControl>(p, (PageControl)p.UserControl))
                .ToList();
            HostConsole.WriteLine("wizard with " + pages.Count + " page(s)");
            bool finished = true;
            foreach (KeyValuePair<PropertyObject, PageControl> page in pages)
            {
                page.Value.FireInitialize();
                if (!page.Value.Show(page.Key))
                {
                    finished = false;
                    break;
                }
            }
            foreach (KeyValuePair<PropertyObject, PageControl> page in pages)
            {
                if (finished)
                {
                    page.Value.FireApply();
                }
                else
                {
                    page.Value.FireCancel();
                }
            }
            foreach (KeyValuePair<PropertyObject, PageControl> page in pages)
            {
                page.Value.FireCleanUp();
            }
            HostConsole.WriteLine(finished ? "wizard finished" : "wizard cancelled");
            return finished;
        }
    }

    /// <summary>A wizard page's property object: the page's control.</summary>
    public class PropertyObject
    {
        public IWindowEvents UserControl { get; set; }
    }

    public class AddPlatformPropertyObject : PropertyObject, IAddPlatformPropertyObject, IAddPlatformPropertyObjectInternal
    {
        public string PlatformName { get; set; }
        public bool ShowPropertyPage { get; set; }
    }

    public class SelectHexFilePropertyObject : PropertyObject, ISelectHexFilePropertyObject
    {
    }

    /// <summary>A wizard page's control: its model, controller and events.</summary>
    public abstract class PageControl : IWindowCreation, IWindowEvents, IPlatformManagementControl, IPlatformManagementControlEvents
    {
        public abstract object Model { get; }
        public abstract object Controller { get; }
        public void SetStyle(string style)
        {
        }

        /// <summary>Shows the page; false when the user cancels.</summary>
        public abstract bool Show(PropertyObject propertyObject);

        public event ControlInitializeEvent ControlInitialize;
        public event ControlApplyEvent ControlApply;
        public event ControlCancelEvent ControlCancel;
        public event ControlCleanUpEvent ControlCleanUp;

        public void FireInitialize() { ControlInitialize?.Invoke(this); }
        public void FireApply() { ControlApply?.Invoke(this); }
        public void FireCancel() { ControlCancel?.Invoke(this); }
        public void FireCleanUp() { ControlCleanUp?.Invoke(this); }
    }

    public class AddPlatformModel : IAddPlatformModel
    {
        public PlatformObjectGetter AvailablePlatformsFunctor { get; set; }
        public PlatformObjectGetter SupportedPlatformsFunctor { get; set; }
        public PreSelectedPlatformGetter PreSelectedPlatformFunctor { get; set; }
        public int Purpose { get; set; }
        public IPlatformObject SelectedPlatform { get; set; }
        public bool PlatformIsGlobal { get; set; }
    }

    public class AddPlatformController : IAddPlatformController
    {
        public PlatformConfigurationGetter PlatformConfigurationFunctor { get; set; }
    }

    /// <summary>The add platform page: an available platform, or a platform of a supported type.</summary>
    public class AddPlatformControl : PageControl
    {
        private readonly FeatureManager m_Host;
        private readonly AddPlatformModel m_Model = new AddPlatformModel();
        private readonly AddPlatformController m_Controller = new AddPlatformController();

        public AddPlatformControl(FeatureManager host)
        {
            m_Host = host;
        }

        public override object Model { get { return m_Model; } }
        public override object Controller { get { return m_Controller; } }

        public override bool Show(PropertyObject propertyObject)
        {
            HostConsole.WriteLine("Add Platform (purpose " + m_Model.Purpose + ")");
            List<IPlatformObject> available = new List<IPlatformObject>();
            HostConsole.WriteLine("available platforms:");
            foreach (object[] row in Rows(m_Model.AvailablePlatformsFunctor))
            {
                IPlatformObject platform = (IPlatformObject)row[0];
                available.Add(platform);
                HostConsole.WriteLine("  " + platform.PoName + " (" + platform.ProvidedPlatformType + ") " + row[1]);
            }
            List<PlatformType> supported = new List<PlatformType>();
            HostConsole.WriteLine("supported types:");
            foreach (object[] row in Rows(m_Model.SupportedPlatformsFunctor))
            {
                supported.Add((PlatformType)(int)row[0]);
                HostConsole.WriteLine("  " + (PlatformType)(int)row[0] + ": " + row[1] + " " + row[2]);
            }
            if (m_Model.PreSelectedPlatformFunctor != null)
            {
                HostConsole.WriteLine("preselected type: " + (PlatformType)m_Model.PreSelectedPlatformFunctor());
            }

            m_Model.SelectedPlatform = null;
            IPlatformObject selected = null;
            while (selected == null)
            {
                string answer = HostConsole.Ask("platform (NAME or TYPE NAME)?");
                if (string.IsNullOrWhiteSpace(answer))
                {
                    return false;
                }
                string[] words = answer.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                PlatformType type;
                if (words.Length == 1)
                {
                    selected = available.FirstOrDefault(p => p.PoName == words[0]);
                }
                else if (Enum.TryParse(words[0], true, out type) && supported.Contains(type))
                {
                    selected = m_Host.Platforms.GetPlatformObject(words[1]);
                    if (selected == null)
                    {
                        selected = m_Host.Platforms.CreatePlatform(words[1], type, false, "", null);
                        m_Controller.PlatformConfigurationFunctor?.Invoke(selected);
                    }
                }
                if (selected == null)
                {
                    HostConsole.WriteLine("not offered: " + answer);
                }
            }

            string global = HostConsole.Ask("global? (y/n)");
            if (global == null)
            {
                return false;
            }
            m_Model.PlatformIsGlobal = global.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
            ((AddPlatformPropertyObject)propertyObject).PlatformName = selected.PoName;
            m_Model.SelectedPlatform = selected;
            return true;
        }

        private IEnumerable<object[]> Rows(PlatformObjectGetter getter)
        {
            ICollection rows = getter != null ? getter(m_Model.Purpose) : null;
            return rows != null ? rows.OfType<object[]>() : Enumerable.Empty<object[]>();
        }
    }

    public class SelectHexFileModel : ISelectHexFileModel
    {
        public PreSelectedHexFileGetter PreSelectedHexFileFunctor { get; set; }
        public string SelectedHexFile { get; set; }
    }

    public class SelectHexFileController : ISelectHexFileController
    {
        public HexFileValidationSetter HexFileValidationFunctor { get; set; }
    }

    /// <summary>The hex file page: the preselected file, or another one that validates.</summary>
    public class SelectHexFileControl : PageControl
    {
        private readonly SelectHexFileModel m_Model = new SelectHexFileModel();
        private readonly SelectHexFileController m_Controller = new SelectHexFileController();

        public override object Model { get { return m_Model; } }
        public override object Controller { get { return m_Controller; } }

        public override bool Show(PropertyObject propertyObject)
        {
            string preselected = m_Model.PreSelectedHexFileFunctor != null ? m_Model.PreSelectedHexFileFunctor() : "";
            HostConsole.WriteLine("hex file: " + (string.IsNullOrEmpty(preselected) ? "<none>" : preselected));
            while (true)
            {
                string answer = HostConsole.Ask("hex file (empty keeps it)?");
                if (answer == null)
                {
                    return false;
                }
                string file = answer.Trim().Length == 0 ? preselected : answer.Trim();
                if (string.IsNullOrEmpty(file) || m_Controller.HexFileValidationFunctor == null || m_Controller.HexFileValidationFunctor(file))
                {
                    m_Model.SelectedHexFile = file;
                    return true;
                }
                HostConsole.WriteLine("hex file refused: " + file);
            }
        }
    }
}
