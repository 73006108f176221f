namespace torneTec.PlatformManagement.FeatureProvider
{
    using torneTec.Common.Serialization;
    using System;
    using System.Runtime.InteropServices;
    using torneTec.Common.UserData; 
    using System.Diagnostics;
    
    /// <summary>
    /// Serializer and deserializer for platform management data. The interface IDSUserDataInternal is the
    /// implementation for the user provided serialization and deserialization. The serialization and
    /// deserialization needs a level per object. This classes will be created and initilzed
    /// by the instance of the UserManagerProvider function block. For each level there will be a separat object
    /// reference. The levels are defined in the SaveLevelIDs enumeration of the
    /// GlobalStateManagerInternalLib5.
    /// </summary>
    /// <remarks>
    /// The IDs for the com object are fixed and must be changed if the object is moved from this
    /// project to another project. ClassInterface set to none is fixed, because only the base
    /// interface will be used here.
    /// </remarks>
    [ComVisible(true),
    ClassInterface(ClassInterfaceType.None),
    ComDefaultInterface(typeof(IDSUserDataInternal)),
    Guid("2692A10F-D115-4ebc-8201-F259A0710BA1"),
    ProgId("torneTec.PlatformManagement.UserManagerProviderSerializer.2")]
    public sealed class UserManagerProviderSerializer :
        IDSUserDataInternal, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Object reference to a UserManagerProvider object implemented in the service class.
        /// </summary>
        private IUserManagerInternal m_UserManagerProvider = null;
        /// <summary>
        /// This member should be implmented and kept for internal usages.
        /// </summary>
        IDSUserDataInternal m_Parent = null;

        /// <summary>
        /// This member should be implmented and kept for internal usages.
        /// </summary>
        UserSettingsLevel m_Level;

        /// <summary>
        /// Name of the section holding the platform management data.
        /// </summary>
        private string m_regKeyPlatformManagement = "PlatformManagement";
        #endregion

        #region public Members
        /// <summary>
        /// Set the reference to the service object. Only necessary data will be
        /// serialized and deserialized.
        /// </summary>
        /// <param name="userManProv"></param>
        public void SetUserManagerProvider(IUserManagerInternal userManProv)
        {
            // Until this is called, Serialize and Deserialize still open and close the section but
            // raise no events.
            m_UserManagerProvider = userManProv;
        }

        /// <summary>
        /// This method implements the read deserialization
        /// </summary>
        /// <param name="Stream"></param>
        public void Deserialize(IDSSerialize Stream)
        {
            // This flag is set only once the section is found, so the finally block closes only a
            // section this method tried to open.
            bool isOpen = false;

            try
            {
                string section = "";

                Stream.GetSubsection(ref section);
                while (section != null)
                {
                    // The section name is matched case-insensitively with the current culture, the
                    // same way the accessor matches sections.
                    if (section.Equals(m_regKeyPlatformManagement, StringComparison.CurrentCultureIgnoreCase))
                    {
                        isOpen = true;
                        break;
                    }
                    Stream.GetSubsection(ref section);
                }
                // When no PlatformManagement section exists yet, nothing is opened and no
                // Deserialize event is raised.
                if (isOpen == true)
                {
                    // The name is passed by a ref copy, so a callee that writes through the ref
                    // cannot change the field.
                    string sectionName = m_regKeyPlatformManagement;
                    Stream.OpenSection(ref sectionName);

                    if (m_UserManagerProvider != null)
                    {
                        m_UserManagerProvider.RaiseOnDeserializeEvent(Stream);
                    }
                }
                
            }
            catch (System.Exception ext)
            {
                // Exceptions are only traced, so a failing handler never escapes into the host's
                // load.
                Trace.Write(ext.ToString());
            }
            finally
            {
                // Stream is checked for null because the finally block also runs after failures
                // inside the try.
                if (isOpen && (Stream != null))
                {
                    try
                    {
                        Stream.CloseSection();
                    }
                    catch (System.Exception ext)
                    {
                        Trace.Write(ext.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Level of execution. The user data is used by different objects and are
        /// organized in a thee structure. This property stores the level of the DSUD
        /// object but is actually not used.
        /// </summary>
        public UserSettingsLevel Level
        {
            set
            {
                m_Level = value;
            }
            get
            {
                return m_Level;
            }
        }

        /// <summary>
        /// Reference to the parent node object of an DSUD object in the three structure
        /// organized by the global state manager. The user data is used by different
        /// objects and are organized in a thee structure. This property stores the
        /// reference.
        /// </summary>
        public IDSUserDataInternal Parent
        {
            set
            {
                m_Parent = value;
            }
            get
            {
                return m_Parent;
            }
        }
 
        /// <summary>
        /// This method implements the read serialization.
        /// </summary>
        /// <param name="Stream"></param>
        public void Serialize(IDSSerialize Stream)
        {
            try
            {
                // Unlike Deserialize, this opens the section without first looking for it among
                // the existing subsections.
                Stream.OpenSection(ref m_regKeyPlatformManagement);

                if (m_UserManagerProvider != null)
                {
                    // Handlers write below the PlatformManagement section, because the stream is
                    // positioned inside it here.
                    m_UserManagerProvider.RaiseOnSerializeEvent(Stream);
                }
            }
            catch (System.Exception ext)
            {
            	Trace.Write(ext.ToString());
            }
            finally
            {
                if (Stream != null)
                {
                    try
                    {
                        // A close that fails is only traced, so saving continues for the other
                        // user data objects.
                        Stream.CloseSection();
                    }
                    catch (System.Exception ext)
                    {
                        Trace.Write(ext.ToString());
                    }
                }
            
            }
        }

        public void Dispose()
        {
            // Only the back-reference is dropped; later Serialize and Deserialize calls still run
            // but raise no events.
            m_UserManagerProvider = null;
        }
        #endregion
    }
}
