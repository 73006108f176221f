/*
 * Feature that registers platform tree icons with the project manager and reports the offsets at
 * which they were added. Create stores the feature manager and the configuration and subscribes to
 * OnConnectToOtherComponents. When that event fires, the handler takes icon lists from the
 * navigator feature if it exists, or otherwise builds them from resources, and passes their
 * handles to IDSProjectManager, keeping the offsets it returns. Both offsets read 0 until the
 * handler has run successfully, and exceptions are reported through the message handler.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using torneTec.PlatformManagement.FeatureProvider.Messages;
using torneTec.Common.MessageHandler;

using torneTec.PlatformManagement.Automation;

using torneTec.ProjectExperimentInternalLib5;
using torneTec.GlobalStateManagerInternalLib5;

using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Automation;
using torneTec.Common.ServiceProviderInterfaces;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.PlatformManagement.FeatureProvider
{
    public class PlatformIconProvider : IFeatureProvider,
        IPlatformIconProvider
    {
        #region Member Variables

        private IFeatureManager m_FeatureManager = null;
        private XmlElement m_Configuration = null;
        private torneTec.Common.MessageHandler.IMessageHandler m_msgHandler = null;
        /// <summary>
        /// Parsed from a resource string while the object is being constructed; a non-numeric value
        /// makes int.Parse throw from the constructor.
        /// </summary>
        int m_subModuleID = int.Parse(torneTec.PlatformManagement.FeatureProvider.Properties.Resources.IDS_SUBMODULENUMBER);
        private int m_IconOffset = 0;
        private int m_StateIconOffset = 0;

        #endregion Member Variables

        #region Construction

        public PlatformIconProvider()
        {
            m_msgHandler = torneTec.Common.MessageHandler.MessageHandlerFactory.CreateMessageHandler(
                PlatformManagementConstants.s_PlatformManagement,
                m_subModuleID,
                PlatformManagementConstants.GetComponentName());
        }

        #endregion Construction

        #region IPlatformManagementFeature Members

        /// <summary>
        /// Create
        /// 
        /// Called to create the feature
        /// </summary>
        public bool Create(object featureManager, object configuration)
        {

            // Direct casts throw InvalidCastException when an argument has the wrong type; a null
            // feature manager passes the cast and leaves the event unsubscribed.
            m_Configuration = (System.Xml.XmlElement)configuration;
            m_FeatureManager = (IFeatureManager)featureManager;

            // A hard cast, so an object that does not implement the interface throws here instead
            // of giving null.
            IComponentStateEvents poStateEvents = (IComponentStateEvents)m_FeatureManager;
            if (poStateEvents != null)
            {
                poStateEvents.OnConnectToOtherComponents += new EventHandler<ComponentStateEventArgs>(
                    poStates_OnConnectToOtherComponents);
            }

            // Returns true whenever the casts succeed, whether or not the event was subscribed.
            return true;
        }

        public object Feature
        {
            get { return this; }
        }

        /// <summary>
        /// No configuration check is performed here; the result is always 0.
        /// </summary>
        public long VerifyConfiguration()
        {
            return 0;
        }

        internal void poStates_OnConnectToOtherComponents(object sender, ComponentStateEventArgs e)
        {
            try
            {
                IDSProjectManager poProjManager = (IDSProjectManager)ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSProjectManager).GUID);
                
                if (poProjManager != null)
                {
                    // create the ico list and assign it.

                    ImageList orIconList = new ImageList();
                    // Both new lists are replaced when the navigator feature supplies its own
                    // lists.
                    ImageList orStateIconList = new ImageList();
                    IPlatformNavigatorProvider oPlatformNavigatorProvider = m_FeatureManager.GetFeature(PlatformManagementConstants.s_FeatureProviderNavigator)
                        as IPlatformNavigatorProvider;

                    if (oPlatformNavigatorProvider != null)
                    {
                        orIconList = oPlatformNavigatorProvider.GetExperimentIconsList();
                        orStateIconList = oPlatformNavigatorProvider.GetExperimentStateIconsList();
                    }
                    else
                    {
                        orIconList.ColorDepth = ColorDepth.Depth24Bit;
                        orIconList.ImageSize = new Size(16, 16);
                        // Loads resources "Nodes1" to "Nodes32" in order, so image index n-1 holds
                        // resource "Nodes"+n, for example index 0 holds "Nodes1".
                        System.Drawing.Image[] orImages = new System.Drawing.Image[32];

                        for (int nIdx = 1; nIdx <= 32; nIdx++)
                        {
                            orImages[nIdx - 1] = (System.Drawing.Bitmap)torneTec.PlatformManagement.FeatureProvider.Properties.Resources.ResourceManager.GetObject(
                                "Nodes" + nIdx.ToString());
                        }
                        orIconList.Images.AddRange(orImages);

                        orStateIconList.ColorDepth = ColorDepth.Depth24Bit;
                        orStateIconList.ImageSize = new Size(16, 16);
                        // The state icons follow the same pattern with 8 images, "States1" to
                        // "States8".
                        orImages = new System.Drawing.Image[8];

                        for (int nIdx = 1; nIdx <= 8; nIdx++)
                        {
                            orImages[nIdx - 1] = (System.Drawing.Bitmap)torneTec.PlatformManagement.FeatureProvider.Properties.Resources.ResourceManager.GetObject(
                            "States" + nIdx.ToString());
                        }
                        orStateIconList.Images.AddRange(orImages);
                    }

                    // The list handles are passed as int. Icons are registered before state icons,
                    // so if the first call throws, m_StateIconOffset keeps its earlier value.
                    m_IconOffset = poProjManager.AddIcons((int)orIconList.Handle);
                    m_StateIconOffset = poProjManager.AddStateIcons((int)orStateIconList.Handle);
                }
            }
            catch (Exception exception)
            {
                // The failure is only reported; both offsets keep the values they had before the
                // handler ran.
                if (m_msgHandler != null)
                {
                    m_msgHandler.SubmitMessage(new IDS_EXCEPTION(exception.Message), null, null);
                }
            }
        }
        #endregion IPlatformManagementFeature Members

        #region IPlatformIconProvider Members

        /// <summary>
        /// Holds the offset returned by AddIcons, or 0 before the handler has succeeded.
        /// </summary>
        public int IconOffset
        {
            get { return m_IconOffset;}
        }

        public int StateIconOffset
        {
            get { return m_StateIconOffset; }
        }

        #endregion IPlatformIconProvider Members
    }  // class
}   // namespace
