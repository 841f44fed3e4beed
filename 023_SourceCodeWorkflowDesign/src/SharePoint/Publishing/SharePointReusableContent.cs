/*
 * Describes one reusable content item for SharePoint publishing: an item ID, title, comment,
 * content body and content type held as K2Field values, a plain string category, an auto-update
 * flag and a PublishingServer object. Construction fills every member with a blank value owned by
 * this object. OnSave writes the auto-update flag every time and the other members only when they
 * are set, and OnLoad restores only the keys it finds. Clone deep-copies the set members into the
 * copy the base class makes. Dispose releases the owned objects and clears every reference, the
 * category string included.
 */
namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    using System.Collections.Generic;

    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.SharePoint.Publishing;

    /// <summary>
    /// Persistable container whose members are saved, loaded and cloned one by one rather than
    /// through a contained list.
    /// </summary>
    public class SharePointReusableContent : PersistableContainerObject
    {
        #region Constructors

        /// <summary>
        /// Category starts as an empty string rather than null, and AutoUpdate starts false; every
        /// object-valued member gets a blank instance parented to this object.
        /// </summary>
        public SharePointReusableContent() : base()
        {
            _bAutoUpdate = false;
            ItemID = new SourceCode.Workflow.Authoring.K2Field(this);
            Title = new SourceCode.Workflow.Authoring.K2Field(this);
            _category = string.Empty;
            Comment = new SourceCode.Workflow.Authoring.K2Field(this);
            Content = new SourceCode.Workflow.Authoring.K2Field(this);
            // The publishing server is created with this object as its parent, the same way the
            // K2Field members are.
            PublishingServer = new Design.SharePoint.Publishing.PublishingServer(this);

            SharePointContentType = new SourceCode.Workflow.Authoring.K2Field(this);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so all blank members already exist before
        /// Container is pointed at the given parent.
        /// </summary>
        public SharePointReusableContent(PersistableContainerObject Parent) : this()
        {
            this.Container = Parent;
        }

        #endregion

        #region Member Variables

        private bool _bAutoUpdate;

        private K2Field _itemID;
        private K2Field _title;
        private string _category;
        private K2Field _comment;
        private K2Field _content;
        private PublishingServer _publishingServer;

        private SourceCode.Workflow.Authoring.K2Field _sharePointContentType;

        #endregion

        #region Save\Load Content

        /// <summary>
        /// Restores base state first, then each member only when its key is present; a missing key
        /// keeps the constructor's value.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("AutoUpdate"))
            {
                _bAutoUpdate = content.GetPropertyAsBoolean("AutoUpdate");
            }
            if (content.HasProperty("ItemID"))
            {
                ItemID = (K2Field)content.GetPropertyAsPersistableObject("ItemID");
            }
            if (content.HasProperty("Category"))
            {
                _category = content.GetPropertyAsString("Category");
            }
            if (content.HasProperty("Title"))
            {
                Title = (K2Field)content.GetPropertyAsPersistableObject("Title");
            }
            if (content.HasProperty("Comment"))
            {
                Comment = (K2Field)content.GetPropertyAsPersistableObject("Comment");
            }
            if (content.HasProperty("Content"))
            {
                Content = (K2Field)content.GetPropertyAsPersistableObject("Content");
            }
            if (content.HasProperty("PublishingServer"))
            {
                // The current PublishingServer is passed as the second argument, and reading it
                // through the getter creates one first if the field is null.
                PublishingServer = (PublishingServer)content.GetPropertyAsPersistableObject("PublishingServer",PublishingServer);
            }
            
            if (content.HasProperty("SharePointContentType"))
            {
                SharePointContentType = (K2Field)content.GetPropertyAsPersistableObject("SharePointContentType");
            }
        }
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // The flag is written unconditionally, so a reload always finds the AutoUpdate key.
            content.SetProperty("AutoUpdate", _bAutoUpdate);

            if (!K2Field.IsNullOrEmpty(_itemID))
            {
                content.SetProperty("ItemID", _itemID);
            }

            // An empty category is not written, so after a reload the constructor's empty string
            // is kept.
            if (!string.IsNullOrEmpty(_category))
            {
                content.SetProperty("Category", _category);
            }

            if (!K2Field.IsNullOrEmpty(_title))
            {
                content.SetProperty("Title", _title);
            }

            if (!K2Field.IsNullOrEmpty(_comment))
            {
                content.SetProperty("Comment", _comment);
            }

            if (!K2Field.IsNullOrEmpty(_content))
            {
                content.SetProperty("Content", _content);
            }

            // The server is saved whenever it is non-null, even if blank, whereas K2Field members
            // are skipped when empty; since the field is non-null here, the getter just returns
            // it.
            if (_publishingServer != null)
            {
                content.SetProperty("PublishingServer", PublishingServer);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointContentType))
            {
                content.SetProperty("SharePointContentType", SharePointContentType);
            }
        }

        /// <summary>
        /// When disposing is true the K2Field members and the publishing server are released; the
        /// references are cleared whatever the value of disposing, and base.Dispose runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_itemID != null)
                {
                    _itemID.Dispose();
                }

                if (_title != null)
                {
                    _title.Dispose();
                }

                if (_comment != null)
                {
                    _comment.Dispose();
                }

                if (_content != null)
                {
                    _content.Dispose();
                }

                if (_publishingServer != null)
                {
                    _publishingServer.Dispose();
                }

                if (_sharePointContentType != null)
                {
                    _sharePointContentType.Dispose();
                }
            }

            _itemID = null;
            _title = null;
            _comment = null;
            _content = null;
            _publishingServer = null;
            _sharePointContentType = null;
            // Category has no lazy getter, so after Dispose it returns null, while the other
            // members are recreated blank on their next read.
            _category = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Public Properties

        public bool AutoUpdate
        {
            get { return _bAutoUpdate; }
            set { this.OnNotifyPropertyChanged<bool>("AutoUpdate", ref _bAutoUpdate, value); }
        }

        public K2Field ItemID
        {
            get
            {
                if (_itemID == null)
                {
                    ItemID = new K2Field(this);
                }
                return _itemID;
            }
            set { this.OnNotifyPropertyChanged<K2Field>("ItemID", ref _itemID, value); }
        }

        /// <summary>
        /// Plain string with change notification and no lazy creation, so it reads as an empty
        /// string after construction and as null after Dispose.
        /// </summary>
        public string Category
        {
            get { return _category; }
            set { this.OnNotifyPropertyChanged<string>("Category", ref _category, value); }
        }

        public K2Field Title
        {
            get
            {
                if (_title == null)
                {
                    Title = new K2Field(this);
                }
                return _title;
            }
            set { this.OnNotifyPropertyChanged<K2Field>("Title", ref _title, value); }
        }

        public K2Field Comment
        {
            get
            {
                if (_comment == null)
                {
                    Comment = new K2Field(this);
                }
                return _comment;
            }
            set { this.OnNotifyPropertyChanged<K2Field>("Comment", ref _comment, value); }
        }

        public K2Field Content
        {
            get
            {
                if (_content == null)
                {
                    Content = new K2Field(this);
                }
                return _content;
            }
            set { this.OnNotifyPropertyChanged<K2Field>("Content", ref _content, value); }
        }

        /// <summary>
        /// Lazily creates a publishing server owned by this object when the field is null, storing
        /// it through the setter.
        /// </summary>
        public PublishingServer PublishingServer
        {
            get 
            {
                if (_publishingServer == null)
                {
                    PublishingServer = new PublishingServer(this);
                }
                return _publishingServer;
            }
            set
            {
                this.OnNotifyPropertyChanged<PublishingServer>("PublishingServer", ref _publishingServer, value);
            }
        }

        public SourceCode.Workflow.Authoring.K2Field SharePointContentType
        {
            get
            {
                if (_sharePointContentType == null)
                {
                    SharePointContentType = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _sharePointContentType;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("SharePointContentType", ref _sharePointContentType, value); }
        }

        #endregion

        /// <summary>
        /// Returns null, so this object reports no contained collection.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        /// <summary>
        /// Builds the copy through base.Clone and then sets each member; "as T" gives null if T is
        /// not compatible with this type.
        /// </summary>
        public override T Clone<T>()
        {
            SharePointReusableContent clone = base.Clone<SharePointReusableContent>();

            clone.AutoUpdate = this._bAutoUpdate;
            if (!K2Field.IsNullOrEmpty(_itemID))
            {
                clone.ItemID = _itemID.Clone<K2Field>();
            }

            if (!string.IsNullOrEmpty(_category))
            {
                // Strings are immutable, so sharing the reference is equivalent to copying it.
                clone.Category = _category;
            }

            if (!K2Field.IsNullOrEmpty(_title))
            {
                clone.Title = _title.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_comment))
            {
                clone.Comment = _comment.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_content))
            {
                clone.Content = _content.Clone<K2Field>();
            }

            // Unlike the other members, this one is cloned with no null check, so
            // _publishingServer has to be set when Clone runs; the constructor sets it and Dispose
            // clears it.
            clone.PublishingServer = _publishingServer.Clone<PublishingServer>();
            
            if (!K2Field.IsNullOrEmpty(_sharePointContentType))
            {
                clone.SharePointContentType = _sharePointContentType.Clone<K2Field>();
            }

            return clone as T;
        }
    }
}
