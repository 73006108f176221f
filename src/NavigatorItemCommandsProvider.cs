/*
 * Supplies the context commands that the navigator tree shows for platform management items.
 * Create stores the feature manager and subscribes to its connect event. When that event fires,
 * the handler looks up the project/experiment support feature and attaches to its command events.
 * From then on, each request for commands on a navigator item runs
 * peEventsProvider_OnProvideCommands. That handler chooses commands by the item's type and appends
 * them to three parallel lists of text, id and key. It ends with entries read from the platform's
 * own "Device" menu.
 */
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using torneTec.Common.MessageHandler;
using torneTec.Common.Serialization;
using torneTec.Common.ServiceProviderClient;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.ProjectExperimentInternalLib5;
using System;
using System.Xml;
using Res = torneTec.PlatformManagement.FeatureProvider.Properties.Resources;
using System.Diagnostics;

namespace torneTec.PlatformManagement.FeatureProvider
{
    public class NavigatorItemCommandsProvider : IFeatureProvider
    {
        #region Fields
        /// <summary>
        /// Set by Create; the event handlers look up features through it, so Create must run before
        /// any event is raised.
        /// </summary>
        private IFeatureManager m_FeatureManager;
        private XmlElement m_Configuration;
        /// <summary>
        /// Created once in the constructor; the connect handler checks it for null before reporting
        /// an exception through it.
        /// </summary>
        private IMessageHandler m_msgHandler;
        /// <summary>
        /// Parsed from a resource string in the field initializer, which runs before the
        /// constructor body, so the value is ready when the message handler is created; a resource
        /// that is not an integer makes construction throw FormatException.
        /// </summary>
        private int m_subModuleID = int.Parse(Res.IDS_SUBMODULENUMBER);
        #endregion

        #region Constructor

        public NavigatorItemCommandsProvider()
        {
            m_msgHandler = MessageHandlerFactory.CreateMessageHandler(PlatformManagementConstants.s_PlatformManagement, m_subModuleID, PlatformManagementConstants.GetComponentName());
        }

        /// <summary>
        /// Appends one command per top-level entry of the platform's "Device" menu, read through
        /// INavigatorNodes2 on the item's UserDataUnknown; if that object does not implement the
        /// interface, nothing is added. Each id starts as the entry's menu index, becomes the
        /// DYNAMIC link value for a dynamic-choice root, and is negated when the tree-or-context
        /// attribute is 0, so an entry at index 7 with that attribute 0 is added with id -7.
        /// </summary>
        private void InsertDeviceSpecificCommands(ref ProvideCommandsEventArgs e)
        {
            // Direct cast: an item that is not an IDSNavigatorItem throws InvalidCastException
            // here.
            IDSNavigatorItem item = (IDSNavigatorItem)e.NavigatorItem;

            if (item.UserDataUnknown is INavigatorNodes2 oNodes2)
            {
                int index = 0;
                oNodes2.GetFirstMenuItem("Device", out index);
                // NOENTRY from GetFirstMenuItem means an empty menu: the body does nothing and the
                // loop condition ends it. GetNextMenuItem updates index in place, and the walk
                // stops once it yields NOENTRY.
                do
                {
                    if (index != (int)StaticNodeLink.NOENTRY)
                    {
                        int id = index;
                        oNodes2.GetMenuItemAttribute("Device", index, (int)AttributeFlags.MENUFLAGS, out object o);
                        // Reaching this branch means the asserted condition is false, so
                        // Trace.Assert reports the message; the entry is still added below with
                        // its index as id.
                        if ((int)MenuItemFlags.POPUP == (int)o)
                        {
                            Trace.Assert(((int)MenuItemFlags.POPUP) != (int)o, "POP Up menus are not supported by the navigator tree");
                        }
                        else if (((int)MenuItemFlags.DYNAMIC_CHOICE_ROOT) == (int)o)
                        {
                            id = (int)StaticNodeLink.DYNAMIC;
                        }

                        oNodes2.GetMenuItemAttribute("Device", index, (int)AttributeFlags.TREEORCONTEXT, out o);
                        if (0 == (int)o)
                        {
                            id = -id;
                        }

                        oNodes2.GetMenuItemAttribute("Device", index, (int)AttributeFlags.TEXT, out o);
                        // Text, id and key are appended together so the three lists stay aligned
                        // by position.
                        e.Commands.Add((string)o);
                        e.Ids.Add(id);
                        e.Keys.Add((int)CMenuKeys.NOCMDKEY);

                        // Only the first sub-item is probed: any sub-menu triggers an assertion
                        // report, and its items are never added.
                        int submenuIndex = 0;
                        oNodes2.GetFirstSubMenuItem("Device", index, out submenuIndex);
                        if ((int)StaticNodeLink.NOENTRY != submenuIndex)
                        {
                            Trace.Assert((int)StaticNodeLink.NOENTRY == submenuIndex, "sub menus are not yet supported by the experiment navigator");
                        }
                        oNodes2.GetNextMenuItem("Device", ref index);
                    }
                }
                while (index != (int)StaticNodeLink.NOENTRY);
            }
        }
        #endregion

