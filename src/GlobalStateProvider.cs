/*
 * Connects this object to the global state manager service and re-raises its callbacks as .NET
 * events, while offering get, set and notify calls to others. On connect it obtains the service
 * provider from the object factory, fetches the manager, advises itself as state sink and
 * notification sink, keeps both cookies, and registers itself as the IGlobalStateProvider service.
 * On disconnect it unregisters and unadvises with those cookies. Each state callback packs its
 * three parameters into an array, raises the matching event and returns the handler's Result, or
 * Disallowed when nobody listens. The get, set and send methods forward to the manager and turn
 * exceptions into a false result with a trace line.
 */
using System;
using System.Xml;
using torneTec.InterfaceDefinitions.PlatformManagement;
using GlobalStateLib = torneTec.GlobalStateManagerInternalLib5;
using torneTec.Common.ServiceProviderInterfaces;
using System.Diagnostics;
using torneTec.Common.MessageHandler;
using System.Runtime.InteropServices;
using torneTec.PlatformManagement.FeatureProvider.Properties;


namespace torneTec.PlatformManagement.FeatureProvider
{
  /// <summary>
  /// Provides the notification / state interface of the
  /// global state manager.
  /// </summary>
  public class GlobalStateProvider : IFeatureProvider, GlobalStateLib.IGlobalStateDataSinkEx, GlobalStateLib.IGlobalNotifyDataSink, IGlobalStateProvider
  {
    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    public GlobalStateProvider()
    {
      // m_subModuleID comes from a field initializer that has already run.
      m_msgHandler = MessageHandlerFactory.CreateMessageHandler(PlatformManagementConstants.s_PlatformManagement, m_subModuleID, PlatformManagementConstants.GetComponentName());
    }

    #endregion //Constructor

    #region IFeatureProvider Members

    /// <summary>
    /// Create the feature provider
    /// </summary>
    public bool Create(object featureManager, object configuration)
    {
      // Direct casts throw for wrong types; a null featureManager leaves no subscriptions.
      m_Configuration = (XmlElement)configuration;
      m_FeatureManager = (IFeatureManager)featureManager;
      // May be null, in which case the connect handler throws on it and only logs the exception.
      m_ObjFactory = m_FeatureManager as IObjectFactory;

      IComponentStateEvents poStates = (IComponentStateEvents)m_FeatureManager;
      if (null != poStates)
      {
        poStates.OnConnectToOtherComponents += new EventHandler<ComponentStateEventArgs>(poStates_OnConnectToOtherComponents);
        poStates.OnRemoveComponentConnections += new EventHandler<ComponentStateEventArgs>(poStates_OnRemoveComponentConnections);
      }

      // Returns true even when nothing was subscribed.
      return true;
    }

    public object Feature
    {
      get
      {
        return (this);
      }
    }

    public long VerifyConfiguration()
    {
      return 0; // S_OK
    }

    #endregion

    #region GlobalNotify methods

    /// <summary>
    /// Raised after a change. The args start as Disallowed, so unless a handler sets Result the
    /// manager receives Disallowed.
    /// </summary>
    public void OnPostStateChange(int StateID, int NewValue, int OldValue, object Param1, object Param2, object Param3, out int lSuccessState)
    {
      if (null != StateChanged)
      {
        var param = new object[3] { Param1, Param2, Param3 };
        var eventArgs = new GlobalStateEventArgs((GlobalState)StateID, NewValue, OldValue, param, TransitionResult.Disallowed);
        // Passed by ref, so every subscriber sees the same variable and the value left by the last
        // one is returned.
        StateChanged(this, ref eventArgs); //inout               
        lSuccessState = (int)eventArgs.Result; //inout
      }
      else
      {
        lSuccessState = (int)TransitionResult.Disallowed;
      }
    }

