using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using torneTec.Common.ComBase;
using torneTec.GlobalStateManagerInternalLib5;
using torneTec.HostStandIn;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.FeatureProvider;
using torneTec.ProjectExperimentInternalLib5;
using NavigatorItems = torneTec.Common.ComBase.NavigatorItems;
using Xunit;

namespace torneTec.PlatformManagement.Tests
{
    /// <summary>The interfaces other components of the host call.</summary>
    public class ComponentInterfaceTests : HostTestBase
    {
        /// <summary>
        /// Looked up again through the host on every access instead of being cached in a field.
        /// </summary>
        private IProjectExperimentHelper Helper
        {
            get { return Feature<IProjectExperimentHelper>(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport); }
        }

        private IUserManagerProvider UserManager { get { return Feature<IUserManagerProvider>("UserManager"); } }

        /// <summary>
        /// Returns the property as a boxed object, so callers can compare it with ints such as 10
        /// or 11 without a cast.
        /// </summary>
        private static object IsInExperimentOnly(Platform platform)
        {
            object value;
            platform.GetProperty(PlatformProperty.IsInExperimentOnly, out value);
            return value;
        }

        #region User data

        /// <summary>Saves with the given writer and loads with the given reader.</summary>
        private void SaveAndLoad(Action<IUserManagerData> write, Action<IUserManagerData> read)
        {
            // GetTempFileName creates an empty file and returns its path; the same path is given
            // to both the save and the load command.
            string file = Path.GetTempFileName();
            // The casts rely on the user manager raising its events with the data object as
            // sender.
            EventHandler<EventArgs> writer = (sender, e) => write((IUserManagerData)sender);
            EventHandler<EventArgs> reader = (sender, e) => read((IUserManagerData)sender);
            // The handlers must be attached before Run, because the events are raised only while
            // the save and load commands execute.
            UserManager.Serialize += writer;
            UserManager.Deserialize += reader;
            // Both commands run in order inside one Run, so the load reads exactly what the save
            // just wrote.
            Run("save " + file + ";load " + file);
            // Detaching keeps any later Run in the same test from calling these test delegates
            // again.
            UserManager.Serialize -= writer;
            UserManager.Deserialize -= reader;
        }

        [Fact]
        public void ComponentsWriteAndReadTheirDataByPath()
        {
            object width = null;
            object height = null;

            SaveAndLoad(data =>
            {
                Assert.True(data.SetData("Grid/Layout/Width", 5));
                Assert.True(data.SetData("Grid/Height", 3));
            }, data =>
            {
                // The reader assigns the outer locals through the closure, which is why the
                // asserts after SaveAndLoad can see the loaded values.
                Assert.True(data.GetData("grid/LAYOUT/Width", out width));
                Assert.True(data.GetData("GRID/Height", out height));
            });

            Assert.Equal(5, width);
            Assert.Equal(3, height);
        }

        [Fact]
        public void AccessorPathsAreCheckedAndMissingSectionsOrValuesGiveFalse()
        {
            List<bool> results = new List<bool>();
            // Starts non-null so the final Assert.Null proves a failed GetData overwrites the out
            // value with null.
            object missing = "not read";

            SaveAndLoad(data =>
            {
                // An empty path, a path of only separators and a null value are each refused with
                // false.
                results.Add(data.SetData("", 1));
                results.Add(data.SetData("///", 1));
                results.Add(data.SetData("Grid/Width", null));
                // Leading, trailing and doubled slashes are tolerated: this is stored as
                // Grid/Width, which the reader then finds with value 7.
                results.Add(data.SetData("/Grid//Width/", 7));
            }, data =>
            {
                results.Add(data.GetData("Grid/Width", out object width) && width.Equals(7));
                // No Table section was ever written, so the lookup fails.
                results.Add(data.GetData("Table/Width", out missing));
            });

            // Six results in call order: four from the writer, then the successful read of 7 and
            // the failed read of Table.
            Assert.Equal(new[] { false, false, false, true, true, false }, results);
            Assert.Null(missing);
        }