        #region IPlatformManagementComponent

        /// <summary>
        /// Called by the platform manager, so that the component has the
        /// chance to load the component specific settings or perform other
        /// component specific installation or initialization procedures, if any.
        /// </summary>
        /// <param name="featureManager">for callback of the platform manager</param>
        /// <param name="configuration">the specific settings for this component, if any</param>
        public bool Create(object featureManager, object configuration)
        {
            // save the parameters
            m_Configuration = (XmlElement)configuration;
            // Explicit casts: a configuration that is not an XmlElement, or a feature manager that
            // is not an IFeatureManager, throws InvalidCastException; null values pass through.
            m_FeatureManager = (IFeatureManager)featureManager;

            // attach the state events
            // Currently the NavigatorItemCommandsProvider has no controller or PO interfaces, but the m_FeatureManager can be used to act as a IComponentStateEventsForChildren
            IComponentStateEvents poStates = (IComponentStateEvents)m_FeatureManager;
            // A null feature manager casts to null, so Create returns true without subscribing and
            // the command handlers are never attached.
            if (poStates != null)
            {
                poStates.OnConnectToOtherComponents += poStates_OnConnectToOtherComponents;
            }

            return true;
        }

        /// <summary>
        /// Gives the Feature of the property provider.
        /// </summary>
        public object Feature
        {
            get { return this; }
        }

        /// <summary>
        /// Retrieve the configuration status of the feature module
        /// </summary>
        public long VerifyConfiguration()
        {
            // Always reports 0 as the configuration status.
            return 0;
        }
        #endregion

        #region Private eventsHandler

        /// <summary>
        /// Runs when the feature manager raises its connect event and attaches both command
        /// handlers to the project/experiment support feature. A missing feature gives a null cast
        /// result, so the += throws and the exception text goes to the message handler instead of
        /// propagating. Each call adds the handlers again, so a second event would make each
        /// request run them twice.
        /// </summary>
        internal void poStates_OnConnectToOtherComponents(object sender, ComponentStateEventArgs e)
        {
            try
            {
                IProjectExperimentSupportEvents projectExperimentSupportProviderInterface = (IProjectExperimentSupportEvents)m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderProjectExperimentSupport);
                projectExperimentSupportProviderInterface.OnProvideCommands += peEventsProvider_OnProvideCommands;
                projectExperimentSupportProviderInterface.OnCommand += peEventsProvider_OnCommand;
            }
            catch (Exception ex)
            {
                if (m_msgHandler != null)
                {
                    m_msgHandler.SubmitMessage(new Messages.IDS_EXCEPTION(ex.Message), null, null);
                }
            }
        } //poStates_OnConnectToOtherComponents

