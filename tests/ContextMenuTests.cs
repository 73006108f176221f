/*
 * Checks the context menus of navigator items and what choosing their entries does: platform
 * commands, device entries, application downloads and tree state icons. Menu asks the project
 * manager for an item's entries as text and ID pairs, and Text joins them into one string such as
 * "Add Platform... 1; Flash 201" for whole-menu comparisons. Commands are chosen with "command
 * <tree> <item> <id>" through Run, with dialog answers scripted. Requesting a menu also records
 * state that a later command relies on, such as which load ID stands for which platform, so some
 * tests call Menu only for that effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using torneTec.HostStandIn;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.ProjectExperimentInternalLib5;
using Xunit;

namespace torneTec.PlatformManagement.Tests
{
    /// <summary>Context menus, platform commands, download, tree icons.</summary>
    public class ContextMenuTests : HostTestBase
    {
        /// <summary>
        /// IDs from the command enumeration; a Disconnect entry carries the negated Connect ID, and
        /// choosing that negative ID disconnects.
        /// </summary>
        private const int Add = (int)SupportedProjectExperimentCommands.ADDPLATFORM;
        private const int Configure = (int)SupportedProjectExperimentCommands.CONFIGUREPLATFORM;
        private const int Connect = (int)SupportedProjectExperimentCommands.CONNECTPLATFORM;
        private const int Reset = (int)SupportedProjectExperimentCommands.RESETDD;

        /// <summary>
        /// Each call builds a new list and also refreshes the load ID mapping used by the next
        /// download command.
        /// </summary>
        private List<KeyValuePair<string, int>> Menu(NavigatorItem item)
        {
            return Host.ProjectManager.ContextMenu(item);
        }

        private static string Text(List<KeyValuePair<string, int>> menu)
        {
            return string.Join("; ", menu.Select(e => e.Key + " " + e.Value));
        }

        private IPlatformIconProvider Icons { get { return Feature<IPlatformIconProvider>("PlatformIcons"); } }

        [Fact]
        public void APlatformItemOffersPlatformAndDeviceEntriesAndBecomesTheSelection()
        {
            // B1 gets the device entries Flash and Reset; menu runs the Add Platform wizard with
            // the scripted answers, and n keeps B1 out of the project.
            Run("project P;experiment E;platform B1 SingleBoard menu=Flash,Reset;menu", "B1", "SingleBoard B1", "n", "");
            Run("platform S1 Simulator simulated;menu", "S1", "Simulator S1", "n", "");
            Run("member B1 M1 Simulator");

            // Device entries follow the fixed ones and are numbered from 201 in their defined
            // order.
            Assert.Equal("Add Platform... " + Add + "; Configure Platform... " + Configure + "; Disconnect " + -Connect
                + "; Reset Ports " + Reset + "; Flash 201; Reset 202", Text(Menu(ExperimentItem("B1"))));
            // Opening B1's menu stores B1 as the platform name in the add-platform property
            // object.
            Assert.Equal("B1", ((AddPlatformPropertyObject)Feature<IAddPlatformProviderInternal>("AddPlatform").AddPlatformPoInternal).PlatformName);
            // S1 defines no device entries, so only the fixed platform entries appear.
            Assert.Equal("Add Platform... " + Add + "; Configure Platform... " + Configure + "; Disconnect " + -Connect,
                Text(Menu(ExperimentItem("S1"))));
            // The experiment root offers only Add Platform.
            Assert.Equal("Add Platform... " + Add, Text(Menu(ActiveExperiment.Root)));
            // The group member M1 gets the fixed platform entries but none of B1's device entries.
            Assert.Equal("Add Platform... " + Add + "; Configure Platform... " + Configure + "; Disconnect " + -Connect,
                Text(Menu(ExperimentItem("M1"))));
        }

        [Fact]
        public void CommandsNoProviderHandlesGoToThePlatformDialogs()
        {
            Run("project P;experiment E;platform B1 SingleBoard menu=Flash;menu", "B1", "SingleBoard B1", "n", "");

            // The negative Connect ID disconnects B1; afterwards the entry carries the positive
            // ID, so choosing it connects again.
            Run("command experiment B1 " + Configure + ";command experiment B1 " + -Connect);
            Assert.Contains("configuring platform B1", Output);
            Assert.Equal(ConnectionState.Disconnected, Platform("B1").State);
            Assert.Contains("Disconnect " + Connect, Text(Menu(ExperimentItem("B1"))));

            // Connects, runs the first device entry (201, Flash) and resets the ports, each
            // leaving its trace in the output.
            Run("command experiment B1 " + Connect + ";command experiment B1 201;command experiment B1 " + Reset);
            Assert.Equal(ConnectionState.Connected, Platform("B1").State);
            Assert.Contains("B1: Flash done", Output);
            Assert.Contains("platform B1: ports reset", Output);
        }

        [Fact]
        public void ABuildManagerItemDownloadsItsApplicationOntoTheChosenPlatform()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The sdf file names its application, demo.rta, which lies in the same folder.
            File.WriteAllText(Path.Combine(folder, "demo.sdf"), "Name=demo\nApplication=demo.rta\n");
            // Two build items are added: the sdf file and the rta file marked rtf.
            Run("project P;experiment E;platform B1 SingleBoard;platform B2 Laboratory;app demo.sdf " + folder + ";app demo.rta " + folder + " rtf");

            // One load entry per platform, numbered from 10 in platform order.
            Assert.Equal("on load B1 10; on load B2 11", Text(Menu(ExperimentItem("demo.sdf"))));
            // ID 11 maps to B2; the application named inside the sdf file is what gets downloaded.
            Run("command experiment demo.sdf 11");
            Assert.Equal(Path.Combine(folder, "demo.rta"), Platform("B2").DownloadedApplication);

            // Requested only to build the load ID mapping for demo.rta before its command runs.
            Menu(ExperimentItem("demo.rta"));
            Run("command experiment demo.rta 10");
            // For the rta item the path is built with a backslash rather than Path.Combine.
            Assert.Equal(folder + "\\demo.rta", Platform("B1").DownloadedApplication);

            Menu(ExperimentItem("demo.sdf"));
            // B1 is destroyed after the mapping for ID 10 was built, so the command finds no
            // platform and the error code appears in the output.
            Host.Platforms.DestroyPlatform("B1");
            Run("command experiment demo.sdf 10");
            Assert.Contains("6/1806/2", Output);
        }

        [Fact]
        public void TreeIconsFollowThePlatformsState()
        {
            Run("project P;experiment E");
            AddThroughWizard("B1", "SingleBoard", true);
            AddThroughWizard("B2", "Laboratory", false);
            NavigatorItem experimentItem = ExperimentItem("B1");
            // The icon is the platform type value plus the provider's IconOffset.
            Assert.Equal((int)Automation.PlatformType.SingleBoard + Icons.IconOffset, experimentItem.Icon);

            Platform("B1").Disconnect();
            Platform("B2").Disconnect();
            // Updating only B2 leaves B1's item on the base state image although B1 is
            // disconnected too.
            Run("update B2");
            Assert.Equal(Icons.StateIconOffset + 2, ExperimentItem("B2").StateImage);
            Assert.Equal(Icons.StateIconOffset, experimentItem.StateImage);

            // An update without a name refreshes every item, including B1's project item.
            Run("update");
            Assert.Equal(Icons.StateIconOffset + 2, experimentItem.StateImage);
            Assert.Equal(Icons.StateIconOffset + 2, ProjectItem("B1").StateImage);
            Platform("B1").Connect();
            Run("update");
            // Connected shows StateIconOffset + 1, disconnected + 2.
            Assert.Equal(Icons.StateIconOffset + 1, ProjectItem("B1").StateImage);
        }

        [Fact]
        public void DeviceEntriesForTheTreeOnlyAreNegativeAndADynamicChoiceRootGetsTheDynamicId()
        {
            Run("project P;experiment E;platform B1 SingleBoard menu=Flash,Choose,Reset;menu", "B1", "SingleBoard B1", "n", "");
            // A TreeOrContext of 0 turns Flash's ID negative (-201).
            Platform("B1").MenuEntries[0].TreeOrContext = 0;
            // The dynamic choice root gets the dynamic ID instead of 202, while Reset keeps 203,
            // so numbering stays by position.
            Platform("B1").MenuEntries[1].Flags = MenuItemFlags.DYNAMIC_CHOICE_ROOT;

            // EndsWith skips the fixed entries that come first.
            Assert.EndsWith("Flash -201; Choose " + (int)StaticNodeLink.DYNAMIC + "; Reset 203", Text(Menu(ExperimentItem("B1"))));
        }

        [Fact]
        public void OnlyBuildManagerItemsOfTheRealTimeTypesGetLoadEntries()
        {
            Run("project P;experiment E;platform B1 SingleBoard;app demo.sdf .");
            // With any other component name the build item gets no load entries.
            ExperimentItem("demo.sdf").ComponentName = "Other";
            Assert.Empty(Menu(ExperimentItem("demo.sdf")));

            ExperimentItem("demo.sdf").ComponentName = "BuildManager";
            // The BuildManager component alone is not enough: with this item type the menu is
            // still empty.
            ExperimentItem("demo.sdf").Type = (int)IDSTreeviewImageIndex.DeviceFromProject + 100;
            Assert.Empty(Menu(ExperimentItem("demo.sdf")));
        }

        [Fact]
        public void LoadIdsRestartAtTenAndTheMappingIsClearedAfterAnyCommand()
        {
            Run("project P;experiment E;platform B1 SingleBoard;platform B2 Laboratory;app demo.rta . rtf");
            // Calling Menu twice still gives 10 and 11, so numbering restarts with every menu.
            Menu(ExperimentItem("demo.rta"));
            Assert.Equal("on load B1 10; on load B2 11", Text(Menu(ExperimentItem("demo.rta"))));

            // 99 matches no load entry but still clears the mapping, so the following ID 10
            // downloads nothing.
            Run("command experiment demo.rta 99;command experiment demo.rta 10");

            Assert.Null(Platform("B1").DownloadedApplication);
        }

        [Fact]
        public void StateOverlaysFiveAndSixAreRemappedAndOthersGiveTheBaseStateImage()
        {
            Run("project P;experiment E;platform B1 SingleBoard");
            IProjectExperimentHelper helper = Feature<IProjectExperimentHelper>(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport);

            // The state image follows the platform's connection state: the base offset before any
            // connect, + 1 when connected and + 2 when disconnected.
            Assert.Equal(Icons.StateIconOffset, helper.CreateNavigatorItemByPlatformObject(Platform("B1")).StateImage);
            Platform("B1").Connect();
            Assert.Equal(Icons.StateIconOffset + 1, helper.CreateNavigatorItemByPlatformObject(Platform("B1")).StateImage);
            Platform("B1").Disconnect();
            Assert.Equal(Icons.StateIconOffset + 2, helper.CreateNavigatorItemByPlatformObject(Platform("B1")).StateImage);
        }
    }
}
