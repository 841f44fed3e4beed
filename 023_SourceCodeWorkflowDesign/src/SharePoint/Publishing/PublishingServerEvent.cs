/*
 * Workflow event that carries a PublishingServerEventItem in place of a general event item and is
 * shown with PublishingServerIcon.
 */
using System;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    [K2Image(typeof(PublishingServerIcon))]
    public class PublishingServerEvent : Event
    {
        #region ctor
        public PublishingServerEvent()
        {
            base.EventItem = new PublishingServerEventItem();
            base.Type = default(EventTypes);
        }
        #endregion

        #region Event Item
        /// <summary>
        /// Hides the base EventItem with a typed view; the get returns null if the base holds some
        /// other item type.
        /// </summary>
        public PublishingServerEventItem EventItem
        {
            get { return base.EventItem as PublishingServerEventItem; }
            set { base.EventItem = value; }
        }
        #endregion
    }
}