        /// <summary>
        /// Items that are not IDSNavigatorItem4, and types other than the four checked here, get no
        /// commands. Platform items and group members get add and configure, a connect entry when
        /// the platform object is an IBasePlatform, and a reset entry when driver configuration
        /// support reads as available. The device menu entries follow last. A shut-down platform
        /// with support available thus gets four fixed commands plus its device entries.
        /// </summary>
        private void peEventsProvider_OnProvideCommands(ref ProvideCommandsEventArgs e)
        {
            if (e.NavigatorItem is IDSNavigatorItem4 navigatorItem)
            {
                // insert commands to the platform items of the navigator tree
                if (navigatorItem.Type == (int)DSRootNavigatorItemTypes.PLATFORM_TYPE || navigatorItem.Type == (int)DSRootNavigatorItemTypes.PM_GROUP_MEMBER)
                {
                    try
                    {
                        // The item's platform becomes the current one, through the add-platform
                        // feature if present, else through the selected-platform feature with the
                        // navigator tree as originator. Any exception from these lookups is
                        // ignored so the commands are still offered.
                        IAddPlatformProviderInternal addPlatformProvider = m_FeatureManager.GetFeature("AddPlatform") as IAddPlatformProviderInternal;
                        if (addPlatformProvider != null)
                        {
                            addPlatformProvider.AddPlatformPoInternal.PlatformName = navigatorItem.Name;
                        }
                        else
                        {
                            // Currently there is no AddPlatformProvider defined in this feature provider, so the SelectedPlatform needs to be set analog the AddPlatformProvider
                            ISelectedPlatformProvider selectPlatformProvider = m_FeatureManager.GetFeature("SelectedPlatformProvider") as ISelectedPlatformProvider;
                            if (selectPlatformProvider != null)
                            {
                                selectPlatformProvider.SetSelectedPlatform(navigatorItem.Name, "Device", SelectionChangedOriginator.NAVIGATOR_TREE);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    e.Commands.Add(Res.ID_CMD_ADDPLATFORM);
                    e.Ids.Add((int)SupportedProjectExperimentCommands.ADDPLATFORM);
                    e.Keys.Add((int)CMenuKeys.NOCMDKEY);

                    e.Commands.Add(Res.ID_CMD_CONFIGUREPLATFORM);
                    e.Ids.Add((int)SupportedProjectExperimentCommands.CONFIGUREPLATFORM);
                    e.Keys.Add((int)CMenuKeys.NOCMDKEY);

                    IPlatformObject platformObj = PlatformHelper.GetPlatformObject(navigatorItem.Name);

                    if (platformObj is IBasePlatform basePlatform)
                    {
                        // The connect id is positive only for CONNECTIONTODEVICESHUTDOWN and
                        // negative for every other state. The id goes in before its text and key,
                        // and the lists are aligned again once both follow.
                        ConnectionState state = (ConnectionState)basePlatform.GetPlatformState((PlatformStates)PlatformStateDefinitions.CONNECTION);

                        if (state == ConnectionState.CONNECTIONTODEVICESHUTDOWN)
                        {
                            e.Ids.Add((int)SupportedProjectExperimentCommands.CONNECTPLATFORM);
                        }
                        else
                        {
                            e.Ids.Add(-((int)SupportedProjectExperimentCommands.CONNECTPLATFORM));
                        }

                        e.Commands.Add(Res.ID_CMD_DISCONNECTPLATFORM);
                        e.Keys.Add((int)CMenuKeys.NOCMDKEY);
                    }

                    if (platformObj is IPlatformProperties platformProp)
                    {
                        // The out value is cast to int, so the property must deliver a boxed int.
                        platformProp.GetProperty((PlatformProperty)PlatformPropertyDefinitions.DEVICE_DRIVER_CONFIGURATION_INTERFACE_SUPPORT, out object configSupport);
                        if ((int)PlatformPropertyDefinitions.DEVICE_DRIVER_CONFIGURATION_INTERFACE_SUPPORT_AVAILABLE == (int)configSupport)
                        {
                            e.Commands.Add(Res.ID_CMD_RESETDD);
                            e.Ids.Add((int)SupportedProjectExperimentCommands.RESETDD);
                            e.Keys.Add((int)CMenuKeys.NOCMDKEY);
                        }
                    }

                    InsertDeviceSpecificCommands(ref e);
                } //if PLATFORM_TYPE PM_GROUP_MEMBER
                else if (navigatorItem.Type == (int)DSRootNavigatorItemTypes.PLATFORM_MANAGEMENT_ROOT_ITEM)
                {
                    e.Commands.Add(Res.ID_CMD_ADDPLATFORM);
                    e.Ids.Add((int)SupportedProjectExperimentCommands.ADDPLATFORM);
                    e.Keys.Add((int)CMenuKeys.NOCMDKEY);
                }
                else if (navigatorItem.Type == (int)DSRootNavigatorItemTypes.PM_GROUP)
                {
                    // A group item gets the add command only when it equals the experiment's
                    // platform management root item; other groups get nothing.
                    IDSNavigatorItem4 platformManagementRootItem = ProjectExperimentHelper.GetPlatformManagementRootItem() as IDSNavigatorItem4;
                    if (navigatorItem.Equals(platformManagementRootItem))
                    {
                        e.Commands.Add(Res.ID_CMD_ADDPLATFORM);
                        e.Ids.Add((int)SupportedProjectExperimentCommands.ADDPLATFORM);
                        e.Keys.Add((int)CMenuKeys.NOCMDKEY);
                    }
                }// if PM_GROUP
            }
        }// peEventsProvider_OnProvideCommands

        /// <summary>
        /// Commands raised through this event are ignored by this provider.
        /// </summary>
        private void peEventsProvider_OnCommand(ref CommandEventArgs e)
        {
            /* Commands not handled in NavigatorItemCommandsProvider - torneTec internal command
             * AddPlatform
             * DisconnectPlatform
             * ConfigurePlatform
             * ConnectPlatform
             */
        }

        #endregion
    } // end class NavigatorItemCommandsProvider
} // end namespace torneTec.PlatformManagement.FeatureProvider
