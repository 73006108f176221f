/*
 * Receives navigator item events from a COM connection point and hands each one to a delegate
 * supplied by the owner. The owner assigns the functor properties and then calls Advise, which
 * finds the connection point for IDSNavigatorItemEvents on the related item and registers this
 * object, keeping the returned cookie. Unadvise uses that cookie to deregister and then drops the
 * item reference. An event that has no delegate assigned is ignored, and the two event methods
 * that return int answer 0 in that case.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.PlatformManagement.FeatureProvider
{
    /// <summary>
    /// Sink Class for IDSNavigatorItemEvents IConnectionPoints
    /// </summary>
    internal sealed class NavigatorItemEventsSink
        :
        IDSNavigatorItemEvents3,
        INavigatorItemSupportEvents
    {
        #region Construction

        /// <summary>
        /// Only stores the item; nothing is connected until Advise is called.
        /// </summary>
        public NavigatorItemEventsSink(IDSNavigatorItem relatedItem)
        {
            m_RelatedItem = relatedItem;
        }
        #endregion Construction

        #region IDSNavigatorItemEvents2ImplementationMembers

        public void ItemChanged(IDSNavigatorItem Item, string Property)
        {
            if (m_ItemChangedFunctor != null)
                m_ItemChangedFunctor(Item, Property);
        }


        /// <summary>
        /// Returns the delegate's answer unchanged; with no delegate assigned the answer is 0.
        /// </summary>
        public int ItemChanging(IDSNavigatorItem Item, string Property)
        {
            if (m_ItemChangingFunctor != null)
                return m_ItemChangingFunctor(Item, Property);
            else
                return 0;
        }


        public void ItemClicked(IDSNavigatorItem Item, int FirstSelection)
        {
            if (m_ItemClickedFunctor != null)
                m_ItemClickedFunctor(Item, FirstSelection);
        }


        public void ItemExpanded(IDSNavigatorItem Item, TreeExpandOptions ExpandAction)
        {
            if (m_ItemExpandedFunctor != null)
                m_ItemExpandedFunctor(Item, ExpandAction);
        }

        public void ItemSelected(IDSNavigatorItem Item, int SelectedCount)
        {
            if (m_ItemSelectedFunctor != null)
                m_ItemSelectedFunctor(Item, SelectedCount);
        }

        /// <summary>
        /// Same pattern as ItemChanging: the delegate's int result is passed back, or 0 when no
        /// delegate is set.
        /// </summary>
        public int ItemVisibilityChanging(IDSNavigatorItem Item, int Visible)
        {
            if (m_ItemVisibilityChangingFunctor != null)
                return (m_ItemVisibilityChangingFunctor(Item, Visible));
            else
                return 0;
        }

        public void ItemVisible(IDSNavigatorItem Item, int Visible)
        {
            if (m_ItemVisibleFunctor != null)
                m_ItemVisibleFunctor(Item, Visible);
        }


        #endregion IDSNavigatorItemEvents2ImplementationMembers

        #region IIDSNavigatorItemEventsHandlingConnectionPointImplementation

        /// <summary>
        /// Returns false only when an exception is thrown. If the item is not a connection point
        /// container, or no matching point is found, nothing is registered but true is still
        /// returned.
        /// </summary>
        public bool Advise()
        {
            try
            {
                IConnectionPointContainer container = m_RelatedItem as IConnectionPointContainer;

                if (container != null)
                {
                    IConnectionPoint connectionPoint;
                    // The connection point is looked up by the GUID of IDSNavigatorItemEvents, and
                    // the same GUID is used again in Unadvise so that both find the same point.
                    Guid riid = typeof(IDSNavigatorItemEvents).GUID;

                    container.FindConnectionPoint(ref riid, out connectionPoint);
                    // Advise fills m_Cookie, which identifies this connection and is needed later
                    // by Unadvise.
                    if (connectionPoint != null)
                        connectionPoint.Advise(this, out m_Cookie);
                }
            }

            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.ToString());
                return false;
            }
            return true;
        }


        /// <summary>
        /// Clears the related item and the cookie only after a successful lookup and unadvise. If
        /// an exception is thrown they keep their values. Once cleared, the container cast on a
        /// second call yields null, so a repeated Unadvise does nothing.
        /// </summary>
        public void Unadvise()
        {
            try
            {
                IConnectionPointContainer container = m_RelatedItem as IConnectionPointContainer;

                if (container != null)
                {
                    IConnectionPoint connectionPoint;
                    Guid riid = typeof(IDSNavigatorItemEvents).GUID;

                    container.FindConnectionPoint(ref riid, out connectionPoint);
                    if (connectionPoint != null)
                    {
                        connectionPoint.Unadvise(m_Cookie);
                        m_RelatedItem = null;
                        m_Cookie = 0;
                    }
                }
            }

            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.ToString());
            }
        }

        #endregion IIDSNavigatorItemEventsHandlingConnectionPointImplementation

        #region Member Implementation
        /// <summary>
        /// Setter only, so the owner cannot read the delegate back; assigning null again stops
        /// forwarding for this event.
        /// </summary>
        public ItemChangedHandler ItemChangedFunctor
        {
            set { m_ItemChangedFunctor = value; }
            // no getter available, we have to start with null
        }

        public ItemChangingHandler ItemChangingFunctor
        {
            set { m_ItemChangingFunctor = value; }
        }

        public ItemClickedHandler ItemClickedFunctor
        {
            set { m_ItemClickedFunctor = value; }
        }

        public ItemExpandedHandler ItemExpandedFunctor
        {
            set { m_ItemExpandedFunctor = value; }
        }

        public ItemSelectedHandler ItemSelectedFunctor
        {
            set { m_ItemSelectedFunctor = value; }
        }

        public ItemVisibilityChangingHandler ItemVisibilityChangingFunctor
        {
            set { m_ItemVisibilityChangingFunctor = value; }
        }

        public ItemVisibleHandler ItemVisibleFunctor
        {
            set { m_ItemVisibleFunctor = value; }
        }

        #endregion Member Implementation

        #region Member Variables

        private ItemSelectedHandler m_ItemSelectedFunctor = null;
        private ItemChangedHandler m_ItemChangedFunctor = null;
        private ItemChangingHandler m_ItemChangingFunctor = null;
        private ItemVisibleHandler m_ItemVisibleFunctor = null;
        private ItemVisibilityChangingHandler m_ItemVisibilityChangingFunctor = null;
        private ItemClickedHandler m_ItemClickedFunctor = null;
        private ItemExpandedHandler m_ItemExpandedFunctor = null;

        /// <summary>
        /// Set by the constructor, cleared by Unadvise, and also returned by RelatedItem.
        /// </summary>
        private IDSNavigatorItem m_RelatedItem;
        /// <summary>
        /// Stays 0 until Advise succeeds and is reset to 0 by Unadvise.
        /// </summary>
        private int m_Cookie = 0;

        #endregion Member Variables

        #region INavigatorItemSupportEvents Members

        public event OnItemChangedEventHandler OnItemChanged;

        public event OnItemChangingEventHandler OnItemChanging;

        public event OnItemClickedEventHandler OnItemClicked;

        public event OnItemExpandedEventHandler OnItemExpanded;

        public event OnItemSelectedEventHandler OnItemSelected;

        public event OnItemVisibilityChangingEventHandler OnItemVisibilityChanging;

        public event OnItemVisibleEventHandler OnItemVisible;

        /// <summary>
        /// Typed as object for the interface; it returns null after a successful Unadvise.
        /// </summary>
        public object RelatedItem
        {
            get { return m_RelatedItem; }
        }

        #endregion INavigatorItemSupportEvents Members
    }  // class
}  // namespace
