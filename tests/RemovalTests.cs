/*
 * Checks how platform items leave the navigator trees and how platforms that are no longer needed
 * are removed or have their memberships reset. Removals are driven by example commands through
 * Run, with the confirmation dialogs answered by scripted ok or cancel, and their refusals and
 * warnings are found by code in the captured output. Validation, experiment switches, group
 * members and the static PlatformHelper cleanup methods are checked through the membership
 * property, where the tests use 1 for experiment only, 2 for both and 3 for project only.
 * ThreePlatforms builds a shared fixture with one platform of each membership.
 */
using System;
using System.Collections.Generic;
using torneTec.HostStandIn;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.FeatureProvider;
using torneTec.ProjectExperimentInternalLib5;
using Xunit;

namespace torneTec.PlatformManagement.Tests
{
    /// <summary>Deleting items, validation, switches, group members, cleanup.</summary>
    public class RemovalTests : HostTestBase
    {
        private IAddPlatformProvider AddPlatform { get { return Feature<IAddPlatformProvider>("AddPlatform"); } }

        private IProjectExperimentHelper Helper
        {
            get { return Feature<IProjectExperimentHelper>(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport); }
        }

        /// <summary>B1 in the experiment only, G1 in both, P1 in the project only.</summary>
        private void ThreePlatforms()
        {
            // B1 added with n stays in the experiment; G1 added with y goes to both trees.
            Run("project P;experiment E");
            AddThroughWizard("B1", "SingleBoard", false);
            AddThroughWizard("G1", "ModularSystem", true);
            Run("platform P1 Laboratory");
            Helper.AddPlatformToCurrentProject(Platform("P1"));
            // P1's membership is set to 3 explicitly after the helper adds it to the project.
            Platform("P1").SetProperty(PlatformProperty.ProjectExperimentMembership, 3);
        }

        [Fact]
        public void DeletingAnExperimentItemIsRefusedOnlineAndAskedOffline()
        {
            List<object> removed = new List<object>();
            // The event's Tag carries the removed navigator item, which the final assert compares
            // by identity.
            AddPlatform.PlatformRemovedFromExperiment += e => removed.Add(e.Tag);
            Run("project P;experiment E");
            AddThroughWizard("B1", "SingleBoard", false);
            NavigatorItem item = ExperimentItem("B1");

            // While online, removing an experiment item is refused with an error.
            Run("online on;remove experiment B1");
            Assert.Contains("[SeverityError] FeatureProviderExperiment 6/1806/4", Output);
            // Offline, a warning naming B1 asks first; cancel keeps the same item and raises no
            // removal event.
            Run("online off;remove experiment B1", "cancel");
            Assert.Contains("[SeverityWarning] FeatureProviderExperiment 6/1806/5: B1", Output);
            Assert.Same(item, ExperimentItem("B1"));
            Assert.Empty(removed);

            // ok removes the item and raises one event whose tag is that item.
            Run("remove experiment B1", "ok");
            Assert.Null(ExperimentItem("B1"));
            Assert.Equal(new object[] { item }, removed);
            // Both global notifications are printed, and the one with numeric code 2 comes before
            // the remove-from-tree one.
            int check = Output.IndexOf("global notification 1: 2, 5, B1");
            Assert.True(check >= 0 && Output.IndexOf("global notification 1: GN_REMOVE_FROM_TREE, 5, B1") > check);
        }

        [Fact]
        public void AGlobalPlatformStillInExperimentsIsRefusedWithTheirNames()
        {
            List<object> removed = new List<object>();
            AddPlatform.PlatformRemovedFromProject += e => removed.Add(e.Tag);
            Run("project P;experiment E");
            AddThroughWizard("G1", "ModularSystem", true);
            // After validating G1, a second experiment E2 is opened and G1 is added there through
            // the wizard as well.
            Run("validate G1;experiment E2;menu", "G1", "n", "");

            // The refusal lists every experiment still holding G1.
            Run("remove project G1");
            Assert.Contains("6/1806/6: G1 | E, E2", Output);

            // Removes G1 from E2, switches to E, removes it there, then from the project; each
            // removal uses one ok answer.
            Run("remove experiment G1;experiment E;remove experiment G1;remove project G1", "ok", "ok", "ok");
            Assert.Null(ProjectItem("G1"));
            // Only the final project removal raises the project event.
            Assert.Single(removed);
        }

