/*
 * Keeps a per-user preselected platform number, reached through the "UserManager" feature, and
 * falls back to a supported platform when the stored one is not. Create stores the feature manager
 * and hooks its component-state events. Connecting looks up the user manager and registers the
 * serializer type with it. Disconnecting drops that reference. PreSelectedPlatform fetches the
 * serializer on every get or set, so it only has an effect between connect and disconnect:
 * otherwise reads return 0 and writes are ignored.
 */
using torneTec.Common.MessageHandler;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.FeatureProvider.Properties;

using System;
using System.Xml;

namespace torneTec.PlatformManagement.FeatureProvider
{
  /// <summary>
  /// Feature provider class 
  /// </summary>
  public class AddPlatformPreselectionProvider : IFeatureProvider, IAddPlatformPreselectionProvider
  {
    #region Members
    private IFeatureManager m_FeatureManager;
    private XmlElement m_Configuration;
    private IMessageHandler m_msgHandler;
    private IUserManagerProvider m_UserManagerProvider;
    /// <summary>
    /// Field initializers run before the constructor body, so the parsed value is ready for the
    /// message handler; a non-numeric resource throws during construction.
    /// </summary>
    private int m_subModuleID = int.Parse(Resources.IDS_SUBMODULENUMBER);
    #endregion


    #region Constructor

    /// <summary>
    /// construct, create the message handler
    /// </summary>
    public AddPlatformPreselectionProvider()
    {
      // Create message handler
      m_msgHandler = MessageHandlerFactory.CreateMessageHandler(PlatformManagementConstants.s_PlatformManagement, m_subModuleID, PlatformManagementConstants.GetComponentName());
     
    }

    #endregion 


    #region IFeatureProvider Members

    public bool Create(object featureManager, object configuration)
    {
      // Direct casts throw InvalidCastException for a wrong type, but a null argument passes and
      // simply skips the subscription below.
      m_Configuration = (XmlElement)configuration;
      m_FeatureManager = (IFeatureManager)featureManager;
      IComponentStateEvents poStates = (IComponentStateEvents)m_FeatureManager;
      if (null != poStates)
      {
        poStates.OnConnectToOtherComponents += new EventHandler<ComponentStateEventArgs>(poStates_OnConnectToOtherComponents);
        poStates.OnRemoveComponentConnections += new EventHandler<ComponentStateEventArgs>(poStates_OnRemoveComponentConnections);
      }
      
      // Returns true even when no events could be attached.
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

    #endregion IFeatureProvider Members


    #region Event Handlers
    internal void poStates_OnConnectToOtherComponents(object sender, ComponentStateEventArgs e)
    {
      try
      {
        // A failed cast or a null feature manager lands in the catch, leaving the previous
        // provider reference in place.
        m_UserManagerProvider = (IUserManagerProvider)m_FeatureManager.GetFeature("UserManager");

        //Support for Pre-selection DAG 
        if (null != m_UserManagerProvider)
        {
          // Registration uses 1 as first argument; the property below calls the same method with 0
          // to obtain the serializer object.
          m_UserManagerProvider.RegisterUserData(1, typeof(AddPlatformPreSelectionSerializer).GUID);      
        }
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
      m_UserManagerProvider = null;
      }
      catch (Exception ex)
      {
      //Log message
        m_msgHandler?.SubmitMessage(new Messages.IDS_EXCEPTION(ex.Message), null, null);
      }
      
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Holds the pre selected platform 
    /// </summary>
    public int PreSelectedPlatform 
    {
      get 
      { 
        // With no provider the null-conditional yields null, and the cast lets null through.
        AddPlatformPreSelectionSerializer poSerializer = (AddPlatformPreSelectionSerializer)m_UserManagerProvider?.RegisterUserData(0, typeof(AddPlatformPreSelectionSerializer).GUID);

        if (null != poSerializer)
        {
            // The stored value is not rewritten; an unsupported value just reads back as the first
            // supported platform type each time.
            if (PlatformHelper.IsPlatformSupported(poSerializer.PreSelectedPlatform))
              { return  poSerializer.PreSelectedPlatform; }
            else
              { return ((int)PlatformHelper.GetFirstSupportedPlatformType());}         
          }            
          return 0;
      }
      set
      {
        AddPlatformPreSelectionSerializer poSerializer = (AddPlatformPreSelectionSerializer)m_UserManagerProvider?.RegisterUserData(0, typeof(AddPlatformPreSelectionSerializer).GUID);
        
        if (null != poSerializer)
        {
          // Values are stored unchecked; support is only tested on read.
          poSerializer.PreSelectedPlatform = value;
        }
      }
    }

    #endregion Public Methods
  }
}