        [Fact]
        public void WithoutItsSectionNothingIsDeserialized()
        {
            string file = Path.GetTempFileName();
            // The file holds only a section named Other, so the user manager's own section is
            // absent.
            File.WriteAllText(file, "<UserSettings><Section Name=\"Other\" /></UserSettings>");
            bool raised = false;
            // The handler is not detached; the test instance and its host are discarded after the
            // test.
            UserManager.Deserialize += (sender, e) => raised = true;

            Run("load " + file);

            Assert.False(raised);
        }

        #endregion

        #region IAddPlatformProvider

        [Fact]
        public void AGivenPlatformIsAddedToTheProjectOrTheExperiment()
        {
            List<string> events = new List<string>();
            IAddPlatformProvider provider = Feature<IAddPlatformProvider>("AddPlatform");
            provider.PlatformAddedToProject += e => events.Add("project " + e.PlatformObject.PoName);
            provider.PlatformAddedToExperiment += e => events.Add("experiment " + e.PlatformObject.PoName);
            // B1 is a SingleBoard and B2 a Laboratory platform in the active experiment E.
            Run("project P;experiment E;platform B1 SingleBoard;platform B2 Laboratory");

            // Adding to the project also puts B1 into the active experiment: both a project and an
            // experiment event are raised, and the experiment item links to the project item.
            provider.AddPlatformToProject(Platform("B1"));
            provider.AddPlatformToExperiment(Platform("B2"));
            // Switches the active experiment, so the next add targets E2 and raises a second
            // experiment event for B1.
            Run("experiment E2");
            provider.AddPlatformToExperiment(Platform("B1"));
            // A null platform adds nothing and raises no event, as the expected list shows.
            provider.AddPlatformToExperiment(null);

            Assert.Equal(new[] { "project B1", "experiment B1", "experiment B2", "experiment B1" }, events);
            Assert.Equal((int)IDSNavigatorItemScope.IS_GLOBAL, ProjectItem("B1").Scope);
            Assert.Same(ProjectItem("B1"), ExperimentItem("B1").LinkedItem);
            // B1 is in both trees and reads 2; B2, in the experiment only, reads 1 and has no
            // project item.
            Assert.Equal(2, Membership(Platform("B1")));
            Assert.Null(ProjectItem("B2"));
            Assert.Equal(1, Membership(Platform("B2")));
            Assert.Contains("Add Platform (purpose 2)", Output);
        }

        [Fact]
        public void APlatformAddedToTheProjectWithoutAnExperimentIsAProjectMemberOnly()
        {
            // No experiment is opened, so the project add has no experiment to copy the platform
            // into.
            Run("project P;platform B1 SingleBoard");
            Feature<IAddPlatformProvider>("AddPlatform").AddPlatformToProject(Platform("B1"));

            Assert.NotNull(ProjectItem("B1"));
            // A project-only platform reads 3, unlike the 2 for a platform in both trees.
            Assert.Equal(3, Membership(Platform("B1")));
        }

        #endregion

        #region IProjectExperimentHelper