    /// <summary>
    /// Same pattern as OnPostStateChange, raising StateChanging before a change.
    /// </summary>
    public void OnPreStateChange(int StateID, int NewValue, int OldValue, object Param1, object Param2, object Param3, out int lSuccessState)
    {
      if (null != StateChanging)
      {
        var param = new object[3] { Param1, Param2, Param3 };
        var eventArgs = new GlobalStateEventArgs((GlobalState)StateID, NewValue, OldValue, param, TransitionResult.Disallowed);
        StateChanging(this, ref eventArgs); //inout               
        lSuccessState = (int)eventArgs.Result; //inout
      }
      else
      {
        lSuccessState = (int)TransitionResult.Disallowed;
      }
    }

    /// <summary>
    /// Same pattern again, raising StateChange.
    /// </summary>
    public void OnStateChange(int StateID, int NewValue, int OldValue, object Param1, object Param2, object Param3, out int lSuccessState)
    {
      if (null != StateChange)
      {
        var param = new object[3] { Param1, Param2, Param3 };
        var eventArgs = new GlobalStateEventArgs((GlobalState)StateID, NewValue, OldValue, param, TransitionResult.Disallowed);
        StateChange(this, ref eventArgs); //inout               
        lSuccessState = (int)eventArgs.Result; //inout
      }
      else
      {
        lSuccessState = (int)TransitionResult.Disallowed;
      }
    }

    public void OnGlobalNotify(int NotifyID, object Param1, object Param2, object Param3)
    {
      if (null != GlobalNotification)
      {
        var param = new object[3] { Param1, Param2, Param3 };
        // Notifications carry no state, so the id travels in the new-value slot with NoState and 0
        // as the old value; any Result set by handlers is ignored.
        var eventArgs = new GlobalStateEventArgs(GlobalState.NoState, NotifyID, 0, param, TransitionResult.Disallowed);
        GlobalNotification(this, ref eventArgs);                
      }
    }

    #endregion

    #region GlobalState methods

    #region IGlobalStateProvider Members

    public bool GetGlobalState(GlobalState state, out int value)
    {
      bool bRes = true;
      // Preset because an out parameter must be assigned; callers should rely on the bool result.
      value = -1;
      try
      {
        // Before a connect succeeds the manager is null, so this throws and the method returns
        // false.
        globalStateManager.GetGlobalState((int)state, out value);
      }
      catch (Exception ex)
      {
        bRes = false;
        Trace.WriteLine(ex.Message);
      }

      return bRes;
    }

    public bool SendGlobalNotification(GlobalNotification notification, object[] infos)
    {
      bool bRes = true;
      try
      {
        // infos needs at least three elements; a shorter or null array throws and gives false.
        globalStateManager.SendGlobalNotification((int)notification, infos[0], infos[1], infos[2]);
      }
      catch (Exception ex)
      {
        bRes = false;
        Trace.WriteLine(ex.Message);
      }
      return bRes;
    }

    public bool SetGlobalState(GlobalState state, int value, object[] infos, out TransitionResult success)
    {
      bool bRes = true;
      // Stays 0 when the call throws, so success is then (TransitionResult)0 alongside a false
      // return.
      int iSuccess = 0;
      try
      {
        globalStateManager.SetGlobalStateEx((int)state, value, infos[0], infos[1], infos[2], out iSuccess);
      }
      catch (Exception ex)
      {
        bRes = false;
        Trace.WriteLine(ex.Message);
      }
      success = (TransitionResult)iSuccess;
      return bRes;
    }

    #endregion //IGlobalStateProvider

    #region Events
    /// <summary>
    /// Raised from OnGlobalNotify; StateChange, StateChanged and StateChanging come from
    /// OnStateChange, OnPostStateChange and OnPreStateChange.
    /// </summary>
    public event GlobalStateEventHandler GlobalNotification;
    public event GlobalStateEventHandler StateChange;
    public event GlobalStateEventHandler StateChanged;
    public event GlobalStateEventHandler StateChanging;

    #endregion //Events

