namespace torneTec.PlatformManagement.FeatureProvider
{
    using System;
    using System.Runtime.InteropServices;
    using torneTec.Common;
    using torneTec.Common.MessageHandler;
    using torneTec.Common.Serialization;
    using torneTec.Common.UserData;
    using torneTec.InterfaceDefinitions.PlatformManagement;
    using PlatformManagement.FeatureProvider.Properties;
    using PlatformManagement.FeatureProvider.Messages;

    /// <summary>
    /// Implementation for the IFeatureProvider (IUserManagerProvider feature) interface. This is the
    /// starting point for the implementation of the provider's feature. This class is initialized
    /// by the FeatureManager of the IDS function block. New user data object will be registered for
    /// serialization and deserialization in this module.
    /// </summary>
    public class UserManagerProvider : IFeatureProvider, IUserManagerProvider, IUserManagerInternal
    {
        #region Service implementation
        #region Constructor

        private IFeatureManager m_FeatureManager;
        private System.Xml.XmlElement m_Configuration;
        private IMessageHandler m_msgHandler;
        private UserManagerProviderSerializer m_Serializer;

        /// <summary>
        /// Field initializers run before the constructor body, so this value is ready for the
        /// message handler below. A resource that is not an integer throws FormatException during
        /// construction.
        /// </summary>
        private int m_subModuleID = int.Parse(Resources.IDS_SUBMODULENUMBER);
        public UserManagerProvider()
        {
            // The message classes set SubModuleNumber 1806 directly, so this resource value has to
            // stay matched to them.
            m_msgHandler = MessageHandlerFactory.CreateMessageHandler(PlatformManagementConstants.s_PlatformManagement, m_subModuleID, PlatformManagementConstants.GetComponentName());
        }

        #endregion

        #region IFeatureProvider Members

        /// <summary>
        /// Idle constructor, final initialization will be invoked here.
        /// </summary>
        /// <param name="featureManager"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public bool Create(object featureManager, object configuration)
        {
            // A null argument passes these casts unchanged, but an argument of the wrong type
            // throws InvalidCastException.
            this.m_Configuration = (System.Xml.XmlElement)configuration;
            this.m_FeatureManager = (IFeatureManager)featureManager;
            // Serializer registration waits for the connect event instead of happening here in
            // Create.
            IComponentStateEvents poStates = (IComponentStateEvents)m_FeatureManager;
            if (poStates != null)
            {
                poStates.OnConnectToOtherComponents += new EventHandler<ComponentStateEventArgs>(poStates_OnConnectToOtherComponents);
                poStates.OnRemoveComponentConnections += new EventHandler<ComponentStateEventArgs>(poStates_OnRemoveComponentConnections);
            }
            // Always reports success; the registration that can fail happens later, in the connect
            // handler.
            return true;
        }

        /// <summary>
        /// Accessor function used by the IFeatureProvider client. The client is the
        /// IDS function block.
        /// </summary>
        public object Feature
        {
            get
            {
                // The provider is itself the feature object, so clients cast this instance to
                // IUserManagerProvider.
                return this;
            }
        }

        /// <summary>
        /// Configuration of this interface is currently not needed. This will be done by
        /// hardware management service provider. Therefore this method will not be used and
        /// it simple returns zero.
        /// </summary>
        /// <returns></returns>
        public long VerifyConfiguration()
        {
            return 0;
        }
        #endregion
        #endregion

        #region IUserManagerProvider Members
        /// <summary>
        /// This internal implementation of the IUserManagerProvider interface offers the possibility to
        /// social platform management to serialize and deserialize specific data collected at runtime.
        /// Internal class implementation which realizes the serialization and
        /// deserialization of the necessary data.
        /// </summary>
        public event EventHandler<EventArgs> Deserialize;

        /// <summary>
        /// Internal class implementation which realizes the serialization and deserialization of the
        /// necessary data.
        /// </summary>
        public event EventHandler<EventArgs> Serialize;

        #endregion

        #region IFeatureProvider Members

