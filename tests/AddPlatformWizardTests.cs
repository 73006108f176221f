/*
 * Drives the Add Platform wizard through the console host. Run executes host commands separated by
 * semicolons, and its extra arguments appear to serve as the queued answers that HostConsole.Ask
 * reads at each wizard prompt. Pages(purpose) fetches the wizard's page dictionary keyed by
 * priority: 600 is the add-platform page and 200 the hex-file page, and Wizard.Run shows higher
 * keys first. Control unwraps one page so a test can call its model's and controller's functors
 * directly without running the wizard. Assertions read the console Output, the project and
 * experiment items, platform membership, connection state and the remembered platform type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using torneTec.HostStandIn;
using torneTec.InterfaceDefinitions.PlatformManagement.Automation;
using torneTec.PlatformManagement.Example;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.FeatureProvider;
using torneTec.ProjectExperimentInternalLib5;
using Xunit;

namespace torneTec.PlatformManagement.Tests
{
    /// <summary>The Add Platform wizard, its pages and the remembered platform type.</summary>
    public class AddPlatformWizardTests : HostTestBase
    {
        /// <summary>
        /// The cast holds only while the query returns a Dictionary&lt;int, object&gt;; an indexing
        /// test then fails with KeyNotFoundException when a priority is absent.
        /// </summary>
        private Dictionary<int, object> Pages(int purpose)
        {
            return (Dictionary<int, object>)ProjectExperimentHelper.QueryWizardPages(purpose);
        }

        private static PageControl Control(Dictionary<int, object> pages, int priority)
        {
            return (PageControl)((PropertyObject)pages[priority]).UserControl;
        }

        /// <summary>
        /// The project event records Host.UpdatesSuspended while it fires, so the expected
        /// "suspended True" shows that updates are held during the project step and released again
        /// by the end.
        /// </summary>
        [Fact]
        public void MenuWizardAddsAGlobalPlatformToProjectAndExperiment()
        {
            List<string> events = new List<string>();
            IAddPlatformProvider provider = Feature<IAddPlatformProvider>("AddPlatform");
            provider.PlatformAddedToProject += e => events.Add("project " + e.PlatformObject.PoName + " suspended " + Host.UpdatesSuspended);
            provider.PlatformAddedToExperiment += e => events.Add("experiment " + e.PlatformObject.PoName);

            Run("project P;experiment E");
            AddThroughWizard("B1", "SingleBoard", true);

            Assert.Contains("Add Platform (purpose 2)", Output);
            Assert.Contains("preselected type: ModularSystem", Output);
            NavigatorItem projectItem = ProjectItem("B1");
            Assert.Same(ActiveProject.Root, projectItem.Parent);
            Assert.Equal((int)IDSTreeviewImageIndex.Device, projectItem.Type);
            // Masking the flags compares only the NI_GLOBAL bit, so other flags on the item cannot
            // break the check.
            Assert.Equal((int)IDSNavigatorItemFlag.NI_GLOBAL, projectItem.Flags & (int)IDSNavigatorItemFlag.NI_GLOBAL);
            Assert.Equal("Device::B1", projectItem.Targets);
            Assert.Same(projectItem, ExperimentItem("B1").LinkedItem);
            Assert.Equal(2, Membership(Platform("B1")));
            Assert.Equal(ConnectionState.Connected, Platform("B1").State);
            Assert.Equal(new[] { "project B1 suspended True", "experiment B1" }, events);
            Assert.False(Host.UpdatesSuspended);
            // A field-like event stores its delegates in a private field with the same name; null
            // here means that every handler the provider added to the add page was removed again
            // after the wizard.
            object addPage = ((PropertyObject)Feature<IAddPlatformProviderInternal>("AddPlatform").AddPlatformPoInternal).UserControl;
            Assert.Null(typeof(PageControl).GetField("ControlInitialize", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(addPage));
        }

        /// <summary>
        /// With a project but no experiment, CommandManager.Invoke finds the entry disabled, prints
        /// "disabled" and returns before any wizard runs.
        /// </summary>
        [Fact]
        public void MenuIsDisabledWithoutExperimentAndALocalChoiceMakesAnExperimentItemOnly()
        {
            Run("project P;menu");
            Assert.Contains("disabled", Output);
            Assert.DoesNotContain("wizard", Output);

            Run("experiment E");
            AddThroughWizard("B1", "SingleBoard", false);

            Assert.Null(ProjectItem("B1"));
            Assert.NotNull(ExperimentItem("B1"));
            Assert.Equal(1, Membership(Platform("B1")));
            Assert.Equal(ConnectionState.Connected, Platform("B1").State);
        }

        /// <summary>
        /// The answers are taken in order: "B1" is a single word, so Show picks it from the
        /// available list by name; "n" makes it local; and the empty third answer on the hex page
        /// keeps the preselected file.
        /// </summary>
        [Fact]
        public void AProjectOnlyPlatformIsOfferedInANewExperimentAndLinkedToItsProjectItem()
        {
            Run("project P;experiment E");
            AddThroughWizard("B1", "SingleBoard", true);
            Run("validate B1;experiment E2;menu", "B1", "n", "");

            // The line is the row format that AddPlatformControl.Show prints: two spaces, the
            // name, the type in parentheses, then the row's second column.
            Assert.Contains("  B1 (SingleBoard) SingleBoard platform", Output);
            Assert.Same(ProjectItem("B1"), ExperimentItem("B1").LinkedItem);
            Assert.Single(ActiveProject.Items);
        }

        /// <summary>
        /// The current directory is switched to the temporary folder so the relative fw/... paths
        /// resolve, and it is restored in finally so later tests keep their directory even when Run
        /// throws.
        /// </summary>
        [Fact]
        public void HexPagePreselectsTheHexFileBesideThePlatformsFileAndRefusesAnInvalidOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "fw"));
            File.WriteAllText(Path.Combine(folder, "fw", "app.elf"), "");
            File.WriteAllText(Path.Combine(folder, "fw", "app.s19"), "S00F000068656C6C6F202020202000003C\n");
            File.WriteAllText(Path.Combine(folder, "fw", "app.hex"), ":10010000214601360121470136007EFE09D2190140\n:00000001FF\n");
            File.WriteAllText(Path.Combine(folder, "fw", "bad.hex"), ":00000001FF\nnot a record\n");
            string oldDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                // "Laboratory B2" has two words, so it is read as TYPE NAME, and the existing B2
                // is found rather than created. "fw/bad.hex" fails validation, so the page loops
                // and prints "hex file refused", then "fw/app.hex" is accepted.
                Run("platform B2 Laboratory hex=fw/app.elf;project P;experiment E;menu", "Laboratory B2", "y", "fw/bad.hex", "fw/app.hex");
            }
            finally
            {
                Environment.CurrentDirectory = oldDirectory;
            }

            // hex=fw/app.elf leads to the app.hex beside it, printed as a full path under the
            // temporary folder.
            Assert.Contains("hex file: " + Path.Combine(folder, "fw", "app.hex"), Output);
            Assert.Contains("hex file refused: fw/bad.hex", Output);
            Assert.Contains("wizard finished", Output);
        }

        /// <summary>
        /// An empty answer makes AddPlatformControl.Show return false, so Wizard.Run fires Cancel
        /// instead of Apply on every page, then CleanUp, and prints "wizard cancelled".
        /// </summary>
        [Fact]
        public void AddPlatformFromTheContextMenuOpensTheWizardAndAnEmptyAnswerCancels()
        {
            Run("project P;experiment E");
            AddThroughWizard("B1", "SingleBoard", false);
            Run("platform B2 Laboratory;context experiment B1");
            Assert.Contains("Add Platform... [" + (int)SupportedProjectExperimentCommands.ADDPLATFORM + "]", Output);

            Run("command experiment B1 " + (int)SupportedProjectExperimentCommands.ADDPLATFORM, "");

            // Splitting on the heading and subtracting one counts how often it occurs: once for
            // the first wizard and once for the cancelled one, giving 2.
            Assert.Equal(2, Output.Split(new[] { "Add Platform (purpose 2)" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("wizard cancelled", Output);
            Assert.Single(ActiveExperiment.Items);
            Assert.Equal(ConnectionState.csObsolete, Platform("B2").State);
            Assert.False(Host.UpdatesSuspended);
        }

        /// <summary>
        /// A fresh HostSession loads the saved file after the first host is disconnected, so the
        /// Laboratory value can only come from the file.
        /// </summary>
        [Fact]
        public void TheChosenTypeIsRememberedAcrossSaveAndLoad()
        {
            string file = Path.GetTempFileName();
            Run("project P;experiment E");
            AddThroughWizard("B2", "Laboratory", false);
            Run("save " + file);

            Host.Disconnect();
            HostSession next = new HostSession();
            next.Execute("load " + file);

            Assert.Equal((int)PlatformType.Laboratory, ((IAddPlatformPreselectionProvider)next.Host.GetFeature("AddPlatformPreselection")).PreSelectedPlatform);
            next.Host.Disconnect();
        }

        [Fact]
        public void AStoredTypeThatIsNotSupportedFallsBackToTheFirstSupportedOne()
        {
            // The hand-written file follows XmlSerializeStream's layout. ReadData converts "99"
            // through Type.GetType("System.Int32"), and because 99 is no supported type the
            // preselection falls back to Simulator.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<UserSettings><Section Name=\"AddPlatformSettings\"><Value Name=\"LastPlatform\" Type=\"System.Int32\">99</Value></Section></UserSettings>");
            Run("load " + file);

            Assert.Equal((int)PlatformType.Simulator, Feature<IAddPlatformPreselectionProvider>("AddPlatformPreselection").PreSelectedPlatform);
        }

        /// <summary>
        /// Platform M0 to M3 get membership 0 to 3. Purposes 0 and 1 offer M2 and M3, purpose 2
        /// offers only M3, and purpose 3 offers none.
        /// </summary>
        [Fact]
        public void AvailablePlatformsFollowTheMembershipRulePerPurpose()
        {
            for (int membership = 0; membership < 4; membership++)
            {
                Run("platform M" + membership + " SingleBoard");
                Platform("M" + membership).SetProperty(PlatformProperty.ProjectExperimentMembership, membership);
            }
            AddPlatformModel model = (AddPlatformModel)Control(Pages(0), 600).Model;

            Func<int, string> available = purpose => string.Join(",", model.AvailablePlatformsFunctor(purpose).Cast<object[]>().Select(r => ((IPlatformObject)r[0]).PoName));
            Assert.Equal("M2,M3", available(0));
            Assert.Equal("M2,M3", available(1));
            Assert.Equal("M3", available(2));
            Assert.Equal("", available(3));
        }

        /// <summary>
        /// SingleBoard's third entry becomes its row's third column, and Simulator, with two
        /// entries, gets "" there. Laboratory, with a single entry, yields no row, which leaves 2
        /// rows.
        /// </summary>
        [Fact]
        public void SupportedPlatformRowsTakeTheExtraTextOnlyFromLongerEntries()
        {
            Host.Platforms.SupportedPlatforms.Clear();
            Host.Platforms.SupportedPlatforms[PlatformType.Simulator] = new[] { "Simulator", "simulated" };
            Host.Platforms.SupportedPlatforms[PlatformType.SingleBoard] = new[] { "SingleBoard", "board", "extra" };
            Host.Platforms.SupportedPlatforms[PlatformType.Laboratory] = new[] { "Laboratory" };
            AddPlatformModel model = (AddPlatformModel)Control(Pages(0), 600).Model;

            List<object[]> rows = model.SupportedPlatformsFunctor(0).Cast<object[]>().ToList();

            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { (int)PlatformType.Simulator, "simulated", "" }, rows[0]);
            Assert.Equal(new object[] { (int)PlatformType.SingleBoard, "board", "extra" }, rows[1]);
        }

        /// <summary>
        /// Naming the platform B1 lets the hex page's preselection look at B1's hex= path. With
        /// app.s19 and app.mot both beside app.elf, app.mot is chosen.
        /// </summary>
        [Fact]
        public void HexFilesArePreselectedInExtensionOrderAndAPathThatRebuildsDifferentlyIsRefused()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "app.elf"), "");
            File.WriteAllText(Path.Combine(folder, "app.s19"), "S9030000FC\n");
            File.WriteAllText(Path.Combine(folder, "app.mot"), "S9030000FC\n");
            Run("platform B1 SingleBoard hex=" + Path.Combine(folder, "app.elf"));
            ((IAddPlatformProviderInternal)Host.GetFeature("AddPlatform")).AddPlatformPoInternal.PlatformName = "B1";
            SelectHexFileControl hexPage = (SelectHexFileControl)Control(Pages(0), 200);

            Assert.Equal(Path.Combine(folder, "app.mot"), ((SelectHexFileModel)hexPage.Model).PreSelectedHexFileFunctor());
            HexFileValidationSetter isValid = ((SelectHexFileController)hexPage.Controller).HexFileValidationFunctor;
            Assert.True(isValid(Path.Combine(folder, "app.s19")));
            // The doubled separator names an existing file, but the path does not survive being
            // rebuilt unchanged, so validation refuses it just as it refuses the missing file.
            Assert.False(isValid(folder + "/" + "/app.s19"));
            Assert.False(isValid(Path.Combine(folder, "missing.hex")));
        }

        /// <summary>
        /// Without a project, purpose 2 offers only the add page and purpose 3 offers nothing. For
        /// purpose 3 the hex page then depends on the chosen platform: S1, a Simulator, drops it
        /// and hides the property page, while B1 keeps it.
        /// </summary>
        [Fact]
        public void WizardPagesDependOnThePurposeAndTheProject()
        {
            Assert.Equal(new[] { 600, 200 }, Pages(0).Keys);
            Assert.Equal(new[] { 600, 200 }, Pages(1).Keys);
            Assert.Equal(new[] { 600 }, Pages(2).Keys);
            Assert.Empty(Pages(3));

            Run("project P;platform S1 Simulator simulated;platform B1 SingleBoard");
            Assert.Equal(new[] { 600, 200 }, Pages(2).Keys);
            IAddPlatformProviderInternal provider = Feature<IAddPlatformProviderInternal>("AddPlatform");
            provider.AddPlatformPoInternal.PlatformName = "S1";
            Dictionary<int, object> pages = Pages(3);
            Assert.Equal(new[] { 600 }, pages.Keys);
            Assert.False(((AddPlatformPropertyObject)pages[600]).ShowPropertyPage);
            provider.AddPlatformPoInternal.PlatformName = "B1";
            Assert.Equal(new[] { 600, 200 }, Pages(3).Keys);
        }

        /// <summary>
        /// The answers are fed straight to Console.In. "SingleBoard N1" creates N1 through
        /// CreatePlatform because no platform of that name exists, "y" makes it global, and the
        /// empty line keeps the preselected hex file. With no project or experiment to hold N1, the
        /// wizard still finishes but removes N1 again.
        /// </summary>
        [Fact]
        public void ANewPlatformThatEndsInNeitherTreeIsRemovedAgain()
        {
            Console.SetIn(new StringReader("SingleBoard N1\ny\n\n"));

            Assert.True(Wizard.Run(Pages(0)));

            Assert.Null(Host.Platforms.GetPlatformObject("N1"));
            Assert.Contains("platform N1 removed", Output);
        }
    }
}