    #endregion //GlobalState methods

    #region Members
    private IFeatureManager m_FeatureManager;
    private XmlElement m_Configuration;
    private IMessageHandler m_msgHandler;
    private int m_subModuleID = int.Parse(Resources.IDS_SUBMODULENUMBER);
    private string m_ModuleName = "GlobalStateProvider";
    #endregion //Members

    #region Private

    #region Events
    internal void poStates_OnConnectToOtherComponents(object sender, ComponentStateEventArgs e)
    {
        try
        {
          torneTec.Common.ServiceProviderInterfaces.ISpServiceProvider poServiceProvider =
            m_ObjFactory.CreateFromQualifiedName<ISpServiceProvider>(
                ObjectFactoryTypeNames.ServiceProvider,
                true, null);

          //find global state manager
          Guid poServiceID = ServiceProviderHelper.GuidFromType(typeof(GlobalStateLib._GlobalStateManager));

          // The service is looked up by the _GlobalStateManager type's GUID but cast to
          // _GlobalStateManager2; a mismatch throws and is logged.
          globalStateManager = (GlobalStateLib._GlobalStateManager2)poServiceProvider.GetService(poServiceID);
          globalStateSource  = (GlobalStateLib.IGlobalStateCCPoint)globalStateManager;
          poServiceID = ServiceProviderHelper.GuidFromType(typeof(GlobalStateLib.IGlobalStateDataSinkEx));
          // The returned cookie is kept for UnadviseState on disconnect.
          globalStateSource.AdviseForState(ref poServiceID, this, -1, 15000, out stateCookie);
          globalNotifySource = (GlobalStateLib.IGlobalNotifyCCPoint)globalStateManager;
          poServiceID = ServiceProviderHelper.GuidFromType(typeof(GlobalStateLib.IGlobalNotifyDataSink));
          globalNotifySource.AdviseForNotification(ref poServiceID, this, -1, 15000, out notifyCookie);

          //Register service for global state provider
          poServiceID = ServiceProviderHelper.GuidFromType(typeof(IGlobalStateProvider));
          // Registered only after both advises succeed; an earlier exception skips registration.
          poServiceProvider.RegisterService(this, poServiceID);
        }
 
      catch (Exception ex)
      {
        //Log message
        m_msgHandler?.SubmitMessage(new Messages.IDS_EXCEPTION(ex.Message), null, null);
      }

    }
    internal void poStates_OnRemoveComponentConnections(object sender, ComponentStateEventArgs e)
    {
        try
        {
          torneTec.Common.ServiceProviderInterfaces.ISpServiceProvider poServiceProvider =
            m_ObjFactory.CreateFromQualifiedName<ISpServiceProvider>(
                ObjectFactoryTypeNames.ServiceProvider,
                true, null);
          
          //Unregister service
          Guid poServiceID = ServiceProviderHelper.GuidFromType(typeof(IGlobalStateProvider));
          // Unregistering comes first in the same try, so if it throws the two unadvise calls are
          // skipped.
          poServiceProvider.UnregisterService(poServiceID);

          globalStateSource.UnadviseState(stateCookie);
          globalNotifySource.UnadviseNotification(notifyCookie);
          }
 
      catch (Exception ex)
      {
        //Log message
        m_msgHandler?.SubmitMessage(new Messages.IDS_EXCEPTION(ex.Message), null, null);
      }
    }
    #endregion

    private IObjectFactory m_ObjFactory;

    #region Members
    /// <summary>
    /// Both cookies stay 0 until the matching advise call sets them.
    /// </summary>
    private int stateCookie = 0;
    private int notifyCookie = 0;
    private GlobalStateLib.IGlobalStateCCPoint globalStateSource;
    private GlobalStateLib.IGlobalNotifyCCPoint globalNotifySource;
    private GlobalStateLib._GlobalStateManager2 globalStateManager;
    #endregion

    #endregion // Private
  }
}
