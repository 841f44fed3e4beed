/*
 * Two document-event sub-items each carry the site, library, content type, overwrite, process and
 * metadata settings set on their base, plus their own upload source. One source is a file-system
 * path and file name; the other is an attachment field, a name-list field and three flags. Each
 * item reports the matching collection on its DocumentEventItem container through ContainedList.
 * Their K2Field properties are created on first read, and every property set goes through
 * OnNotifyPropertyChanged. OnSave writes only non-empty fields and true flags, OnLoad restores
 * only keys that exist, and Clone and Dispose extend the base with the fields these classes add.
 */
using System.Collections;
using System.ComponentModel;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    #region UploadFileSystemItem
    /// <summary>
    /// Upload item whose source is a path and a file name held as K2Fields; Dispose disposes both
    /// fields along with the item.
    /// </summary>
    public class UploadFileSystemItem : ItemBase
    {
        #region Variables
        K2Field _uploadPath;
        K2Field _uploadFileName;
        #endregion

        #region Properties
        public K2Field UploadPath
        {
            get
            {
                // Reading an unset path creates an empty K2Field tied to this item and stores it
                // through the setter, so the getter never returns null and the first read also
                // raises a change notification for UploadPath.
                if (_uploadPath == null)
                {
                    UploadPath = new K2Field(this);
                }
                return _uploadPath;
            }

            set
            {
                base.OnNotifyPropertyChanged("UploadPath", ref _uploadPath, value);
            }
        }

        public K2Field UploadFileName
        {
            get
            {
                // Same lazy creation as UploadPath: the first read of an unset file name makes an
                // empty field and raises a notification.
                if (_uploadFileName == null)
                {
                    UploadFileName = new K2Field(this);
                }
                return _uploadFileName;
            }

            set
            {
                base.OnNotifyPropertyChanged("UploadFileName", ref _uploadFileName, value);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Container is left unset here; ContainedList reads from Container, so one must be
        /// assigned before that property is used.
        /// </summary>
        public UploadFileSystemItem()
        {
        }

        public UploadFileSystemItem(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            // Container is set explicitly as well as passed to the base, so ContainedList can
            // reach docEventItem's UploadFileSystemColl.
            this.Container = docEventItem;
        }

        public UploadFileSystemItem(DocumentEventItem docEventItem,
            K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field contentTypeName, K2Field docName,
            K2Field path, K2Field localFilename, bool overWrite, bool processPart, K2Field processField, string processFieldName, 
            bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName)
            : base(docEventItem)
        {
            // Each K2Field argument is cloned, so every one must be non-null, and the new item
            // holds its own instances rather than the caller's.
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            ContentType = contentTypeName.Clone<K2Field>();
            DocumentName = docName.Clone<K2Field>();
            // The two upload fields go straight to their backing fields, so no UploadPath or
            // UploadFileName notification is raised during construction.
            _uploadPath = path.Clone<K2Field>();
            _uploadFileName = localFilename.Clone<K2Field>();
            OverwriteDoc = overWrite;
            PartOfProcess = processPart;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
            UseMDXmlField = useXmlField;
            MetaDataDetail = fileMetaData.Clone<K2Field>();
            MetaDataXmlField = mdXmlField.Clone<K2Field>();
            MDXMLFieldName = mdXMLFieldName;
        }
        #endregion

        #region Methods
        protected override void OnSave(ISerializationInfo content)
        {
            // Base settings are written first, then each upload field only when it has content.
            // For example, an item with a path but no file name saves only UploadPath; after
            // OnLoad its file name stays null until read, when the getter creates an empty one.
            base.OnSave(content);
            if (!K2Field.IsNullOrEmpty(_uploadPath))
            {
                content.SetProperty("UploadPath", _uploadPath);
            }
            if (!K2Field.IsNullOrEmpty(_uploadFileName))
            {
                content.SetProperty("UploadFileName", _uploadFileName);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // A key missing from content leaves the matching field as it was rather than clearing
            // it.
            if (content.HasProperty("UploadPath"))
            {
                UploadPath = (K2Field)content.GetPropertyAsPersistableObject("UploadPath");
            }
            if (content.HasProperty("UploadFileName"))
            {
                UploadFileName = (K2Field)content.GetPropertyAsPersistableObject("UploadFileName");
            }
        }
        #endregion

        #region Impl

        protected override IEnumerable ContainedList
        {
            // The as-cast gives null when Container is not a DocumentEventItem, and reading
            // UploadFileSystemColl then throws.
            get { return (Container as DocumentEventItem).UploadFileSystemColl; }
        }

        protected override void Dispose(bool disposing)
        {            
            // The K2Fields are disposed only on an explicit dispose, but the references are
            // cleared on every call, and the base is disposed last.
            if (disposing)
            {
                if (_uploadPath != null)
                {
                    _uploadPath.Dispose();                    
                }
                if (_uploadFileName != null)
                {                    
                    _uploadFileName.Dispose();
                }
            }

            _uploadPath = null;
            _uploadFileName = null;
            base.Dispose(disposing);
        }

        public override T Clone<T>()
        {
            // base.Clone makes the copy; each non-empty upload field is then replaced with its own
            // clone through the setter, so the copy shares no K2Field instance with this item for
            // those fields. Empty fields are skipped and keep what base.Clone gave.
            UploadFileSystemItem c = base.Clone<UploadFileSystemItem>();
            if (!K2Field.IsNullOrEmpty(_uploadPath))
            {
                c.UploadPath = _uploadPath.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_uploadFileName))
            {
                c.UploadFileName = _uploadFileName.Clone<K2Field>();
            }

            // The result is returned as T, which yields null when T is not compatible with
            // UploadFileSystemItem.
            return c as T;
        }
        #endregion
    }
    #endregion

    #region UploadXmlAttItem
    /// <summary>
    /// Upload item whose source is an attachment field plus a name-list field, with three boolean
    /// flags that start false.
    /// </summary>
    public class UploadXmlAttItem : ItemBase
    {
        #region Variables
        K2Field _uploadAttachmentField;
        K2Field _nameListField;
        bool _isXmlNodeIPAttachment = false;
        bool _isPictureAttachment = false;
        bool _isIPSetAttInlineFuncFieldPart = false;
        #endregion

        #region Properties
        public K2Field UploadAttachmentField
        {
            get
            {
                // Lazily created like the upload fields: the first read of an unset field makes an
                // empty K2Field for this item and raises a change notification.
                if (_uploadAttachmentField == null)
                {
                    UploadAttachmentField = new K2Field(this);
                }
                return _uploadAttachmentField;
            }

            set
            {
                base.OnNotifyPropertyChanged("UploadAttachmentField", ref _uploadAttachmentField, value);
            }
        }

        public K2Field NameListField
        {
            get
            {
                if (_nameListField == null)
                {
                    NameListField = new K2Field(this);
                }
                return _nameListField;
            }

            set
            {
                base.OnNotifyPropertyChanged("NameListField", ref _nameListField, value);
            }
        }

        public bool IsXmlNodeIPAttachment
        {
            get
            {
                return _isXmlNodeIPAttachment;
            }

            // Each flag setter goes through OnNotifyPropertyChanged, as the K2Field setters do.
            set
            {
                base.OnNotifyPropertyChanged("IsXmlNodeIPAttachment", ref _isXmlNodeIPAttachment, value);
            }
        }

        public bool IsPictureAttachment
        {
            get
            {
                return _isPictureAttachment;
            }
            set
            {
                base.OnNotifyPropertyChanged("IsPictureAttachment", ref _isPictureAttachment, value);
            }
        }

        public bool IsIPSetAttInlineFuncFieldPart
        {
            get
            {
                return _isIPSetAttInlineFuncFieldPart;
            }

            set
            {
                base.OnNotifyPropertyChanged("IsIPSetAttInlineFuncFieldPart", ref _isIPSetAttInlineFuncFieldPart, value);
            }
        }
        #endregion

        #region Constructors
        public UploadXmlAttItem()
        {
        }

        public UploadXmlAttItem(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            // Container is set explicitly so ContainedList can reach docEventItem's
            // UploadXmlAttColl.
            this.Container = docEventItem;
        }

        public UploadXmlAttItem(DocumentEventItem docEventItem,
                K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field contentTypeName, K2Field docName, bool overwriteFile, 
                bool processPart, K2Field processField, string processFieldName, K2Field attachmentField, bool ipAttachment, bool isPictureAttachment,
                bool isIPSetAttInlineFuncFieldPart, K2Field nlField, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, string mdXMLFieldName)
            : base(docEventItem)
        {
            // All K2Field arguments are cloned and must be non-null. The two fields and the first
            // two flags are written straight to backing fields without notifications, while
            // IsIPSetAttInlineFuncFieldPart goes through its setter and so raises one.
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            ContentType = contentTypeName.Clone<K2Field>();
            DocumentName = docName.Clone<K2Field>();
            OverwriteDoc = overwriteFile;
            PartOfProcess = processPart;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
            _uploadAttachmentField = attachmentField.Clone<K2Field>();
            _isXmlNodeIPAttachment = ipAttachment;
            _isPictureAttachment = isPictureAttachment;
            IsIPSetAttInlineFuncFieldPart = isIPSetAttInlineFuncFieldPart;
            _nameListField = nlField.Clone<K2Field>();
            UseMDXmlField = useXmlField;
            MetaDataDetail = fileMetaData.Clone<K2Field>();
            MetaDataXmlField = mdXmlField.Clone<K2Field>();
            MDXMLFieldName = mdXMLFieldName;
        }
        #endregion

        #region Methods
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Fields follow the same non-empty rule as UploadFileSystemItem. Because a false flag
            // writes no key and OnLoad leaves a missing flag unchanged, false comes back as false
            // only when loaded into an item whose flag is still false.
            if (!K2Field.IsNullOrEmpty(_uploadAttachmentField))
            {
                content.SetProperty("UploadAttachmentField", _uploadAttachmentField);
            }
            if (!K2Field.IsNullOrEmpty(_nameListField))
            {
                content.SetProperty("NameListField", _nameListField);
            }
            //only save if true
            if (_isXmlNodeIPAttachment)
            {
                content.SetProperty("IsXmlNodeIPAttachment", _isXmlNodeIPAttachment);
            }
            //only save if true
            if (_isPictureAttachment)
            {
                content.SetProperty("IsPictureAttachment", _isPictureAttachment);
            }
            //only save if true
            if (_isIPSetAttInlineFuncFieldPart)
            {
                content.SetProperty("IsIPSetAttInlineFuncFieldPart", _isIPSetAttInlineFuncFieldPart);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("UploadAttachmentField"))
            {
                UploadAttachmentField = (K2Field)content.GetPropertyAsPersistableObject("UploadAttachmentField");
            }
            if (content.HasProperty("NameListField"))
            {
                NameListField = (K2Field)content.GetPropertyAsPersistableObject("NameListField");
            }
            // Each flag is read only when its key exists; since OnSave writes flags only when
            // true, a present key normally holds true.
            if (content.HasProperty("IsXmlNodeIPAttachment"))
            {
                IsXmlNodeIPAttachment = content.GetPropertyAsBoolean("IsXmlNodeIPAttachment");
            }
            if (content.HasProperty("IsPictureAttachment"))
            {
                IsPictureAttachment = content.GetPropertyAsBoolean("IsPictureAttachment");
            }
            if (content.HasProperty("IsIPSetAttInlineFuncFieldPart"))
            {
                IsIPSetAttInlineFuncFieldPart = content.GetPropertyAsBoolean("IsIPSetAttInlineFuncFieldPart");
            }

        }
        #endregion

        #region Impl
        protected override IEnumerable ContainedList
        {
            // The as-cast gives null when Container is not a DocumentEventItem, and reading
            // UploadXmlAttColl then throws.
            get { return (Container as DocumentEventItem).UploadXmlAttColl; }
        }

        protected override void Dispose(bool disposing)
        {
            // Same order as the other item: owned fields are disposed only when disposing,
            // references are always cleared, and the base goes last.
            if (disposing)
            {
                if (_uploadAttachmentField != null)
                {
                    _uploadAttachmentField.Dispose();
                }
                if(_nameListField != null)
                {
                    _nameListField.Dispose();
                }
            }

            _uploadAttachmentField = null;
            _nameListField = null;
            base.Dispose(disposing);
        }

        public override T Clone<T>()
        {
            // Non-empty fields get their own clones; only true flags are assigned, so a false flag
            // is left at whatever base.Clone produced.
            UploadXmlAttItem c = base.Clone<UploadXmlAttItem>();
            if (!K2Field.IsNullOrEmpty(_uploadAttachmentField))
            {
                c.UploadAttachmentField = _uploadAttachmentField.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_nameListField))
            {
                c.NameListField = _nameListField.Clone<K2Field>();
            }
            // clone as not default values
            if (_isXmlNodeIPAttachment)
            {
                c.IsXmlNodeIPAttachment = _isXmlNodeIPAttachment;
            }
            // clone as not default values
            if (_isPictureAttachment)
            {
                c.IsPictureAttachment = _isPictureAttachment;
            }
            // clone as not default values
            if (_isIPSetAttInlineFuncFieldPart)
            {
                c.IsIPSetAttInlineFuncFieldPart = _isIPSetAttInlineFuncFieldPart;
            }

            // Returned as T, which is null when T is not compatible with UploadXmlAttItem.
            return c as T;
        }
        #endregion
    }
    #endregion
}