        /// <summary>
        /// Method used to register user data in the global state manger.
        /// </summary>
        /// <param name="Levels">
        /// enumeration of SaveLevelIDs see GlobalStateManagerInternalLib5
        /// </param>
        /// <param name="UserDataObject">
        /// UserDataObject to register in the globalstatemanager
        /// </param>
        /// <returns>
        /// the object returned by global statemanger api
        /// </returns>
        public object RegisterUserData(int Levels, Guid UserDataObject)
        {
            try
            {
                // The service is looked up by the interface GUID. A missing service makes the
                // method return null instead of throwing.
                IDSUserDataManager userDataManager = (IDSUserDataManager)ServiceProviderHelper.ServiceProvider.GetService(typeof(IDSUserDataManager).GUID);

                if (userDataManager != null)
                {
                    // The object ID is passed as a string in the default hyphenated Guid format.
                    return userDataManager.RegisterUserData(Levels, UserDataObject.ToString());
                }
            }
            catch (System.Exception ex)
            {
                if (m_msgHandler != null)
                {
                    // Failures are reported through the message handler and never rethrown, so
                    // callers only ever see a null result.
                    m_msgHandler.SubmitMessage(new IDS_EXCEPTION(ex.Message));
                }
            }

            return null;
        }

        /// <summary>
        /// This event is fired if all OCX components are initialized with this object. This is the
        /// correct state to register the object for serialization and deserialization.
        /// </summary>
        /// <param name="sender">component state event sender</param>
        /// <param name="e">component state event argument</param>
        internal void poStates_OnConnectToOtherComponents(object sender, ComponentStateEventArgs e)
        {
            try
            {
                // The 'as' cast yields null if the registered object is not this serializer type,
                // and then no events are ever forwarded.
                m_Serializer = (this.RegisterUserData(1, typeof(UserManagerProviderSerializer).GUID) as UserManagerProviderSerializer);
                if (m_Serializer != null)
                {
                    // Gives the serializer a way back to this provider, so stream callbacks turn
                    // into Serialize and Deserialize events.
                    m_Serializer.SetUserManagerProvider(this);
                }
            }
            catch (System.Exception ex)
            {
                if (m_msgHandler != null)
                {
                    m_msgHandler.SubmitMessage(new Messages.IDS_EXCEPTION(ex.Message));
                }
            }

            return;
        }

        internal void poStates_OnRemoveComponentConnections(object sender, ComponentStateEventArgs e)
        {
            try
            {
                // Dispose only drops the serializer's back-reference; clearing the field lets a
                // later connect event register again.
                if (m_Serializer != null)
                {
                    m_Serializer.Dispose();
                }
                m_Serializer = null;
            }
            catch (System.Exception ex)
            {
                if (m_msgHandler != null)
                {
                    m_msgHandler.SubmitMessage(new Messages.IDS_EXCEPTION(ex.Message));
                }
            }
        }

        #endregion

        #region IUserManagerInternal Members

