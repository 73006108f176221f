// Stand-ins for small parts of the host program: its service provider, component services,
// command manager (the Platform menu), console message handler and console input (in place of
// the host's dialogs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.FeatureManager;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandlerInterfaces;
using torneTec.Common.ServiceProviderInterfaces;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.HostStandIn
{
    /// <summary>The host's service provider: services by GUID.</summary>
    public class ServiceProvider : ISpServiceProvider
    {
        private readonly Dictionary<Guid, object> m_Services = new Dictionary<Guid, object>();

        public object GetService(Guid serviceId)
        {
            object service;
            return m_Services.TryGetValue(serviceId, out service) ? service : null;
        }

        public void RegisterService(object service, Guid serviceId)
        {
            m_Services[serviceId] = service;
        }

        public void UnregisterService(Guid serviceId)
        {
            m_Services.Remove(serviceId);
        }
    }

    /// <summary>The host's component services: the loaded components, no window.</summary>
    public class ComponentServices : IComponentServices
    {
        private readonly FeatureManager m_Host;

        public ComponentServices(FeatureManager host)
        {
            m_Host = host;
        }

        public void GetComponents(ArrayList components)
        {
            components.AddRange(m_Host.Features.Values.ToList());
        }

        public IntPtr ApplicationWindow { get { return IntPtr.Zero; } }
        public IntPtr ProfileSerializer { get { return IntPtr.Zero; } }
        public IntPtr CWinApp { get { return IntPtr.Zero; } }
    }

    /// <summary>The host's command manager: the menu entries registered by components.</summary>
    public class CommandManager : ICommandManager
    {
        private readonly Dictionary<CommandId, IXDeskCommand> m_Commands = new Dictionary<CommandId, IXDeskCommand>();

        public void Register(CommandId id, IXDeskCommand command)
        {
            m_Commands[id] = command;
        }

        public void Unregister(CommandId id, IXDeskCommand command)
        {
            if (m_Commands.ContainsKey(id) && m_Commands[id] == command)
            {
                m_Commands.Remove(id);
            }
        }

        public bool IsRegistered(CommandId id)
        {
            return m_Commands.ContainsKey(id);
        }

        /// <summary>Chooses a menu entry: runs it only when its owner reports it enabled.</summary>
        public bool Invoke(CommandId id)
        {
            IXDeskCommand command;
            if (!m_Commands.TryGetValue(id, out command))
            {
                HostConsole.WriteLine("menu entry " + id + " is not registered");
                return false;
            }
            bool enabled;
            int check;
            bool radio;
            string text;
            command.OnUpdateCommandUi((int)id, out enabled, out check, out radio, out text);
            if (!enabled)
            {
                HostConsole.WriteLine("menu entry " + id + " is disabled");
                return false;
            }
            command.OnCommand((int)id);
            return true;
        }
    }

    /// <summary>The host's message handler: prints a message and asks for its buttons.</summary>
    public class ConsoleMessageHandler : IMessageHandler
    {
        private readonly string m_Component;

        public ConsoleMessageHandler(string component, int subModule, string componentName)
        {
            m_Component = componentName;
        }

        public DialogResultCode SubmitMessage(BaseMessage message, object owner = null, object context = null)
        {
            HostConsole.WriteLine(string.Format("[{0}] {1} {2}/{3}/{4}: {5}", message.Severity, message.ModuleName,
                message.MainModuleNumber, message.SubModuleNumber, message.MessageCode, string.Join(" | ", message.Parameters)));
            return Ask(message.DialogFormat);
        }

        public DialogResultCode SubmitChildMessage(int messageCode, Severity severity, DialogFormat format, List<object> parameters)
        {
            HostConsole.WriteLine(string.Format("[{0}] {1} message {2}: {3}", severity, m_Component, messageCode, string.Join(" | ", parameters)));
            return Ask(format);
        }

        private static DialogResultCode Ask(DialogFormat format)
        {
            if ((format & DialogFormat.DialogFormatOkCancelButton) != 0)
            {
                string answer = HostConsole.Ask("OK/Cancel?");
                return IsYes(answer, "ok") ? DialogResultCode.DSResultOk : DialogResultCode.DSResultCancel;
            }
            if ((format & DialogFormat.DialogFormatYesNoButton) != 0)
            {
                string answer = HostConsole.Ask("Yes/No?");
                return IsYes(answer, "yes") ? DialogResultCode.DSResultYes : DialogResultCode.DSResultNo;
            }
            return DialogResultCode.DSResultOk;
        }

        private static bool IsYes(string answer, string word)
        {
            return answer != null && answer.Length > 0 && word.StartsWith(answer.Trim().ToLowerInvariant());
        }
    }

    /// <summary>The console in place of the host's dialogs: prompts read the next input line.</summary>
    public static class HostConsole
    {
        public static void WriteLine(string text)
        {
            Console.Out.WriteLine(text);
        }

        /// <summary>Prints the prompt, reads and echoes one line; null at the end of the input.</summary>
        public static string Ask(string prompt)
        {
            Console.Out.Write(prompt + " ");
            string answer = Console.In.ReadLine();
            Console.Out.WriteLine(answer ?? "<end of input>");
            return answer;
        }
    }
}
