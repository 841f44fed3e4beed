using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// Design-time settings for downloading an XML attachment from a document, optionally from a
    /// repeating node. The three flags are stored and copied only when true, so false is the
    /// default everywhere.
    /// </summary>
    public class DownloadXmlAttItem : ItemBase
    {
        #region private variable
        private K2Field _downloadAttachmentField;
        private K2Field _repeatingNodeField;
        private bool _isIPAttachment;
        private bool _isPictureAttachment;
        private bool _isRepeatingNode;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the download attachment field.
        /// </summary>
        /// <value>The download attachment field.</value>
        public K2Field DownloadAttachmentField
        {
            get
            {
                // Lazily creates an empty field owned by this item, so the getter never returns
                // null. Going through the setter raises the change notification for the new field.
                if (null == _downloadAttachmentField)
                {
                    DownloadAttachmentField = new K2Field(this);
                }
                return _downloadAttachmentField;
            }
            set
            {
                OnNotifyPropertyChanged("DownloadAttachmentField", ref _downloadAttachmentField, value);
            }
        }

        /// <summary>
        /// Gets or sets the repeating node field.
        /// </summary>
        /// <value>The repeating node field.</value>
        public K2Field RepeatingNodeField
        {
            get
            {
                // Same lazy creation as DownloadAttachmentField: an empty field owned by this item
                // is created through the setter, so the getter never returns null.
                if (null == _repeatingNodeField)
                {
                    RepeatingNodeField = new K2Field(this);
                }
                return _repeatingNodeField;
            }
            set
            {
                OnNotifyPropertyChanged("RepeatingNodeField", ref _repeatingNodeField, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is IP attachment.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is IP attachment; otherwise, <c>false</c>.
        /// </value>
        public bool IsIPAttachment
        {
            get { return _isIPAttachment; }
            set { OnNotifyPropertyChanged("IsIPAttachment", ref _isIPAttachment, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is picture attachment.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is picture attachment; otherwise, <c>false</c>.
        /// </value>
        public bool IsPictureAttachment
        {
            get { return _isPictureAttachment; }
            set { OnNotifyPropertyChanged("IsPictureAttachment", ref _isPictureAttachment, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is repeating node.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is repeating node; otherwise, <c>false</c>.
        /// </value>
        public bool IsRepeatingNode
        {
            get { return _isRepeatingNode; }
            set { OnNotifyPropertyChanged("IsRepeatingNode", ref _isRepeatingNode, value); }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadXmlAttItem"/> class.
        /// </summary>
        public DownloadXmlAttItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadXmlAttItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        public DownloadXmlAttItem(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            // Container drives ContainedList below, which casts it to DocumentEventItem.
            this.Container = docEventItem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadXmlAttItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLibName">Name of the doc lib.</param>
        /// <param name="docLibFolder">The doc lib folder.</param>
        /// <param name="docName">Name of the doc.</param>
        /// <param name="checkOut">if set to <c>true</c> [check out].</param>
        /// <param name="xmlField">The XML field.</param>
        /// <param name="selNodeRepNode">if set to <c>true</c> [sel node rep node].</param>
        /// <param name="repeatingField">The repeating field.</param>
        /// <param name="isIPAttachment">if set to <c>true</c> [is IP attachment].</param>
        /// <param name="isPictureAttachment">if set to <c>true</c> [is picture attachment].</param>
        public DownloadXmlAttItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field docName, bool checkOut,
                                K2Field xmlField, bool isIPAttachment, bool isPictureAttachment, bool selNodeRepNode, K2Field repeatingField)
            : base(docEventItem)
        {
            // Every field argument is cloned, so the item never shares a field with the caller. A
            // null argument throws here.
            this.SPSUrl = siteUrl.Clone<K2Field>();
            this.DocumentLibrary = docLibName.Clone<K2Field>();
            this.DocLibFolder = docLibFolder.Clone<K2Field>();
            this.DocumentName = docName.Clone<K2Field>();
            this.CheckOutDoc = checkOut;
            // Private fields are set directly, so these assignments raise no change notifications.
            this._downloadAttachmentField = xmlField.Clone<K2Field>();
            this._isIPAttachment = isIPAttachment;
            this._isPictureAttachment = isPictureAttachment;
            this._isRepeatingNode = selNodeRepNode;
            this._repeatingNodeField = repeatingField.Clone<K2Field>();
        }
        #endregion

        #region on save
        /// <summary>
        /// Raises the <see cref="E:Save"/> event.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Empty or unset fields are not written. On load they are then absent and the lazy
            // getters supply empty ones.
            if (!K2Field.IsNullOrEmpty(_downloadAttachmentField))
            {
                content.SetProperty("DownloadAttachmentField", _downloadAttachmentField);
            }
            if (!K2Field.IsNullOrEmpty(_repeatingNodeField))
            {
                content.SetProperty("RepeatingNodeField", _repeatingNodeField);
            }
            // Flags are written only when true. An absent key on load leaves the default false, so
            // the two forms read back the same.
            if (_isIPAttachment)
            {
                content.SetProperty("IsIPAttachment", _isIPAttachment);
            }
            if (_isPictureAttachment)
            {
                content.SetProperty("IsPictureAttachment", _isPictureAttachment);
            }
            if (_isRepeatingNode)
            {
                content.SetProperty("IsRepeatingNode", _isRepeatingNode);
            }
        }
        #endregion

        #region OnLoad

        /// <summary>
        /// Raises the <see cref="E:Load"/> event.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
           
            // Each value is read only when its key exists. A missing key keeps the current value,
            // which is the default for a new item.
            if (content.HasProperty("DownloadAttachmentField"))
            {
                DownloadAttachmentField = (K2Field)content.GetPropertyAsPersistableObject("DownloadAttachmentField");
            }

            if (content.HasProperty("RepeatingNodeField"))
            {
                RepeatingNodeField = (K2Field)content.GetPropertyAsPersistableObject("RepeatingNodeField");
            }
            if (content.HasProperty("IsIPAttachment"))
            {
                IsIPAttachment = content.GetPropertyAsBoolean("IsIPAttachment");
            }
            if (content.HasProperty("IsPictureAttachment"))
            {
                IsPictureAttachment = content.GetPropertyAsBoolean("IsPictureAttachment");
            }
            if (content.HasProperty("IsRepeatingNode"))
            {
                IsRepeatingNode = content.GetPropertyAsBoolean("IsRepeatingNode");
            }
        }
        #endregion

        #region containedIist

        /// <summary>
        /// Gets the contained list.
        /// </summary>
        /// <value>The contained list.</value>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Throws if Container is not a DocumentEventItem, and fails if it is null, for
                // example after the parameterless constructor.
                return ((DocumentEventItem)Container).DownloadXmlAttColl;
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Owned fields are disposed only on an explicit dispose, but they are cleared in
                // both cases. A later getter call would create a fresh empty field.
                if (_downloadAttachmentField != null)
                {
                    _downloadAttachmentField.Dispose();
                }
                if (_repeatingNodeField != null)
                {
                    _repeatingNodeField.Dispose();
                }
            }
            _downloadAttachmentField = null;
            _repeatingNodeField = null;
            base.Dispose(disposing);
        }
        #endregion

        #region clone
        /// <summary>
        /// Copies only non-default values onto the base clone. A false flag or empty field leaves
        /// whatever base.Clone produced. Fields are deep-cloned, so the copy owns its own
        /// instances.
        /// </summary>
        public override T Clone<T>()
        {
            var item = base.Clone<DownloadXmlAttItem>();
            if (!K2Field.IsNullOrEmpty(_downloadAttachmentField))
            {
                item.DownloadAttachmentField = this._downloadAttachmentField.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_repeatingNodeField))
            {
                item.RepeatingNodeField = this._repeatingNodeField.Clone<K2Field>();
            }
            if (_isIPAttachment)
            {
                item.IsIPAttachment = _isIPAttachment;
            }

            if (_isPictureAttachment)
            {
                item.IsPictureAttachment = _isPictureAttachment;
            }

            if (_isRepeatingNode)
            {
                item.IsRepeatingNode = _isRepeatingNode;
            }
            return item as T;
        }
        #endregion
    }
}