        [Fact]
        public void TheHelperAddsLooksUpAndRemovesPlatformItems()
        {
            // G1 is a group platform with member M1; B1 is a stand-alone platform.
            Run("project P;experiment E;platform B1 SingleBoard;platform G1 ModularSystem;member G1 M1 Simulator");

            // G1 goes to the experiment only and B1 to the project only, so each membership query
            // below has one true and one false case.
            Helper.AddPlatformToExperiment(ActiveExperiment, Platform("G1"));
            Helper.AddPlatformToCurrentProject(Platform("B1"));

            NavigatorItem item = ExperimentItem("G1");
            Assert.Equal((int)ItemType.itBoard, item.Type);
            // The icon is the platform type value shifted by the icon provider's IconOffset.
            Assert.Equal((int)Automation.PlatformType.ModularSystem + Feature<IPlatformIconProvider>("PlatformIcons").IconOffset, item.Icon);
            // An experiment-only item links to itself, whereas an experiment item of a project
            // platform links to its project item.
            Assert.Same(item, item.LinkedItem);
            // The member M1 reports the same value as its group G1, both in the experiment only,
            // while the project platform B1 reports 11.
            Assert.Equal(new object[] { 10, 10, 11 }, new[] { IsInExperimentOnly(Platform("G1")), IsInExperimentOnly(Platform("M1")), IsInExperimentOnly(Platform("B1")) });
            Assert.True(Helper.IsPlatformInExperiment(Platform("G1")) && !Helper.IsPlatformInExperiment(Platform("B1")));
            Assert.True(Helper.IsPlatformInProject(Platform("B1")) && !Helper.IsPlatformInProject(Platform("G1")));
            Assert.Equal(new IPlatformObject[] { Platform("G1") }, Helper.GetAllPlatformObjectsFromActiveExperiment());
            Assert.Equal(new IPlatformObject[] { Platform("B1") }, Helper.GetAllPlatformObjectsFromActiveProject());
            // The out array names each experiment holding a platform of that name; here only E.
            Assert.True(Helper.IsPlatformNameInAnyExperiment("G1", out string[] experiments));
            Assert.Equal(new[] { "E" }, experiments);
            Assert.Same(Platform("G1"), Helper.GetCorrespondingPlatformObject(item));
            // The second argument chooses the tree: false looks in the experiment, true in the
            // project.
            Assert.Same(item, Helper.GetCorrespondingPlatformItem(Platform("G1"), false));
            Assert.Same(ProjectItem("B1"), Helper.GetCorrespondingPlatformItem(Platform("B1"), true));
            Assert.True(Helper.IsPlatformItem(item) && !Helper.IsMpMemberItem(item));

            // The platform is named by string here, not by object; the item's info text was empty,
            // so it now equals the appended text.
            Helper.AppendInfoText("G1", "checked");
            Helper.SelectNavigatorItem(item);
            Assert.Equal("checked", item.InfoText);
            Assert.Contains("selected G1", Output);

            // false removes the experiment item, which is then no longer found by name.
            Helper.RemoveNavigatorItemForPlatformObject(Platform("G1"), false);
            Assert.Null(ExperimentItem("G1"));
        }

        [Fact]
        public void TheHelperKnowsGroupMembersAndRemovesAProjectItemWithItsExperimentClone()
        {
            Run("project P;experiment E");
            // The wizard answer y makes G1 global, so it gets a project item and an experiment
            // clone.
            AddThroughWizard("G1", "ModularSystem", true);
            // The member is added after its group already has its items and appears as a project
            // item.
            Run("member G1 M1 Simulator");
            NavigatorItem member = ProjectItem("M1");

            Assert.True(Helper.IsMPMemberInProject(Platform("M1")));
            // The member counts as in the project but not in the experiment, even though its group
            // has an experiment clone.
            Assert.False(Helper.IsMPMemberInExperiment(Platform("M1")));
            Assert.True(Helper.IsMpMemberItem(member));
            Assert.Same(Platform("G1"), Helper.GetMpGroupParent(member));
            Assert.Same(member, Helper.GetCorrespondingMpMemberItem(Platform("M1"), true));

            // true removes the project item; its experiment clone goes with it.
            Helper.RemoveNavigatorItemForPlatformObject(Platform("G1"), true);
            Assert.Null(ProjectItem("G1"));
            Assert.Null(ExperimentItem("G1"));
        }

        [Fact]
        public void TheItemEventsSinkReceivesTheItemsEventsWhileAdvised()
        {
            Run("project P;experiment E;platform B1 SingleBoard");
            Helper.AddPlatformToExperiment(ActiveExperiment, Platform("B1"));
            NavigatorItem item = ExperimentItem("B1");
            // Asks for a sink bound to the experiment item; asking for the project item instead
            // gives null, since B1 has no project item.
            INavigatorItemSupportEvents sink = Helper.GetNewNavigatorEventsObject(Platform("B1"), false, false);
            int selected = 0;
            // The functor adds the reported count, so the total shows how many selections reached
            // the sink.
            sink.ItemSelectedFunctor = (selectedItem, count) => selected += count;

            Assert.Same(item, sink.RelatedItem);
            // Only the selection made between Advise and Unadvise is counted; the second Select is
            // not.
            Assert.True(sink.Advise());
            item.Select();
            sink.Unadvise();
            item.Select();

            Assert.Equal(1, selected);
            Assert.Null(Helper.GetNewNavigatorEventsObject(Platform("B1"), true, false));
        }

