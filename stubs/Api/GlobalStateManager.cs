// Stand-in for the host's interface assembly torneTec.GlobalStateManagerInternalLib5: the global
// state manager's service interfaces, connection points and sinks, declared from the plug-in's calls.
using System;
using System.Runtime.InteropServices;

namespace torneTec.GlobalStateManagerInternalLib5
{
    /// <summary>Service id of the global state manager.</summary>
    [Guid("4B5C6D7E-8F9A-4B0C-9D1E-2F3A4B5C6D7E")]
    public interface _GlobalStateManager
    {
    }

    public interface _GlobalStateManager2 : _GlobalStateManager
    {
        void GetGlobalState(int stateId, out int value);
        void SendGlobalNotification(int notifyId, object param1, object param2, object param3);
        void SetGlobalStateEx(int stateId, int value, object param1, object param2, object param3, out int success);
    }

    public interface IGlobalStateCCPoint
    {
        void AdviseForState(ref Guid sinkId, object sink, int stateId, int timeout, out int cookie);
        void UnadviseState(int cookie);
    }

    public interface IGlobalNotifyCCPoint
    {
        void AdviseForNotification(ref Guid sinkId, object sink, int notifyId, int timeout, out int cookie);
        void UnadviseNotification(int cookie);
    }

    [Guid("5C6D7E8F-9A0B-4C1D-8E2F-3A4B5C6D7E8F")]
    public interface IGlobalStateDataSinkEx
    {
        void OnPreStateChange(int StateID, int NewValue, int OldValue, object Param1, object Param2, object Param3, out int lSuccessState);
        void OnStateChange(int StateID, int NewValue, int OldValue, object Param1, object Param2, object Param3, out int lSuccessState);
        void OnPostStateChange(int StateID, int NewValue, int OldValue, object Param1, object Param2, object Param3, out int lSuccessState);
    }

    [Guid("6D7E8F9A-0B1C-4D2E-9F3A-4B5C6D7E8F9A")]
    public interface IGlobalNotifyDataSink
    {
        void OnGlobalNotify(int NotifyID, object Param1, object Param2, object Param3);
    }
}