        [Fact]
        public void AnItemWhosePlatformIsGoneIsRemovedWithoutAQuestion()
        {
            Run("project P;experiment E");
            AddThroughWizard("B1", "SingleBoard", false);
            // The item stays in the tree after its platform is destroyed.
            Host.Platforms.DestroyPlatform("B1");
            int before = Output.Length;

            Run("online on;remove experiment B1");

            Assert.Null(ExperimentItem("B1"));
            // Even online, no refusal or question code appears after this point.
            Assert.DoesNotContain("1806", Output.Substring(before));
        }

        [Fact]
        public void ValidationMakesAPlatformInBothProjectOnlyAndRemovesAnExperimentOnlyOne()
        {
            List<string> marked = new List<string>();
            Host.OnUpdateNode += (sender, e) => marked.Add(e.m_DisplayText);
            // G1 and its member exist before the wizard runs, so the wizard only adds the existing
            // G1.
            Run("project P;experiment E;platform G1 ModularSystem;member G1 M1 Simulator");
            AddThroughWizard("G1", "ModularSystem", true);
            AddThroughWizard("B1", "SingleBoard", false);

            // Validating G1, in both trees, makes it and its member project-only; validating the
            // experiment-only B1 disconnects and destroys it.
            Run("validate G1;validate B1");

            Assert.Equal(3, Membership(Platform("G1")));
            Assert.Equal(3, Membership(Platform("M1")));
            // Only G1's node is updated during validation.
            Assert.Equal(new[] { "G1" }, marked);
            Assert.Null(Platform("B1"));
            Assert.Contains("platform B1 disconnected\nplatform B1 destroyed", Output.Replace("\r", ""));
        }

        [Fact]
        public void SwitchesHideExperimentOnlyPlatformsAndSuppressDialogsOnlyWhileTheyRun()
        {
            Run("project P;experiment E");
            AddThroughWizard("B1", "SingleBoard", false);
            AddThroughWizard("G1", "ModularSystem", false);
            bool removedDuringSwitch = false;
            // The handler deletes G1 while the experiment switch is running and records whether
            // Delete succeeded.
            Feature<IProjectExperimentSupportEvents>(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport).OnExperimentUpdating +=
                e => removedDuringSwitch |= e.CurrentProjectOrExperiment != null && Host.ProjectManager.Delete(ExperimentItem("G1"));

            // Despite online mode the deletion during the switch goes through; afterwards B1,
            // which belongs only to E, is hidden.
            Run("online on;experiment E2;show B1");

            Assert.True(removedDuringSwitch);
            Assert.Contains("platform B1 (SingleBoard) hidden", Output);
            // Back in E, an online removal is refused again, so dialogs are suppressed only while
            // the switch runs.
            Run("experiment E;remove experiment B1");
            Assert.Contains("6/1806/4", Output);
            // Opening another project makes B1 visible again.
            Run("project P2");
            Assert.False(Host.Platforms.IsHidden("B1"));
        }

        [Fact]
        public void GroupMembersAppearUnderAndVanishFromTheirGroupsItems()
        {
            Run("project P;experiment E;platform G1 ModularSystem;member G1 M1 Simulator");
            AddThroughWizard("G1", "ModularSystem", true);
            // The member follows its global group and reads 2.
            Assert.Equal(2, Membership(Platform("M1")));
            AddThroughWizard("G2", "ModularSystem", false);

            // Members added after their groups' items appear under them: M2 under the project item
            // of G1, M3 under the experiment item of G2.
            Run("member G1 M2 Simulator;member G2 M3 Simulator");

            Assert.Same(ProjectItem("G1"), ProjectItem("M2").Parent);
            Assert.Equal((int)DSRootNavigatorItemTypes.PM_GROUP_MEMBER, ProjectItem("M2").Type);
            Assert.Equal(2, Membership(Platform("M2")));
            Assert.Same(ExperimentItem("G2"), ExperimentItem("M3").Parent);
            Assert.Equal(1, Membership(Platform("M3")));

            // Removing members from their groups removes their items as well.
            Run("leave G1 M2;leave G2 M3");
            Assert.Null(ProjectItem("M2"));
            Assert.Null(ExperimentItem("M3"));
        }

