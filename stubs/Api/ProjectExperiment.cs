// Stand-in for the host's interface assembly torneTec.ProjectExperimentInternalLib5: the project
// manager, its projects, experiments and navigator items, the navigator's event interfaces and the
// COM collections, declared from the plug-in's calls. Only the collections hold code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Serialization;

namespace torneTec.ProjectExperimentInternalLib5
{
    #region Enums

    public enum UpdateReason { Switch = 1 }

    public enum WizardType { NewProject = 0, NewExperiment = 1, AddPlatform = 2, ChangePlatform = 3 }

    public enum TreeExpandOptions { Expand = 1, Collapse = 2 }

    public enum ItemType { itNone = 0, itBoard = 6, itBoardGroup = 7 }

    public enum ItemFlags { itfNotLinked = 0x2 }

    public enum ItemExtendedFlags { xifPartOfOrigCatalog = 0x1 }

    public enum IDSTreeviewImageIndex { Device = 6, DeviceFromProject = 7 }

    public enum IDSNavigatorItemFlag { NI_GLOBAL = 0x1 }

    public enum IDSNavigatorItemLinkFlag { LI_GLOBAL = 0x1 }

    public enum IDSNavigatorItemScope { IS_LOCAL = 1, IS_GLOBAL = 2 }

    public enum DSItemState { DSITEMSTATE_POWNER = 0x4, DSITEMSTATE_DELETEABLEONLYINMANAGINGCOMPONENT = 0x8 }

    /// <summary>Types of the build manager's real-time application items.</summary>
    public enum NavigatorItems { eRTPlattform = 20, eRTFPlatform = 21 }

    #endregion

    #region Navigator items, projects, experiments

    public interface IDSNavigatorItem
    {
        int Type { get; set; }
        string Name { get; set; }
        string ComponentName { get; set; }
        string StoragePath { get; }
        object UserDataUnknown { get; set; }
        int Icon { get; set; }
        int StateImage { get; set; }
        int Scope { get; }
        IDSNavigatorItem Parent { get; }
        void AppendInfoText(string text);
    }

    public interface IDSNavigatorItem3 : IDSNavigatorItem
    {
        void Select();
    }

    public interface IDSNavigatorItem4 : IDSNavigatorItem
    {
        int Flags { get; set; }
        string Targets { get; set; }
        string DisplayName { get; set; }
        int UserDataLong { set; }
        IDSNavigatorItem LinkedItem { set; }
        int ExtendedFlags { set; }
    }

    [Guid("5D3E7A41-0C2B-4B9E-8F17-6A4C2D9E1B03")]
    public interface IDSNavigatorItemEvents
    {
    }

    public interface IDSNavigatorItemEvents3 : IDSNavigatorItemEvents
    {
        void ItemChanged(IDSNavigatorItem Item, string Property);
        int ItemChanging(IDSNavigatorItem Item, string Property);
        void ItemClicked(IDSNavigatorItem Item, int FirstSelection);
        void ItemExpanded(IDSNavigatorItem Item, TreeExpandOptions ExpandAction);
        void ItemSelected(IDSNavigatorItem Item, int SelectedCount);
        int ItemVisibilityChanging(IDSNavigatorItem Item, int Visible);
        void ItemVisible(IDSNavigatorItem Item, int Visible);
    }

    /// <summary>The tree methods shared by a project and an experiment.</summary>
    public interface IDSNavigatorTree
    {
        IDSNavigatorItem GetItem(IDSNavigatorItem key, int flags, int reserved);
        IDSNavigatorItem GetRootItem(string component, string path);
        void AddItem(IDSNavigatorItem item, IDSNavigatorItem parent);
        void RemoveItem(IDSNavigatorItem item);
    }

    public interface IDSExperiment : IDSNavigatorTree
    {
        string Name { get; }
    }

    public interface IDSProject : IDSNavigatorTree
    {
        IDSExperiment GetActiveExperiment();
        int ExperimentCount { get; }
        IDSExperiment GetExperiment(int index);
    }

    [Guid("A1C4E6F8-2B3D-4C5E-9F70-81A2B3C4D5E6")]
    public interface IDSProjectManager
    {
        IDSNavigatorItem NewItem();
        IDSProject GetActiveProject();
        int AddIcons(int imageList);
        int AddStateIcons(int imageList);
    }

    public interface IDSProjectManager4 : IDSProjectManager
    {
    }

    public interface IDSProjectExperimentSupport
    {
        void ProvideWizardPages(WizardType Purpose, out Unknowns PPGObjects, out Longs Priorities);
    }

    public interface IDSReportCollector
    {
    }

    /// <summary>The navigator's events to a component; sinks are advised under this GUID.</summary>
    [Guid("C7D8E9F0-1A2B-4C3D-8E4F-5A6B7C8D9E0F")]
    public interface IDSProjectManagerEvents
    {
        void Command(IDSNavigatorItem Item, int CommandID);
        void CommandMultipleItems(Unknowns Items, int CommandID);
        void ProvideCommands(IDSNavigatorItem Item, out Strings Commands, out Longs IDs, out Longs Keys, out int Default);
        void ProvideCommandsMultipleItems(Unknowns Items, out Strings Commands, out Longs IDs, out Longs Keys, out int Default);
        int RemoveItem(IDSNavigatorItem Item);
        int InsertItem(IDSNavigatorItem Item, IDSNavigatorItem ParentItem, int Flags);
        void ReloadItemData(IDSNavigatorItem Item);
        void ReadExperimentInformation(IDSSerialize Stream);
        void SaveExperimentInformation(IDSSerialize Stream);
        void ReadProjectInformation(IDSSerialize Stream);
        void SaveProjectInformation(IDSSerialize Stream);
        void GainFocus(torneTec.Common.ComBase.NavigatorItems SelectedItems, int Cookie);
        void LoseFocus(torneTec.Common.ComBase.NavigatorItems SelectedItems, int Cookie);
    }

    public interface IDSProjectManagerEvents3 : IDSProjectManagerEvents
    {
        void ExperimentUpdated(IDSExperiment Experiment, UpdateReason Reason);
        void ExperimentUpdating(IDSExperiment Experiment, UpdateReason Reason);
        void ProjectUpdated(IDSProject Project, UpdateReason Reason);
        void ProjectUpdating(IDSProject Project, UpdateReason Reason);
    }

    [Guid("E2F3A4B5-C6D7-4E8F-9A0B-1C2D3E4F5A6B")]
    public interface IDSLegacyFileImportEvents
    {
        void ReadLegacyExperimentInformation(IDSSerialize Stream);
    }

    [Guid("0B1C2D3E-4F5A-4B6C-8D7E-9F0A1B2C3D4E")]
    public interface IComponentServices
    {
        void GetComponents(ArrayList components);
        IntPtr ApplicationWindow { get; }
        IntPtr ProfileSerializer { get; }
        IntPtr CWinApp { get; }
    }

    #endregion

    #region Collections

    /// <summary>A COM collection: Add, Count and Item by index.</summary>
    public class ComCollection<T> : IEnumerable
    {
        private readonly List<T> m_Items = new List<T>();

        public void Add(T item) { m_Items.Add(item); }
        public int Count { get { return m_Items.Count; } }
        public T Item(int index) { return m_Items[index]; }
        public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }
    }

    public class Strings : ComCollection<string>
    {
    }

    public class Longs : ComCollection<int>
    {
    }

    public class Unknowns : ComCollection<object>
    {
    }

    #endregion
}
