/*
 * Checks a started host: each feature name resolves to its provider type, the global state
 * provider is one shared instance, the platform add command is registered, and the icon offsets
 * reach the project manager.
 */
using torneTec.Common.FeatureManager;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.FeatureProvider;
using Xunit;

namespace torneTec.PlatformManagement.Tests
{
    /// <summary>Load and connect.</summary>
    public class StartTests : HostTestBase
    {
        [Fact]
        public void StartedFromTheConfigurationEveryProviderIsServedAndJoined()
        {
            // Assert.IsType requires the exact type, so a subclass served under a name would fail.
            Assert.IsType<UserManagerProvider>(Host.GetFeature("UserManager"));
            Assert.IsType<AddPlatformPreselectionProvider>(Host.GetFeature("AddPlatformPreselection"));
            Assert.IsType<GlobalStateProvider>(Host.GetFeature(PlatformManagementConstants.s_FeatureProviderGlobaleStateManager));
            Assert.IsType<PlatformIconProvider>(Host.GetFeature("PlatformIcons"));
            Assert.IsType<ProjectExperimentSupportProvider>(Host.GetFeature(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport));
            Assert.IsType<AddPlatformProvider>(Host.GetFeature("AddPlatform"));
            Assert.IsType<NavigatorItemCommandsProvider>(Host.GetFeature("NavigatorItemCommands"));
            Assert.IsType<DownloadViaProjectTreeProvider>(Host.GetFeature("DownloadViaProjectTree"));

            // Assert.Same checks reference identity: the object served by name must be the one
            // registered as a service under the interface GUID, not a second instance.
            Assert.Same(Host.GetFeature(PlatformManagementConstants.s_FeatureProviderGlobaleStateManager),
                Host.ServiceProvider.GetService(typeof(IGlobalStateProvider).GUID));
            Assert.True(Host.CommandManager.IsRegistered(CommandId.PlatformMenuAdd));

            IPlatformIconProvider icons = Feature<IPlatformIconProvider>("PlatformIcons");
            // Sequence equality demands exactly one offset, so both a missing and an extra
            // registered offset fail.
            Assert.Equal(new[] { icons.IconOffset }, Host.ProjectManager.IconOffsets);
            Assert.Equal(new[] { icons.StateIconOffset }, Host.ProjectManager.StateIconOffsets);
        }
    }
}
