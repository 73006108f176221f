/*
 * Read-only pair of a property object and its priority, fixed by the internal constructor and
 * exposed through IPageInfo.
 */
using System;

using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformManagement.FeatureProvider
{
    internal class PageInfo : IPageInfo
    {
        /// <summary>
        /// Both values are stored exactly as given, with no check, so the property object may be
        /// null.
        /// </summary>
        internal PageInfo(Object propObject, int pagePriority)
        {
            m_Priority = pagePriority;
            m_PropertyObject = propObject;
        }

        #region IPageInfo Members

        public Object PropertyObject { get { return m_PropertyObject;} }

        public int Priority { get { return m_Priority; } }

        #endregion // IPageInfo Members

        #region MemberVariables
        private int m_Priority;
        private Object m_PropertyObject;
        #endregion // MemberVariables

    }
}