        [Fact]
        public void APlatformNameIsFoundInADeviceStream()
        {
            XmlDocument document = new XmlDocument();
            // The name is searched in the nested DeviceFactory, Device, DeviceConfiguration and
            // DeviceName sections as a PropertyValue string.
            document.LoadXml("<Root><Section Name=\"DeviceFactory\"><Section Name=\"Device\"><Section Name=\"DeviceConfiguration\"><Section Name=\"DeviceName\">"
                + "<Value Name=\"PropertyValue\" Type=\"System.String\">B1</Value></Section></Section></Section></Section></Root>");

            Assert.True(Helper.IsPlatformNameInStream(new XmlSerializeStream(document.DocumentElement), "B1"));
            Assert.False(Helper.IsPlatformNameInStream(new XmlSerializeStream(document.DocumentElement), "B2"));
            // A null stream gives false.
            Assert.False(Helper.IsPlatformNameInStream(null, "B1"));
        }

        #endregion

        #region Navigator relays

        [Fact]
        public void NavigatorEventsReachTheSubscribers()
        {
            IProjectExperimentSupportEvents events = Feature<IProjectExperimentSupportEvents>(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport);
            // Single throws unless the plug-in registered exactly one project manager sink.
            IDSProjectManagerEvents navigator = Host.ProjectManager.Sinks.Single();
            List<string> log = new List<string>();
            NavigatorItem item = new NavigatorItem { Name = "X" };
            Unknowns items = new Unknowns();
            items.Add(item);
            // The same item is added twice; the command event reports 2 items, so duplicates are
            // not merged.
            items.Add(item);
            XmlSerializeStream stream = new XmlSerializeStream(new XmlDocument().CreateElement("Root"));

            // This first handler throws, yet the next one still logs and nothing reaches the
            // caller, so one failing subscriber does not stop the relay.
            events.OnCommandMultipleItems += e => { throw new InvalidOperationException(); };
            events.OnCommandMultipleItems += e => log.Add("command " + e.Items.Count + " " + e.CommandID);
            // What the handler adds to its lists comes back to the navigator through the out
            // parameters.
            events.OnProvideCommandsMultipleItems += e => { e.Commands.Add("Both"); e.Ids.Add(7); e.Keys.Add(0); };
            events.OnReadProjectInformation += e => log.Add("read project " + (e.Stream == stream));
            events.OnSaveProjectInformation += e => log.Add("save project " + (e.Stream == stream));
            events.OnReadExperimentInformation += e => log.Add("read experiment " + (e.Stream == stream));
            events.OnSaveExperimentInformation += e => log.Add("save experiment " + (e.Stream == stream));
            events.OnReadLegacyExperimentInformation += e => log.Add("legacy " + (e.Stream == stream));
            events.OnReloadItemData += e => log.Add("reload " + e.Item.Name);
            events.OnGainFocus += e => log.Add("gain " + e.SelectedItems.Count + " " + e.Cookie);
            events.OnLoseFocus += e => log.Add("lose " + e.SelectedItems.Count + " " + e.Cookie);

            navigator.CommandMultipleItems(items, 5);
            navigator.ProvideCommandsMultipleItems(items, out Strings commands, out Longs ids, out Longs keys, out int defaultCommand);
            navigator.ReadProjectInformation(stream);
            navigator.SaveProjectInformation(stream);
            navigator.ReadExperimentInformation(stream);
            navigator.SaveExperimentInformation(stream);
            // Legacy import is raised through a separate sink list from the other calls.
            Host.ProjectManager.LegacyImportSinks.Single().ReadLegacyExperimentInformation(stream);
            navigator.ReloadItemData(item);
            navigator.GainFocus(new NavigatorItems(new object[] { item }), 3);
            navigator.LoseFocus(new NavigatorItems(new object[] { item, item }), 4);

            // The log follows call order with exactly one command entry, since the throwing
            // handler logged nothing.
            Assert.Equal(new[] { "command 2 5", "read project True", "save project True", "read experiment True", "save experiment True",
                "legacy True", "reload X", "gain 1 3", "lose 2 4" }, log);
            Assert.Equal("Both", commands.Item(0));
            Assert.Equal(7, ids.Item(0));
        }

