/*
 * The host is set up once: the constructor loads FeatureProviders.xml and connects m_Host before
 * the first prompt, and Main disconnects it after the loop. Execute splits each line into words,
 * and Run chooses the action from the first word and reads its arguments by position. Platforms
 * are found with FindPlatform and tree items with Tree and FindItem, and each of these throws
 * ArgumentException when nothing matches. Execute catches that, and every other exception from
 * Run, and prints it as an "error:" line, so a bad command never ends the session.
 */
using System;
using System.IO;
using System.Linq;
using torneTec.Common;
using torneTec.Common.FeatureManager;
using torneTec.HostStandIn;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.PlatformManagement.Example
{
    /// <summary>
    /// Plays the host's part: loads the plug-in into the stand-in host, connects it, then turns
    /// each typed command into one host action until "quit" or the end of the input.
    /// </summary>
    public class HostSession
    {
        /// <summary>
        /// The only host instance; every command reaches the platforms, project manager, global
        /// state and user data through it.
        /// </summary>
        private readonly FeatureManager m_Host = new FeatureManager();

        public HostSession()
        {
            // The path is built from the application's base directory, not the working directory,
            // so the file is found beside the executable wherever the program is started. Main
            // does not catch here, so an exception from Load or Connect ends the program before
            // the prompt.
            m_Host.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FeatureProviders.xml"));
            m_Host.Connect();
        }

        public FeatureManager Host { get { return m_Host; } }

        public static void Main()
        {
            HostSession session = new HostSession();
            Console.WriteLine("platform management host started; type commands, 'quit' ends");
            string line;
            // ReadLine gives null at end of input, so a piped script that has no "quit" still
            // leaves the loop and reaches Disconnect.
            while ((line = Console.In.ReadLine()) != null)
            {
                // Each line is echoed before it runs, so output from a piped script shows which
                // command produced it.
                Console.WriteLine("> " + line);
                // Trim lets " quit " end the session, but the match is case-sensitive: "QUIT" goes
                // on to Execute and is reported as an unknown command.
                if (line.Trim() == "quit")
                {
                    break;
                }
                session.Execute(line);
            }
            session.Host.Disconnect();
            Console.WriteLine("disconnected");
        }

        /// <summary>Runs one command; prints what went wrong instead of stopping.</summary>
        public void Execute(string line)
        {
            // Only spaces separate words, and runs of them collapse: "leave  G1   M2" gives three
            // words, while a tab stays inside a word. A blank or all-space line gives no words and
            // is skipped without output.
            string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            // Run checks no argument counts, so "member G1" fails on words[3] with
            // IndexOutOfRangeException and "command project P1 x" fails in int.Parse. Both are
            // caught here like any other failure.
            try
            {
                Run(words);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }

        private void Run(string[] words)
        {
            // Fetched before the switch, so it is read even for commands that do not use it.
            ProjectManager pm = m_Host.ProjectManager;
            switch (words[0])
            {
                case "platform":
                    // Name and type come first; "simulated" may appear as any word, so a platform
                    // named "simulated" also sets the flag. Example: "platform P1 singleboard
                    // simulated hex=a.hex menu=x,,y" gives P1, SingleBoard, true, "a.hex" and {
                    // "x", "y" }. Without hex= or menu=, the defaults are "" and an empty array.
                    m_Host.Platforms.CreatePlatform(words[1], ParseType(words[2]), words.Contains("simulated"),
                        Option(words, "hex=") ?? "", (Option(words, "menu=") ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    break;
                case "member":
                    // Arguments are group, new member name and member type; an unknown group
                    // throws before AddMember is called.
                    m_Host.Platforms.AddMember(FindPlatform(words[1]), words[2], ParseType(words[3]));
                    break;
                case "leave":
                    Platform group = FindPlatform(words[1]);
                    // Members are matched by exact PoName. First throws InvalidOperationException
                    // when none matches, which Execute reports.
                    m_Host.Platforms.RemoveMember(group, group.Members.First(m => m.PoName == words[2]));
                    break;
                case "project":
                    pm.OpenProject(words[1]);
                    break;
                case "experiment":
                    pm.OpenExperiment(words[1]);
                    break;
                case "menu":
                    m_Host.CommandManager.Invoke(CommandId.PlatformMenuAdd);
                    break;
                case "context":
                    // The first argument chooses the tree: "project" means the active project, and
                    // any other word means the active experiment.
                    foreach (var entry in pm.ContextMenu(FindItem(words[1], words[2])))
                    {
                        Console.WriteLine("  " + entry.Key + " [" + entry.Value + "]");
                    }
                    break;
                case "command":
                    pm.Command(FindItem(words[1], words[2]), int.Parse(words[3]));
                    break;
                case "remove":
                    Console.WriteLine(pm.Delete(FindItem(words[1], words[2])) ? "item removed" : "item kept");
                    break;
                case "online":
                    int success;
                    // Only the exact word "on" selects InstrumenationMode; "off", "ON" or anything
                    // else selects EditMode.
                    m_Host.GlobalStateManager.SetGlobalStateEx((int)GlobalState.gsPersonality,
                        words[1] == "on" ? (int)AppMode.InstrumenationMode : (int)AppMode.EditMode, null, null, null, out success);
                    break;
                case "validate":
                    m_Host.GlobalStateManager.SendGlobalNotification((int)PlatformPropertiesSupplement.Validation,
                        (int)GlobalState.gsHardware, (int)PlatformProperty.GlobalState, words[1]);
                    break;
                case "app":
                    // Like "simulated" above, "rtf" may appear as any word after the name and
                    // folder.
                    AddApplication(words[1], words[2], words.Contains("rtf"));
                    break;
                case "update":
                    // With a word, only the DeviceNode node is marked and given that text; any
                    // further words are ignored. Without one, RaiseUpdate runs instead.
                    if (words.Length > 1)
                    {
                        m_Host.UpdateGUI(FeatureManagerUpdate.Mark, new UpdatePlatformEventArgs(words[1], Platform.DeviceNode));
                    }
                    else
                    {
                        m_Host.RaiseUpdate();
                    }
                    break;
                case "save":
                    m_Host.UserDataManager.Save(words[1]);
                    break;
                case "load":
                    m_Host.UserDataManager.Load(words[1]);
                    break;
                case "tree":
                    PrintTrees();
                    break;
                case "show":
                    Show(words[1]);
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        /// <summary>
        /// Returns the rest of the first word that starts with the prefix, or null when there is
        /// none so callers can apply ?? defaults. "hex=a.hex" gives "a.hex", "hex=" gives "", and
        /// "HEX=a.hex" does not match.
        /// </summary>
        private static string Option(string[] words, string prefix)
        {
            string word = words.FirstOrDefault(w => w.StartsWith(prefix));
            return word == null ? null : word.Substring(prefix.Length);
        }

        private static PlatformType ParseType(string text)
        {
            // The match ignores case, so "singleboard" gives SingleBoard. Enum.Parse also takes
            // digits: "3" gives ModularSystem, and an undefined "9" passes as (PlatformType)9. An
            // unknown name throws ArgumentException.
            return (PlatformType)Enum.Parse(typeof(PlatformType), text, true);
        }

        private Platform FindPlatform(string name)
        {
            // The as-cast makes an object that is not a Platform fail the same way as a null
            // result.
            Platform platform = m_Host.Platforms.GetPlatformObject(name) as Platform;
            if (platform == null)
            {
                throw new ArgumentException("no platform " + name);
            }
            return platform;
        }

        private NavigatorTree Tree(string which)
        {
            Project project = m_Host.ProjectManager.ActiveProject;
            // "project" picks the active project itself; any other word picks its active
            // experiment. If there is no active project, both cases end in null, and the error
            // names the word given: "no active exp".
            NavigatorTree tree = which == "project" ? (NavigatorTree)project : project != null ? project.ActiveExperiment : null;
            if (tree == null)
            {
                throw new ArgumentException("no active " + which);
            }
            return tree;
        }

        /// <summary>An item of the project or experiment tree by name; the root by its name.</summary>
        private NavigatorItem FindItem(string which, string name)
        {
            NavigatorTree tree = Tree(which);
            // The root is tested first, so it wins over any item of the same name that FindByName
            // might return.
            NavigatorItem item = tree.Root.Name == name ? tree.Root : tree.FindByName(name);
            if (item == null)
            {
                throw new ArgumentException("no item " + name + " in the " + which);
            }
            return item;
        }

        /// <summary>Puts a build manager item for a real-time application into the experiment.</summary>
        private void AddApplication(string name, string folder, bool rtf)
        {
            // Throws when no experiment is active, before any item is created.
            NavigatorTree experiment = Tree("experiment");
            // The cast throws InvalidCastException if NewItem returns anything other than a
            // NavigatorItem.
            NavigatorItem item = (NavigatorItem)m_Host.ProjectManager.NewItem();
            item.ComponentName = "BuildManager";
            item.Type = (int)(rtf ? NavigatorItems.eRTFPlatform : NavigatorItems.eRTPlattform);
            item.Name = name;
            item.StoragePath = folder;
            experiment.AddItem(item, null);
        }

        private void PrintTrees()
        {
            Project project = m_Host.ProjectManager.ActiveProject;
            if (project == null)
            {
                Console.WriteLine("no project");
                return;
            }
            PrintTree("project", project);
            // The experiment marked active is found by comparing with ==.
            foreach (Experiment experiment in project.Experiments)
            {
                PrintTree(experiment == project.ActiveExperiment ? "experiment (active)" : "experiment", experiment);
            }
        }

        private static void PrintTree(string kind, NavigatorTree tree)
        {
            Console.WriteLine(kind + " " + tree.Name);
            // Depth 1 indents the root two spaces below the header line.
            PrintItem(tree.Root, 1);
        }

        private static void PrintItem(NavigatorItem item, int depth)
        {
            NavigatorItem linked = item.LinkedItem as NavigatorItem;
            // "-" means there is no link or the link is not a NavigatorItem, "self" means a link
            // to the item itself, and otherwise the text is "name in tree", with "?" when the
            // linked item has no tree. Example: "P1 in Proj".
            string link = linked == null ? "-" : linked == item ? "self" : linked.Name + " in " + (linked.Tree != null ? linked.Tree.Name : "?");
            // Indent is two spaces per level, so depth 3 gives six. Any scope other than IS_GLOBAL
            // prints "local", and flags print as uppercase hex: 26 gives "0x1A".
            Console.WriteLine(new string(' ', 2 * depth) + item.Name + " type=" + item.Type
                + " scope=" + (item.Scope == (int)IDSNavigatorItemScope.IS_GLOBAL ? "global" : "local")
                + " flags=0x" + item.Flags.ToString("X") + " component=" + item.ComponentName
                + " icon=" + item.Icon + " state=" + item.StateImage + " link=" + link
                + " targets=\"" + item.Targets + "\" info=\"" + item.InfoText + "\"");
            // Depth-first and recursive: each child's subtree is printed in full before its next
            // sibling.
            foreach (NavigatorItem child in item.Children)
            {
                PrintItem(child, depth + 1);
            }
        }

        private void Show(string name)
        {
            // An unknown name throws here, so IsHidden is only asked about platforms that exist.
            Platform platform = FindPlatform(name);
            Console.WriteLine("platform " + platform.PoName + " (" + platform.ProvidedPlatformType + ")"
                + (m_Host.Platforms.IsHidden(name) ? " hidden" : " not hidden"));
            foreach (PlatformProperty property in new PlatformProperty[] { PlatformProperty.ProjectExperimentMembership,
                PlatformProperty.IsInExperimentOnly, PlatformProperty.IsSimulated, PlatformProperty.HexFile })
            {
                object value;
                // Properties for which GetProperty returns false are left out of the output.
                if (platform.GetProperty(property, out value))
                {
                    // ProjectExperimentMembership and DeviceMembership share value 1, so its label
                    // may print as either name.
                    Console.WriteLine("  " + property + " = " + value);
                }
            }
            Console.WriteLine("  connection = " + platform.State);
            // With no members, nothing follows "members = ".
            Console.WriteLine("  members = " + string.Join(", ", platform.Members.Select(m => m.PoName)));
            Console.WriteLine("  application = " + (platform.DownloadedApplication ?? "<none>"));
        }
    }
}
