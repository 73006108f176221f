using System;
using System.IO;
using torneTec.HostStandIn;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.PlatformManagement.Tests
{
    /// <summary>
    /// Starts the plug-in in the stand-in host as the example does; the console answers of a test
    /// are scripted and what the host prints is kept.
    /// </summary>
    public abstract class HostTestBase : IDisposable
    {
        private readonly TextReader m_OldIn = Console.In;
        private readonly TextWriter m_OldOut = Console.Out;
        private readonly StringWriter m_Output = new StringWriter();

        protected HostTestBase()
        {
            Console.SetOut(m_Output);
            Console.SetIn(new StringReader(""));
            Session = new HostSession();
        }

        protected HostSession Session { get; private set; }
        protected FeatureManager Host { get { return Session.Host; } }
        protected string Output { get { return m_Output.ToString(); } }

        /// <summary>Runs example commands; the answers are read by the dialogs they open.</summary>
        protected void Run(string commands, params string[] answers)
        {
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
            foreach (string command in commands.Split(';'))
            {
                Session.Execute(command);
            }
        }

        protected T Feature<T>(string name)
        {
            return (T)Host.GetFeature(name);
        }

        protected Platform Platform(string name)
        {
            return (Platform)Host.Platforms.GetPlatformObject(name);
        }

        protected Project ActiveProject { get { return Host.ProjectManager.ActiveProject; } }
        protected Experiment ActiveExperiment { get { return ActiveProject.ActiveExperiment; } }

        protected NavigatorItem ProjectItem(string name) { return ActiveProject.FindByName(name); }
        protected NavigatorItem ExperimentItem(string name) { return ActiveExperiment.FindByName(name); }

        protected static int Membership(Platform platform)
        {
            object value;
            platform.GetProperty(PlatformProperty.ProjectExperimentMembership, out value);
            return (int)value;
        }

        /// <summary>Makes a platform when missing and adds it through the Add Platform wizard of the menu.</summary>
        protected void AddThroughWizard(string name, string type, bool global)
        {
            Run((Host.Platforms.GetPlatformObject(name) == null ? "platform " + name + " " + type + ";" : "") + "menu", type + " " + name, global ? "y" : "n", "");
        }

        public void Dispose()
        {
            Session.Host.Disconnect();
            Console.SetIn(m_OldIn);
            Console.SetOut(m_OldOut);
        }
    }
}
