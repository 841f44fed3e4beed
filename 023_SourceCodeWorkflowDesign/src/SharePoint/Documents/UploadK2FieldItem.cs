using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;


namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// Design-time settings for uploading a field's content as a document. It adds the upload field
    /// and the IsSmartObjectFieldPart flag to the base settings.
    /// </summary>
    public class UploadK2FieldItem : ItemBase
    {
        #region private variable
        private bool _isSmartObjectFieldPart;
        private K2Field _uploadField;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance is smart object field part.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is smart object field part; otherwise, <c>false</c>.
        /// </value>
        public bool IsSmartObjectFieldPart
        {
            get { return _isSmartObjectFieldPart; }
            set { OnNotifyPropertyChanged("IsSmartObjectFieldPart", ref _isSmartObjectFieldPart, value); }
        }

        /// <summary>
        /// Gets or sets the upload field.
        /// </summary>
        /// <value>The upload field.</value>
        public K2Field UploadField
        {
            get
            {
                // Lazily creates an empty field owned by this item, through the setter, so the
                // getter never returns null.
                if (null == _uploadField)
                {
                    UploadField = new K2Field(this);
                }
                return _uploadField;
            }
            set
            {
                OnNotifyPropertyChanged("UploadField", ref _uploadField, value);
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadK2FieldItem"/> class.
        /// </summary>
        public UploadK2FieldItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadK2FieldItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        public UploadK2FieldItem(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            // Needed by ContainedList, which casts Container to DocumentEventItem.
            this.Container = docEventItem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadK2FieldItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLibName">Name of the doc lib.</param>
        /// <param name="docName">Name of the doc.</param>
        /// <param name="overWriteFile">if set to <c>true</c> [over write file].</param>
        /// <param name="isSmartObjectFieldPart">if set to <c>true</c> [is smart object field part].</param>
        /// <param name="processPart">if set to <c>true</c> [process part].</param>
        /// <param name="processField">The process field.</param>
        /// <param name="processFieldName">Name of the process field.</param>
        public UploadK2FieldItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field contentTypeName, bool isSmartObjectFieldPart, K2Field field,  K2Field docName, bool overWriteFile, bool processPart, K2Field processField, string processFieldName,
            bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName)
            : base(docEventItem)
        {
            // Every field argument is cloned, and a null one throws. The flag and upload field are
            // set on private fields, so they raise no change notification.
            this.SPSUrl = siteUrl.Clone<K2Field>();
            this.DocumentLibrary = docLibName.Clone<K2Field>();
            this.DocLibFolder = docLibFolder.Clone<K2Field>();
            this.ContentType = contentTypeName.Clone<K2Field>();
            this._isSmartObjectFieldPart = isSmartObjectFieldPart;
            this._uploadField = field.Clone<K2Field>();
            this.DocumentName = docName.Clone<K2Field>();
            this.OverwriteDoc = overWriteFile;
            // processPart goes to PartOfProcess, not to UsePartOfProcessItems as in MoveItem and
            // UpdateMetaDataItem.
            this.PartOfProcess = processPart;
            this.ProcessField = processField.Clone<K2Field>();
            this.ProcessFieldName = processFieldName;
            this.UseMDXmlField = useXmlField;
            this.MetaDataDetail = fileMetaData.Clone<K2Field>();
            this.MetaDataXmlField = mdXmlField.Clone<K2Field>();
            this.MDXMLFieldName = mdXMLFieldName;
           
        }
        #endregion

        #region On save
        /// <summary>
        /// Raises the <see cref="E:Save"/> event.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Written only when true. An absent key on load leaves the default false.
            if (this._isSmartObjectFieldPart)
            {
                content.SetProperty("IsSmartObjectFieldPart", _isSmartObjectFieldPart);
            }
            // An empty upload field is not written. On load it comes back as an empty field from
            // the lazy getter.
            if (!K2Field.IsNullOrEmpty(_uploadField))
            {
                content.SetProperty("UploadField", _uploadField);
            }
        }
        #endregion

        #region on Load
        /// <summary>
        /// Raises the <see cref="E:Load"/> event.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // A missing key leaves the current value unchanged.
            if (content.HasProperty("IsSmartObjectFieldPart"))
            {
                IsSmartObjectFieldPart = content.GetPropertyAsBoolean("IsSmartObjectFieldPart");
            }
            if (content.HasProperty("UploadField"))
            {
                UploadField = (K2Field)content.GetPropertyAsPersistableObject("UploadField");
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
            // Throws if Container is not a DocumentEventItem.
            get { return ((DocumentEventItem)Container).UploadK2FieldColl; }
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
                // The upload field is disposed only on an explicit dispose but cleared in either
                // case.
                if (_uploadField != null)
                {
                    _uploadField.Dispose();
                }
            }
            _uploadField = null;
            base.Dispose(disposing);
        }
        #endregion

        #region clone
        /// <summary>
        /// Copies the flag only when true and deep-clones a non-empty upload field. Anything else
        /// keeps the value base.Clone produced.
        /// </summary>
        public override T Clone<T>()
        {
            var item = base.Clone<UploadK2FieldItem>();
            if (this._isSmartObjectFieldPart)
            {
                item.IsSmartObjectFieldPart = this._isSmartObjectFieldPart;
            }
            if (!K2Field.IsNullOrEmpty(_uploadField))
            {
                item.UploadField = this._uploadField.Clone<K2Field>();
            }
            return item as T;
        }
        #endregion
    }
}
