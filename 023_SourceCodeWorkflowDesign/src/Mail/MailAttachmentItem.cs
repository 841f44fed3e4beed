/*
 * Holds the settings of one mail attachment as a persistable design object: four K2Field values, a
 * set of flags and an XPath string. The K2Field properties are created on first read with this
 * item as their parent, so callers never get null from them. OnSave writes only the K2Fields that
 * are neither null nor empty, but always writes every flag. OnLoad reads back whatever is present
 * and keeps the defaults for the rest. Clone copies the same state into a new instance that the
 * base class makes.
 */
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Mail
{
    /// <summary>
    /// One attachment of a mail event or an e-mail escalation: the file's name, location and
    /// content (or a SmartObject list of attachments), and the flags that tell the run time how
    /// the content is read and encoded.
    /// </summary>
    public class MailAttachmentItem : PersistableContainerObject
    {
        /// <summary>
        /// These backing fields stay null until their getter or setter first runs. Clone and OnSave
        /// test the fields directly, so a field that was never touched counts as absent.
        /// </summary>
        private K2Field _fileName;
        private K2Field _location;
        private K2Field _content;
        private K2Field _listContent;
        /// <summary>
        /// The flags default to false. OnLoad writes them straight to these fields, so loading
        /// raises no change notification for them.
        /// </summary>
        private bool _isFileOnDisk;
        private bool _isEncodingText;
        private bool _isEncodingEnabled;
        private bool _isXmlField;
        private bool _isIPAttachments;
        private bool _isStringField;
        private bool _isSOField;
        private bool _isSOListField;
        private bool _isSingleLineAttachments;
        private bool _isInlineFunction;
        /// <summary>
        /// Starts as an empty string rather than null, so OnSave writes a string even when no XPath
        /// was ever set.
        /// </summary>
        private string _xmlFieldXPath = string.Empty;

        #region Constructors
        public MailAttachmentItem()
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor, then ties the item to parent through Container.
        /// </summary>
        public MailAttachmentItem(PersistableContainerObject parent)
            : this()
        {
            Container = parent;
        }
        #endregion

        #region Properties

        public K2Field FileName
        {
            get
            {
                // The first read makes an empty K2Field whose parent is this item, so later reads
                // return that same instance and never return null.
                if (_fileName == null)
                {
                    _fileName = new K2Field(this);
                }
                return _fileName;
            }
            // Passes the property name, the backing field by reference and the new value to
            // OnNotifyPropertyChanged, which reports the change. Location, Content and ListContent
            // use the same pattern.
            set { this.OnNotifyPropertyChanged<K2Field>("FileName", ref _fileName, value, true); }
        }

        public K2Field Location
        {
            get
            {
                if (_location == null)
                {
                    _location = new K2Field(this);
                }
                return _location;
            }
            set { this.OnNotifyPropertyChanged<K2Field>("Location", ref _location, value, true); }
        }

        public K2Field Content
        {
            get
            {
                if (_content == null)
                {
                    _content = new K2Field(this);
                }
                return _content;
            }
            set { this.OnNotifyPropertyChanged<K2Field>("Content", ref _content, value, true); }
        }

        public K2Field ListContent
        {
            get
            {
                if (_listContent == null)
                {
                    _listContent = new K2Field(this);
                }
                return _listContent;
            }
            set { this.OnNotifyPropertyChanged<K2Field>("ListContent", ref _listContent, value, true); }
        }

        public bool IsFileOnDisk
        {
            get { return _isFileOnDisk; }
            set { this.OnNotifyPropertyChanged<bool>("IsFileOnDisk", ref _isFileOnDisk, value); }
        }

        public bool IsEncodingText
        {
            get { return _isEncodingText; }
            set { this.OnNotifyPropertyChanged<bool>("IsEncodingText", ref _isEncodingText, value); }
        }

        public bool IsEncodingEnabled
        {
            get { return _isEncodingEnabled; }
            set { this.OnNotifyPropertyChanged<bool>("IsEncodingEnabled", ref _isEncodingEnabled, value); }
        }

        public bool IsXmlField
        {
            get { return _isXmlField; }
            set { this.OnNotifyPropertyChanged<bool>("IsXmlField", ref _isXmlField, value); }
        }

        public bool IsIPAttachments
        {
            get { return _isIPAttachments; }
            set { this.OnNotifyPropertyChanged<bool>("IsIPAttachments", ref _isIPAttachments, value); }
        }

        public bool IsStringField
        {
            get { return _isStringField; }
            set { this.OnNotifyPropertyChanged<bool>("IsStringField", ref _isStringField, value); }
        }

        public bool IsSOField
        {
            get { return _isSOField; }
            set { this.OnNotifyPropertyChanged<bool>("IsSOField", ref _isSOField, value); }
        }

        public bool IsSOListField
        {
            get { return _isSOListField; }
            set { this.OnNotifyPropertyChanged<bool>("IsSOListField", ref _isSOListField, value); }
        }

        public bool IsSingleLineAttachments
        {
            get { return _isSingleLineAttachments; }
            set { this.OnNotifyPropertyChanged<bool>("IsSingleLineAttachments", ref _isSingleLineAttachments, value); }
        }

        public bool IsInlineFunction
        {
            get { return _isInlineFunction; }
            set { this.OnNotifyPropertyChanged<bool>("IsInlineFunction", ref _isInlineFunction, value); }
        }

        /// <summary>
        /// The extended XPath of the XML field node that holds the content.
        /// </summary>
        public string xmlFieldXPath
        {
            get { return _xmlFieldXPath; }
            set { this.OnNotifyPropertyChanged<string>("xmlFieldXPath", ref _xmlFieldXPath, value); }
        }

        /// <summary>
        /// Returns null, so the K2Fields held here are not reported as contained objects.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get { return null; }
        }
        #endregion

        #region IEditable Members

        /// <summary>
        /// base.Clone builds the new instance. Each K2Field is deep-copied only if it holds a
        /// value, so an empty one is left for the clone to create lazily. The flags and the XPath
        /// go through the clone's setters, so each copied value passes through
        /// OnNotifyPropertyChanged on the clone.
        /// </summary>
        public override T Clone<T>()
        {
            MailAttachmentItem clone = base.Clone<MailAttachmentItem>();
            if (!K2Field.IsNullOrEmpty(_fileName)) clone.FileName = _fileName.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_location)) clone.Location = _location.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_content)) clone.Content = _content.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_listContent)) clone.ListContent = _listContent.Clone<K2Field>();
            clone.IsFileOnDisk = _isFileOnDisk;
            clone.IsEncodingText = _isEncodingText;
            clone.IsEncodingEnabled = _isEncodingEnabled;
            clone.IsXmlField = _isXmlField;
            clone.IsIPAttachments = _isIPAttachments;
            clone.IsStringField = _isStringField;
            clone.IsSOField = _isSOField;
            clone.IsSOListField = _isSOListField;
            clone.IsSingleLineAttachments = _isSingleLineAttachments;
            clone.IsInlineFunction = _isInlineFunction;
            clone.xmlFieldXPath = _xmlFieldXPath;
            // The as cast yields null if T is neither MailAttachmentItem nor one of its base
            // types.
            return clone as T;
        }

        #endregion

        #region Methods
        /// <summary>
        /// base.OnLoad runs first, so the base state is restored before this item's properties. A
        /// property absent from content keeps its current value, which is false for flags and an
        /// empty string for the XPath.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // The as cast gives null instead of throwing when the stored object is not a K2Field.
            if (content.HasProperty("FileName")) this.FileName = content.GetPropertyAsPersistableObject("FileName") as K2Field;
            if (content.HasProperty("Location")) this.Location = content.GetPropertyAsPersistableObject("Location") as K2Field;
            if (content.HasProperty("Content")) this.Content = content.GetPropertyAsPersistableObject("Content") as K2Field;
            if (content.HasProperty("ListContent")) this.ListContent = content.GetPropertyAsPersistableObject("ListContent") as K2Field;
            // Flags are assigned to the fields directly and skip the setters, unlike the K2Field
            // properties above.
            if (content.HasProperty("IsFileOnDisk")) _isFileOnDisk = content.GetPropertyAsBoolean("IsFileOnDisk");
            if (content.HasProperty("IsEncodingText")) _isEncodingText = content.GetPropertyAsBoolean("IsEncodingText");
            if (content.HasProperty("IsEncodingEnabled")) _isEncodingEnabled = content.GetPropertyAsBoolean("IsEncodingEnabled");
            if (content.HasProperty("IsXmlField")) _isXmlField = content.GetPropertyAsBoolean("IsXmlField");
            if (content.HasProperty("IsIPAttachments")) _isIPAttachments = content.GetPropertyAsBoolean("IsIPAttachments");
            if (content.HasProperty("IsStringField")) _isStringField = content.GetPropertyAsBoolean("IsStringField");
            if (content.HasProperty("IsSOField")) _isSOField = content.GetPropertyAsBoolean("IsSOField");
            if (content.HasProperty("IsSOListField")) _isSOListField = content.GetPropertyAsBoolean("IsSOListField");
            if (content.HasProperty("IsSingleLineAttachments")) _isSingleLineAttachments = content.GetPropertyAsBoolean("IsSingleLineAttachments");
            if (content.HasProperty("IsInlineFunction")) _isInlineFunction = content.GetPropertyAsBoolean("IsInlineFunction");
            if (content.HasProperty("xmlFieldXPath")) _xmlFieldXPath = content.GetPropertyAsString("xmlFieldXPath");
        }

        /// <summary>
        /// Empty K2Fields are left out, and OnLoad copes with that by keeping the lazily created
        /// field when a property is missing. The flags and the XPath are always written.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (!K2Field.IsNullOrEmpty(_fileName)) content.SetProperty("FileName", _fileName);
            if (!K2Field.IsNullOrEmpty(_location)) content.SetProperty("Location", _location);
            if (!K2Field.IsNullOrEmpty(_content)) content.SetProperty("Content", _content);
            if (!K2Field.IsNullOrEmpty(_listContent)) content.SetProperty("ListContent", _listContent);
            content.SetProperty("IsFileOnDisk", _isFileOnDisk);
            content.SetProperty("IsEncodingText", _isEncodingText);
            content.SetProperty("IsEncodingEnabled", _isEncodingEnabled);
            content.SetProperty("IsXmlField", _isXmlField);
            content.SetProperty("IsIPAttachments", _isIPAttachments);
            content.SetProperty("IsStringField", _isStringField);
            content.SetProperty("IsSOField", _isSOField);
            content.SetProperty("IsSOListField", _isSOListField);
            content.SetProperty("IsSingleLineAttachments", _isSingleLineAttachments);
            content.SetProperty("IsInlineFunction", _isInlineFunction);
            content.SetProperty("xmlFieldXPath", _xmlFieldXPath);
        }
        #endregion
    }
}
