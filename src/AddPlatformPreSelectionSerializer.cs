/*
 * Stores one integer, the pre-selected platform, in an IDSSerialize stream as the value
 * "LastPlatform" inside a section named "AddPlatformSettings". Serialize opens that section,
 * writes the value and closes it again. Deserialize first walks the stream's subsections looking
 * for a matching section name, and only then opens the section and reads the value back. Both
 * methods catch every exception and only trace it, so a failed read leaves the current value in
 * place. The class is exposed to COM with no generated class interface, only through
 * IDSUserDataInternal.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.UserData;
using torneTec.Common.Serialization;

namespace torneTec.PlatformManagement.FeatureProvider
{
    [ComVisible(true)]
    [Guid("6FB32466-A6FC-4d6a-99FE-6A977598B373")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IDSUserDataInternal))]
    [ProgId("torneTec.PlatformManagement.AddPlatformPreSelectionSerializer.2")]
    public class AddPlatformPreSelectionSerializer : IDSUserDataInternal
    {
        #region Member Variables

        /// <summary>
        /// Starts at 3 and keeps whatever value it holds when Deserialize finds no matching section
        /// or its read fails.
        /// </summary>
        private int m_PreSelectedPlatform = 3;
        private IDSUserDataInternal m_Parent = null;
        private UserSettingsLevel m_Level;
        private const string m_regKeyLastPlatform = "LastPlatform";
        /// <summary>
        /// A field rather than a const because OpenSection takes the section name by ref.
        /// </summary>
        private string m_regKeyAddPlatformSettings = "AddPlatformSettings";

        #endregion Member Variables

        #region UserData IDSUserDataInternal Members

        public int PreSelectedPlatform
        {
            get
            {
                return m_PreSelectedPlatform;
            }
            set
            {
                m_PreSelectedPlatform = value;
            }
        }

        public UserSettingsLevel Level
        {
            get
            {
                return m_Level;
            }
            set
            {
                m_Level = value;
            }
        }

        public IDSUserDataInternal Parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        #endregion IDSUserDataInternal Members

        #region IDSUserDataInternal Members

        public void Serialize(IDSSerialize Stream)
        {
            try
            {
                // write the last selected platform
                Stream.OpenSection(ref m_regKeyAddPlatformSettings);
                    Stream.WriteData(m_regKeyLastPlatform, m_PreSelectedPlatform);
                // Reached only when the write succeeded; if OpenSection or WriteData throws,
                // control jumps to the catch and the section is not closed here.
                Stream.CloseSection();        
            }  // try

            catch (Exception exception)
            {
                System.Diagnostics.Trace.Write(exception.ToString());
            }
        }  // Serialize
        
        
        public void Deserialize(IDSSerialize Stream)
        {
            try
            {
                bool found = false;

                // Starting with null asks GetSubsection for the first subsection; a null name
                // coming back ends the search loop.
                string sSectionName = null;

                // get the first section
                Stream.GetSubsection(ref sSectionName);

                // more sections?
                while (sSectionName != null)
                {
                    // Names are compared case-insensitively under the current culture, so
                    // "addplatformsettings" also matches.
                    if (sSectionName.Equals(
                        m_regKeyAddPlatformSettings, StringComparison.CurrentCultureIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                    Stream.GetSubsection(ref sSectionName);
                }

                if (found)
                {
                    string sKey = m_regKeyAddPlatformSettings;
                    Stream.OpenSection(ref sKey);
                    object selection = null;
                    // ReadData takes the key by ref, so a local copy of the const is passed.
                    string regKeyLastPlatform = m_regKeyLastPlatform;
                    Stream.ReadData(ref regKeyLastPlatform, out selection);

                    // Unboxing cast that throws if the stored value is not a boxed int; the catch
                    // then leaves the field unchanged and CloseSection is skipped.
                    m_PreSelectedPlatform = (int)selection;

                    // go back
                    Stream.CloseSection();
                }   
            }  // try

            catch (Exception exception)
            {
                System.Diagnostics.Trace.Write(exception.ToString());
            }
        }

        #endregion IDSUserDataInternal Members
    } // class
} // namespace