        /// <summary>
        /// Raises the Serialize event with a data accessor working on the given stream.
        /// </summary>
        /// <param name="stream">serialization stream</param>
        public void RaiseOnSerializeEvent(IDSSerialize stream)
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            EventHandler<EventArgs> handler = Serialize;
            if (handler != null)
            {
                // Handlers receive the accessor as sender, cast to IUserManagerData. It works on
                // the caller's stream, so it is only valid during the event.
                UserManagerDataAccessor accessor = new UserManagerDataAccessor(stream);
                handler(accessor, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the Deserialize event with a data accessor working on the given stream.
        /// </summary>
        /// <param name="stream">serialization stream</param>
        public void RaiseOnDeserializeEvent(IDSSerialize stream)
        {
            EventHandler<EventArgs> handler = Deserialize;
            if (handler != null)
            {
                UserManagerDataAccessor accessor = new UserManagerDataAccessor(stream);
                handler(accessor, EventArgs.Empty);
            }
        }

        #endregion

        #region Private CLASSES

        /// <summary>
        /// The one and only data accessor object will be implemented in this internal class.
        /// The implementation "reads" the data stored in the file. The data is
        /// will be accessed via Serialize and Deserialize event. Only the parent object of
        /// this object implements the data access for one kind of data.
        /// </summary>
        private class UserManagerDataAccessor : IUserManagerData
        {
            /// <summary>
            /// Implementation of the IDSSerialize data stream interface is kept here.
            /// </summary>
            private IDSSerialize stream = null;

            /// <summary>
            /// A path is parent sections followed by a value name. For example, "Grid/Layout/Width"
            /// opens Grid, then Layout, and reads or writes Width. A single name such as "Width"
            /// refers to a value in the current section.
            /// </summary>
            private char[] delimiter = new char[] { '/' };
            /// <summary>
            /// UserManagerDataAccessor constructor.
            /// </summary>
            /// <param name="stream">Serializer implementation.</param>
            public UserManagerDataAccessor(IDSSerialize stream)
            {
                this.stream = stream;
            }

            #region IUserManagerData Members
            /// <summary>
            /// See interface description.
            /// </summary>
            public bool GetData(string path, out object data)
            {
                // A missing section and a stored null both return false, and the two cases cannot
                // be told apart.
                data = null;

                string[] sections;
                if (CheckPath(path, out sections) == false)
                {
                    return false;
                }

                data = GetDataFromSubSection(sections, 0);

                return data != null;
            }

            /// <summary>
            /// See interface description.
            /// </summary>
            public bool SetData(string path, object data)
            {
                string[] sections;
                if (CheckPath(path, out sections) == false)
                {
                    return false;
                }

                // A null value is rejected and nothing is written.
                if (data == null)
                {
                    return false;
                }

                return SetDataForSection(sections, 0, data);
            }
            #endregion

            #region Private Members

            private bool CheckPath(string path, out string[] paths)
            {
                paths = null;

                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                // RemoveEmptyEntries drops leading, trailing and doubled slashes, so
                // "/Grid//Width/" becomes ["Grid", "Width"].
                paths = path.Split(delimiter, System.StringSplitOptions.RemoveEmptyEntries);

                // A path made only of slashes, such as "///", splits into zero entries and is
                // rejected.
                if (paths.Length == 0)
                {
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Store the data in the IDSSerialize data stream.
            /// </summary>
            /// <param name="sections"></param>
            /// <param name="idx"></param>
            /// <param name="data"></param>
            /// <returns></returns>
            private bool SetDataForSection(string[] sections, int idx, object data)
            {
                bool ret = false;

                // Every index below the last one names a parent section; the last one names the
                // value.
                if (idx < (sections.Length - 1))
                {
                    // we are still in a parents section try to open it
                    string section = null;
                    // test the presents of the section
                    stream.GetSubsection(ref section);

                    // GetSubsection steps through the child sections and ends the walk by setting
                    // the name to null.
                    while (null != section)
                    {
                        // Matching uses case-insensitive comparison in the current culture, so
                        // "grid" and "Grid" address the same section.
                        if (section.Equals(sections[idx], StringComparison.CurrentCultureIgnoreCase))
                        {
                            // open the secton
                            stream.OpenSection(ref sections[idx]);
                            ret = SetDataForSection(sections, ++idx, data);
                            // close the section
                            stream.CloseSection();
                            // Breaking leaves section non-null, which skips the creation branch
                            // below.
                            break;
                        }
                        stream.GetSubsection(ref section);
                    }
                    // Reached only when every sibling was checked without a match.
                    if (null == section)
                    {
                        // We need to relocate into the section value which is valid for both cases.
                        // 1) A new section needs to be created in the serialized content stream
                        // 2) The section exists and we has the third section where is probably missing.

                        // no section was opened so create one if necessary
                        stream.NewSection(sections[idx]);
                        // and go deeper into the subs
                        ret = SetDataForSection(sections, ++idx, data);
                        // close the section again
                        stream.CloseSection();
                    }
                }
                else
                {
                    // Finally we have arrived in the umexperiment section where we can write the data.
                    stream.WriteData(sections[sections.Length - 1], data);
                    // Arriving at the last element counts as success.
                    ret = true;
                }

                return ret;
            }
            /// <summary>
            /// Get the data from the IDSSerialize data stream section.
            /// </summary>
            /// <param name="sections"></param>
            /// <param name="idx"></param>
            /// <returns></returns>
            private object GetDataFromSubSection(string[] sections, int idx)
            {
                object data = null;

                // Unlike the setter, a missing parent section is never created; data stays null
                // and the caller gets false.
                if (idx < (sections.Length - 1))
                {
                    string section = null;
                    // we are still in a parents section
                    stream.GetSubsection(ref section);

                    while (null != section)
                    {
                        if (section.Equals(sections[idx], StringComparison.CurrentCultureIgnoreCase))
                        {
                            // open a subsection
                            stream.OpenSection(ref sections[idx]);
                            data = GetDataFromSubSection(sections, ++idx);
                            stream.CloseSection();
                            break;
                        }
                        stream.GetSubsection(ref section);
                    }
                }
                else
                {
                    // we are in the section where our data is located read it
                    stream.ReadData(ref sections[sections.Length - 1], out data);
                }

                // Null here means that either some parent section was missing or the value itself
                // read as null.
                return data;
            }
            #endregion
        }
        #endregion
    }
}
