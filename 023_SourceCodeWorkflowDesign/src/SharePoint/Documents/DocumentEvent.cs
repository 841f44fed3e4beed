using System;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// Server event for document library operations.
    /// </summary>
    [Serializable]
    [K2ImageAttribute(typeof(DocumentEventIcon))]
    public class DocumentEvent : ServerEvent
	{
        #region Constructors
        /// <summary>
        /// Default DocumentEvent constructor.
        /// </summary>
        public DocumentEvent()
            : base()
        {
            // Every new event starts with its own DocumentEventItem, so EventItem is set from the
            // start.
            EventItem = new DocumentEventItem();
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// DocumentEventItem object.
        /// </summary>
        public DocumentEventItem EventItem
        {
            // If the base holds an item of another type, the as cast yields null instead of
            // throwing.
            get { return base.EventItem as DocumentEventItem; }
            set { base.EventItem = value; }
        }

        #endregion
    }
}