        [Fact]
        public void ObsoletePlatformsAreRemovedPerClosingCase()
        {
            ThreePlatforms();
            // With (true, false), G1 at 2 is kept and becomes 3, P1 at 3 is kept and the
            // experiment-only B1 is removed.
            Assert.False(PlatformHelper.RemovePlatformIfObsolete("G1", Host, true, false));
            Assert.Equal(3, Membership(Platform("G1")));
            Assert.False(PlatformHelper.RemovePlatformIfObsolete("P1", Host, true, false));
            Assert.True(PlatformHelper.RemovePlatformIfObsolete("B1", Host, true, false));

            // G1 is put back to 2; with (false, false) it is kept unchanged while P1 at 3 is
            // removed.
            Platform("G1").SetProperty(PlatformProperty.ProjectExperimentMembership, 2);
            Assert.False(PlatformHelper.RemovePlatformIfObsolete("G1", Host, false, false));
            Assert.Equal(2, Membership(Platform("G1")));
            Assert.True(PlatformHelper.RemovePlatformIfObsolete("P1", Host, false, false));

            // With (false, true) G1 is removed too.
            Assert.True(PlatformHelper.RemovePlatformIfObsolete("G1", Host, false, true));
            Assert.Null(Platform("G1"));
        }

        [Fact]
        public void ClosingAnExperimentOrProjectResetsTheMemberships()
        {
            Run("platform A SingleBoard;platform B SingleBoard;platform C SingleBoard;member B M Simulator");
            Platform("A").SetProperty(PlatformProperty.ProjectExperimentMembership, 1);
            Platform("B").SetProperty(PlatformProperty.ProjectExperimentMembership, 2);
            Platform("C").SetProperty(PlatformProperty.ProjectExperimentMembership, 3);

            // With (true, false), A at 1 drops to 0, B at 2 becomes 3 and C stays 3; M follows its
            // group B to 3 although it was never set.
            PlatformHelper.SetPlatformMembershipProperties(Host, true, false);
            Assert.Equal(new[] { 0, 3, 3, 3 }, new[] { Membership(Platform("A")), Membership(Platform("B")), Membership(Platform("M")), Membership(Platform("C")) });

            // With (false, true) every membership becomes 0.
            PlatformHelper.SetPlatformMembershipProperties(Host, false, true);
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Membership(Platform("A")), Membership(Platform("B")), Membership(Platform("M")), Membership(Platform("C")) });
        }

        [Fact]
        public void RemoveObsoletePlatformsIsTrueOnlyWhenEveryPlatformWent()
        {
            ThreePlatforms();
            // B1 goes but G1 stays, so the result is false.
            Assert.False(PlatformHelper.RemoveObsoletePlatforms(Host, true, false));
            Assert.Null(Platform("B1"));
            Assert.NotNull(Platform("G1"));

            // With (false, true) every remaining platform is removed, so the result is true and
            // the platform dictionary is empty.
            Assert.True(PlatformHelper.RemoveObsoletePlatforms(Host, false, true));
            Assert.Empty((Dictionary<string, IPlatformObject>)Host.Platforms.GetPlatformObjects());
        }

        [Fact]
        public void APlatformWithoutSeekersHasNone()
        {
            Run("platform B1 SingleBoard");
            IPlatformObject seeker;

            // With no seeker the method returns false and sets the out value to null.
            Assert.False(PlatformHelper.PlatformHasSeeker("B1", Host.Platforms, out seeker));
            Assert.Null(seeker);
        }
    }
}
