/*
 * Offers a "load" command for each known platform automation object on project-tree items of the
 * two real-time platform types, and runs a download when one is chosen. Create sets up the
 * collections and subscribes to component-state and platform-object events. Platform-object events
 * keep the adapter list in step with objects exposing IPlatformAutomation2. Connecting fetches the
 * SDF parser and the project-experiment support feature and hooks its two command events.
 * OnProvideCommands numbers commands from 10 and records each id's automation; OnCommand resolves
 * the chosen id through that mapping, downloads, and then empties the mapping.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.MessageHandler;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.FeatureProvider.Properties;
using torneTec.ProjectExperimentInternalLib5;
namespace torneTec.PlatformManagement.FeatureProvider
{
  /// <summary>
  /// Download via project tree component
  /// </summary>
  public class DownloadViaProjectTreeProvider : IFeatureProvider
  {
    #region Members
    private IFeatureManager m_FeatureManager;
    private IProjectExperimentSupportEvents m_ProjectExperimentSupport;
    /// <summary>
    /// Holds automation objects of platform objects that currently exist; OnCommand checks
    /// membership so a target removed after the menu was built is reported, not used.
    /// </summary>
    private List<IPlatformAutomation2> m_HILAdapter;
    /// <summary>
    /// Command id to automation, filled while commands are offered and cleared after every command
    /// event.
    /// </summary>
    private Dictionary<int, IPlatformAutomation2> m_commandMapping;
    /// <summary>
    /// May stay null, in which case eRTPlattform downloads are skipped without a message.
    /// </summary>
    private ISdfParser m_SDFParser;
    private const string m_ModuleName = "DownloadViaProjectTreeProvider";
    private IMessageHandler m_msgHandler;
    
    #endregion //Members

    #region Constructor & Destructor

    /// <summary>
    /// Constructor
    /// </summary>
    public DownloadViaProjectTreeProvider()
    {
      // Create message handler
      m_msgHandler = MessageHandlerFactory.CreateMessageHandler(PlatformManagementConstants.s_PlatformManagement, m_subModuleID, PlatformManagementConstants.GetComponentName());

    }
    #endregion //Constructor & Destructor

    #region Private

    #region Events
    private void poEvents_OnRemovePlatformObject(object sender, PlatformObjectEventArgs e)
    {
      IPlatformObject platformObject = e.PlatformObject;
      if (null != platformObject)
      {
        IPlatformAutomation2 automation = platformObject.PoInternalInterfaces as IPlatformAutomation2;
        if (null != automation)
        {
          // Removes only the first matching entry; an absent object is ignored.
          m_HILAdapter.Remove(automation);
        }
      }
    }
    private void poEvents_OnNewPlatformObject(object sender, PlatformObjectEventArgs e)
    {
      IPlatformObject platformObject = e.PlatformObject;
      if (null != platformObject)
      {
        IPlatformAutomation2 automation = platformObject.PoInternalInterfaces as IPlatformAutomation2;
        if (null != automation)
        {
          // No duplicate check, so an object added twice yields two menu entries.
          m_HILAdapter.Add(automation);
        }
      }
    }

    private void poStates_OnRemoveComponentConnections(object sender, ComponentStateEventArgs e)
    {
      if (null != m_ProjectExperimentSupport)
      {
        //remove command event handler
        m_ProjectExperimentSupport.OnProvideCommands -= new OnProvideCommandsEventHandler(m_ProjectExperimentSupport_OnProvideCommands);
        m_ProjectExperimentSupport.OnCommand -= new OnCommandEventHandler(m_ProjectExperimentSupport_OnCommand);
      }
    
      // A later connect event looks the feature up again and re-subscribes.
      m_ProjectExperimentSupport = null;
    }
    private void poStates_OnConnectToOtherComponents(object sender, ComponentStateEventArgs e)
    {
      // A direct cast: a feature of another type throws here, while a missing one leaves the
      // parser null.
      m_SDFParser = (ISdfParser)m_FeatureManager.GetFeature("SdfParserProvider");
      // With as, a feature lacking the interface leaves the field null and no commands are ever
      // offered.
      m_ProjectExperimentSupport = m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport) as IProjectExperimentSupportEvents;
      if (null != m_ProjectExperimentSupport)
      {
        m_ProjectExperimentSupport.OnProvideCommands += new OnProvideCommandsEventHandler(m_ProjectExperimentSupport_OnProvideCommands);
        m_ProjectExperimentSupport.OnCommand += new OnCommandEventHandler(m_ProjectExperimentSupport_OnCommand);
      }
    }
    void m_ProjectExperimentSupport_OnCommand(ref CommandEventArgs e)
    {
      IDSNavigatorItem navigatorItem = e.NavigatorItem as IDSNavigatorItem;
      // Ids not in the mapping are left unhandled for other handlers, yet the mapping is still
      // cleared below.
      if (m_commandMapping.ContainsKey(e.CommandID))
      {
        // Marked handled before the download, so the command counts as handled even when the
        // target is gone or the download fails.
        e.CommandHandled = true;
        if (m_HILAdapter.Contains(m_commandMapping[e.CommandID]))
        {
          IPlatformAutomation2 automation = m_commandMapping[e.CommandID];
          try
          {
            switch ((NavigatorItems)navigatorItem.Type)
            {
              case NavigatorItems.eRTPlattform:
                if (null != m_SDFParser)
                {
                  // For eRTPlattform the item path is resolved through the SDF parser; for example
                  // StoragePath "Proj" and Name "Rt1" give "Proj\Rt1", whose target path is
                  // downloaded.
                  string path = m_SDFParser.GetTargetPath(navigatorItem.StoragePath + "\\" + navigatorItem.Name);
                  automation.DownloadRtApplicationWithDialogs(path, false);
                }
                break;
              case NavigatorItems.eRTFPlatform:
                // eRTFPlatform items pass the combined path straight to the download.
                automation.DownloadRtApplicationWithDialogs(navigatorItem.StoragePath + "\\" + navigatorItem.Name, false);
                break;
            }
          }
          catch (SystemException ex)
          {
            // Only SystemException is caught here; other exceptions reach the event's raiser.
            m_msgHandler.SubmitMessage(new Messages.IDS_EXCEPTION(ex.Message), null, null);
          }
        }
        else
        {
          m_msgHandler.SubmitMessage(new Messages.IDS_ProjectExperimentDownloadHWLost(), null, null);
        }
      }
      // Runs for every command, so ids are only valid until the next command event.
      m_commandMapping.Clear();
    }

    void m_ProjectExperimentSupport_OnProvideCommands(ref ProvideCommandsEventArgs e)
    {
      IDSNavigatorItem navigatorItem = e.NavigatorItem as IDSNavigatorItem;
      // Items of any other type get no commands.
      if ((NavigatorItems)navigatorItem.Type == NavigatorItems.eRTPlattform ||
        (NavigatorItems)navigatorItem.Type == NavigatorItems.eRTFPlatform)
      {
        // Numbering restarts at 10 on each call, overwriting mapping keys from the previous call.
        int currCommand = m_FirstCommandId;
        // Commands are only added for items whose component is "BuildManager".
        if (navigatorItem.ComponentName.Equals("BuildManager"))
        {
          // For example, two adapters produce commands 10 and 11 mapped to them in list order.
          foreach (IPlatformAutomation2 automation in m_HILAdapter)
          {
            try
            {
              // The cast runs first, so an adapter that is not an IPlatformObject is skipped
              // without adding a command or using up an id.
              string name = ((IPlatformObject)automation).PoDisplayName;
              e.Commands.Add(Resources.IDS_DOWNLOADVIAPROJTREE_LOAD + " " + name);
              // Commands, Keys and Ids are filled in step so that the same index describes one
              // command.
              e.Keys.Add(0);
              e.Ids.Add(currCommand);
              m_commandMapping[currCommand] = automation;
              currCommand++;
            }

            catch (Exception ex)
            {
              var message = new Messages.IDS_EXCEPTION(ex.Message);
              // Logged as a child message built from the fields of the exception message object.
              m_msgHandler.SubmitChildMessage(message.MessageCode, message.Severity, message.DialogFormat, message.Parameters);
            }
          }

        }
      }
    }
    #endregion //Events

    private const int m_FirstCommandId = 10;
    private int m_subModuleID = int.Parse(Resources.IDS_SUBMODULENUMBER);

    #endregion // Private

    #region IFeatureProvider Members

    /// <summary>
    /// Create the feature provider
    /// </summary>
    public bool Create(object featureManager, object configuration)
    {
      // Allocated before the feature-manager check, so the collections exist even when Create
      // returns false.
      m_commandMapping = new Dictionary<int, IPlatformAutomation2>();
      m_HILAdapter = new List<IPlatformAutomation2>();

      m_FeatureManager = featureManager as IFeatureManager;
      if (null != m_FeatureManager)
      {
        IComponentStateEvents poStates = m_FeatureManager as IComponentStateEvents;
        if (null != poStates)
        {
          poStates.OnConnectToOtherComponents += new EventHandler<ComponentStateEventArgs>(poStates_OnConnectToOtherComponents);
          poStates.OnRemoveComponentConnections += new EventHandler<ComponentStateEventArgs>(poStates_OnRemoveComponentConnections);
        }
        IPlaformManagementEvents poEvents = m_FeatureManager as IPlaformManagementEvents;
        if (null != poEvents)
        {
          poEvents.OnNewPlatformObject += new EventHandler<PlatformObjectEventArgs>(poEvents_OnNewPlatformObject);
          poEvents.OnRemovePlatformObject += new EventHandler<PlatformObjectEventArgs>(poEvents_OnRemovePlatformObject);
        }
      }
      else
      {
        // Returned when featureManager is null or not an IFeatureManager; no events are hooked
        // then.
        return false;
      }
      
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

    #endregion // IFeatureProvider Members

  }
}
