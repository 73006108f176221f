// Stand-ins for the host's own features that the plug-in asks for: the platform configuration
// dialog (DMContextMenuProvider), the SDF file parser (SdfParserProvider) and the platform dialogs
// that run a platform item's context commands.
using System;
using System.IO;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;

namespace torneTec.HostStandIn
{
    /// <summary>The host's platform configuration dialog.</summary>
    public class DMContextMenuProvider : IConfigurePlatform
    {
        public void ConfigurePlatform(IPlatformObject platform)
        {
            HostConsole.WriteLine("configuring platform " + (platform != null ? platform.PoName : "<none>"));
        }
    }

    /// <summary>
    /// The host's SDF parser: an SDF file names its application in a line "Application=FILE";
    /// the target path is that file beside the SDF file.
    /// </summary>
    public class SdfParserProvider : ISdfParser
    {
        public string GetTargetPath(string sdfFile)
        {
            string path = sdfFile.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            string line = File.ReadAllLines(path).Select(l => l.Trim())
                .FirstOrDefault(l => l.StartsWith("Application=", StringComparison.OrdinalIgnoreCase));
            if (line == null)
            {
                return null;
            }
            string application = line.Substring("Application=".Length).Trim().Replace('\\', Path.DirectorySeparatorChar);
            return Path.Combine(Path.GetDirectoryName(path), application);
        }
    }

    /// <summary>The host's platform dialogs: configure, connect/disconnect, reset ports, device entries.</summary>
    public class PlatformDialogs : IPlatformDialogs
    {
        private readonly FeatureManager m_Host;

        public PlatformDialogs(FeatureManager host)
        {
            m_Host = host;
        }

        public void HandleDeviceContextMenuEntry(IPlatformObject platform, string nodePath, int commandId)
        {
            Platform device = platform as Platform;
            if (device == null)
            {
                HostConsole.WriteLine("command " + commandId + ": no platform");
                return;
            }
            switch ((SupportedProjectExperimentCommands)Math.Abs(commandId))
            {
                case SupportedProjectExperimentCommands.CONFIGUREPLATFORM:
                    ((IConfigurePlatform)m_Host.GetFeature("DMContextMenuProvider")).ConfigurePlatform(platform);
                    break;
                case SupportedProjectExperimentCommands.CONNECTPLATFORM:
                    if (device.State == ConnectionState.Connected)
                    {
                        device.Disconnect();
                    }
                    else
                    {
                        device.Connect();
                    }
                    break;
                case SupportedProjectExperimentCommands.RESETDD:
                    HostConsole.WriteLine("platform " + device.PoName + ": ports reset");
                    break;
                default:
                    device.RunMenuEntry(Math.Abs(commandId));
                    break;
            }
        }
    }
}
