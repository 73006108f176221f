// Stand-in for the host's global state manager: keeps the global state values and calls the
// advised state and notification sinks.
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.GlobalStateManagerInternalLib5;
using torneTec.InterfaceDefinitions.PlatformManagement;

namespace torneTec.HostStandIn
{
    public class GlobalStateManager : _GlobalStateManager2, IGlobalStateCCPoint, IGlobalNotifyCCPoint
    {
        private readonly Dictionary<int, int> m_States = new Dictionary<int, int>();
        private readonly Dictionary<int, IGlobalStateDataSinkEx> m_StateSinks = new Dictionary<int, IGlobalStateDataSinkEx>();
        private readonly Dictionary<int, IGlobalNotifyDataSink> m_NotifySinks = new Dictionary<int, IGlobalNotifyDataSink>();
        private int m_NextCookie = 1;

        public int StateSinkCount { get { return m_StateSinks.Count; } }
        public int NotifySinkCount { get { return m_NotifySinks.Count; } }

        #region _GlobalStateManager2

        public void GetGlobalState(int stateId, out int value)
        {
            if (!m_States.TryGetValue(stateId, out value))
            {
                value = 0;
            }
        }

        /// <summary>Stores the value and calls the state sinks before, on and after the change.</summary>
        public void SetGlobalStateEx(int stateId, int value, object param1, object param2, object param3, out int success)
        {
            int oldValue;
            GetGlobalState(stateId, out oldValue);
            m_States[stateId] = value;
            foreach (IGlobalStateDataSinkEx sink in m_StateSinks.Values.ToList())
            {
                int result;
                sink.OnPreStateChange(stateId, value, oldValue, param1, param2, param3, out result);
                sink.OnStateChange(stateId, value, oldValue, param1, param2, param3, out result);
                sink.OnPostStateChange(stateId, value, oldValue, param1, param2, param3, out result);
            }
            success = (int)TransitionResult.OK;
        }

        public void SendGlobalNotification(int notifyId, object param1, object param2, object param3)
        {
            HostConsole.WriteLine(string.Format("global notification {0}: {1}, {2}, {3}", notifyId, param1, param2, param3));
            foreach (IGlobalNotifyDataSink sink in m_NotifySinks.Values.ToList())
            {
                sink.OnGlobalNotify(notifyId, param1, param2, param3);
            }
        }

        #endregion

        #region Connection points

        public void AdviseForState(ref Guid sinkId, object sink, int stateId, int timeout, out int cookie)
        {
            cookie = m_NextCookie++;
            m_StateSinks[cookie] = (IGlobalStateDataSinkEx)sink;
        }

        public void UnadviseState(int cookie)
        {
            m_StateSinks.Remove(cookie);
        }

        public void AdviseForNotification(ref Guid sinkId, object sink, int notifyId, int timeout, out int cookie)
        {
            cookie = m_NextCookie++;
            m_NotifySinks[cookie] = (IGlobalNotifyDataSink)sink;
        }

        public void UnadviseNotification(int cookie)
        {
            m_NotifySinks.Remove(cookie);
        }

        #endregion
    }
}