        [Fact]
        public void InsertItemKeepsUnknownItemOnceAHandlerReportsIt()
        {
            IProjectExperimentSupportEvents events = Feature<IProjectExperimentSupportEvents>(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport);
            IDSProjectManagerEvents navigator = Host.ProjectManager.Sinks.Single();
            // With no handler subscribed, insertion reports success.
            Assert.Equal((int)ErrorCode.DS_OK, navigator.InsertItem(new NavigatorItem(), null, 0));

            // The first handler reports an unknown item, the second throws and the third tries to
            // reset the result to DS_OK.
            events.OnInsertItems += (InsertItemsEventArgs e, ref int result) => result = (int)ErrorCode.DS_ERROR_UNKNOWN_ITEM;
            events.OnInsertItems += (InsertItemsEventArgs e, ref int result) => { throw new InvalidOperationException(); };
            events.OnInsertItems += (InsertItemsEventArgs e, ref int result) => result = (int)ErrorCode.DS_OK;

            // The unknown-item result survives both the exception and the later DS_OK, so once
            // reported it is kept.
            Assert.Equal((int)ErrorCode.DS_ERROR_UNKNOWN_ITEM, navigator.InsertItem(new NavigatorItem(), null, 0));
        }

        #endregion

        #region Global state

        [Fact]
        public void GlobalStatesAndNotificationsReachTheSubscribers()
        {
            IGlobalStateProvider provider = Feature<IGlobalStateProvider>(PlatformManagementConstants.s_FeatureProviderGlobaleStateManager);
            List<string> log = new List<string>();
            // The handlers get the event data by ref and log old and new values so the order of
            // the three state phases can be checked.
            provider.StateChanging += (object sender, ref GlobalStateEventArgs e) => log.Add("changing " + e.State + " " + e.OldValue + " " + e.NewValue);
            provider.StateChange += (object sender, ref GlobalStateEventArgs e) => log.Add("change " + e.NewValue);
            provider.StateChanged += (object sender, ref GlobalStateEventArgs e) => log.Add("changed " + e.NewValue);
            provider.GlobalNotification += (object sender, ref GlobalStateEventArgs e) => log.Add("notify " + e.StateInfo + " " + string.Join(",", (object[])e.Params));

            // Sets the state to 1 with a three-element parameter array; the out result reports the
            // transition.
            Assert.True(provider.SetGlobalState(GlobalState.gsPersonality, 1, new object[3], out TransitionResult success));
            Assert.True(provider.GetGlobalState(GlobalState.gsPersonality, out int value));
            Assert.True(provider.SendGlobalNotification(GlobalNotification.StateInfo, new object[] { 1, 2, "x" }));

            Assert.Equal(TransitionResult.OK, success);
            Assert.Equal(1, value);
            // The state moves from 0 to 1 through changing, change and changed, in that order,
            // before the notification is logged.
            Assert.Equal(new[] { "changing gsPersonality 0 1", "change 1", "changed 1", "notify 1 1,2,x" }, log);
            // A two-element parameter array is refused here, where the three-element one was
            // accepted.
            Assert.False(provider.SendGlobalNotification(GlobalNotification.StateInfo, new object[2]));
            // This set call, with a one-element array, returns false.
            Assert.False(provider.SetGlobalState(GlobalState.gsPersonality, 0, new object[1], out success));
        }

        [Fact]
        public void WithoutSubscribersOrConnectionTheGlobalStateProviderAnswersSafely()
        {
            // The same feature is used through its sink interface, as the global state manager
            // would call it.
            IGlobalStateDataSinkEx sink = Feature<IGlobalStateDataSinkEx>(PlatformManagementConstants.s_FeatureProviderGlobaleStateManager);
            // With no subscriber to accept the change, the transition is reported as Disallowed.
            sink.OnStateChange(1, 1, 0, null, null, null, out int result);
            Assert.Equal((int)TransitionResult.Disallowed, result);

            // A provider created directly, never connected to a host, cannot read any state.
            Assert.False(new GlobalStateProvider().GetGlobalState(GlobalState.gsHardware, out int value));

            // Disconnecting removes the service and every state and notification sink; the base
            // class's Dispose disconnects once more afterwards.
            Host.Disconnect();
            Assert.Null(Host.ServiceProvider.GetService(typeof(IGlobalStateProvider).GUID));
            Assert.Equal(0, Host.GlobalStateManager.StateSinkCount + Host.GlobalStateManager.NotifySinkCount);
        }

        #endregion
    }
}
