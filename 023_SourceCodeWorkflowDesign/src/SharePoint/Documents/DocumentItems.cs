/*
 * Defines two persistable configuration items held by a DocumentEventItem: one describes a
 * document set to create and one describes a folder to create. A third type holds four plain
 * strings. Each item keeps its settings as K2Field objects that are created on first read through
 * the property setters. OnSave writes only the non-empty fields, and OnLoad reads back only the
 * keys that are present. Clone copies the non-empty fields into the base clone, and Dispose
 * releases each field before clearing it. Each item reports its sibling list through
 * ContainedList, which is taken from the matching collection on the parent DocumentEventItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Protocols;

using SourceCode.Framework;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;


namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// Configuration for one document set to create. It covers the site, library and folder
    /// location, the content type and its id, the name and description, and two metadata fields.
    /// The item lives in its parent's CreateDocSetColl.
    /// </summary>
    public class CreateDocSetItem : PersistableContainerObject
    {
        /// <summary>
        /// These backing fields stay null until a getter, a constructor, OnLoad or Clone fills
        /// them. OnSave, Clone and Dispose read the fields directly, so they never trigger lazy
        /// creation and can tell an unused field from an empty one.
        /// </summary>
        private K2Field _SPSUrl;
        private K2Field _documentLibrary;
        private K2Field _docLibFolder;
        // Doc SetItem
        private K2Field _docSetContentType;
        private K2Field _docSetContentTypeId;
        private K2Field _docSetName;
        private K2Field _docSetDescription;
        private K2Field _metaDataDetail;
        private K2Field _metaDataXmlField;

        /// <summary>
        /// The first read creates an empty K2Field with this item as its owner and stores it
        /// through the setter, so OnNotifyPropertyChanged handles it like any other assignment.
        /// Every K2Field property in this file follows the same pattern.
        /// </summary>
        public K2Field SPSUrl 
        {
            get
            {
                if (_SPSUrl == null)
                    SPSUrl = new K2Field( this );
                return _SPSUrl;
            }
            set
            {
                OnNotifyPropertyChanged( "SPSUrl", ref _SPSUrl, value );
            }
        }

        public K2Field DocumentLibrary
        {
            get
            {
                if ( ( _documentLibrary == null ) )
                    DocumentLibrary = new K2Field( this );
                
                return _documentLibrary;
            }
            set
            {
                OnNotifyPropertyChanged( "DocumentLibrary", ref _documentLibrary, value );
            }
        }

        public K2Field DocLibFolder
        {
            get
            {
                if ( _docLibFolder == null )
                    DocLibFolder = new K2Field( this );
                
                return _docLibFolder;
            }
            set
            {
                OnNotifyPropertyChanged( "DocLibFolder", ref _docLibFolder, value );
            }
        }
        #region Document Set related items

        public K2Field DocSetContentType
        {
            get
            {
                if ( _docSetContentType == null )
                    DocSetContentType = new K2Field( this );
                
                return _docSetContentType;
            }
            set
            {
                OnNotifyPropertyChanged( "DocSetContentType", ref _docSetContentType, value );
            }
        }

        public K2Field DocSetContentTypeId
        {
            get
            {
                if ( _docSetContentTypeId == null )
                    DocSetContentTypeId = new K2Field( this );
                
                return _docSetContentTypeId;
            }
            set
            {
                OnNotifyPropertyChanged( "DocSetContentTypeId", ref _docSetContentTypeId, value );
            }
        }

        public K2Field DocSetName
        {
            get
            {
                if ( _docSetName == null )
                    DocSetName = new K2Field( this );

                return _docSetName;
            }
            set
            {
                OnNotifyPropertyChanged( "DocSetName", ref _docSetName, value );
            }
        }

        public K2Field DocSetDescription
        {
            get
            {
                if ( _docSetDescription == null )
                    DocSetDescription = new K2Field( this );

                return _docSetDescription;
            }
            set
            {
                OnNotifyPropertyChanged( "DocSetDescription", ref _docSetDescription, value );
            }
        }

        /// <summary>
        /// A typed view over Container. The getter returns null when the container is not a
        /// DocumentEventItem, and the setter stores the value as given.
        /// </summary>
        public DocumentEventItem ParentContainer
        {
            get
            {
                return Container as DocumentEventItem;
            }
            set
            {
                Container = value;
            }
        }

        public K2Field MetaDataDetail
        {
            get
            {
                if ( _metaDataDetail == null )
                    MetaDataDetail = new K2Field( this );

                return _metaDataDetail;
            }
            set
            {
                OnNotifyPropertyChanged( "MetaDataDetail", ref _metaDataDetail, value );
            }
        }

        public K2Field MetaDataXmlField
        {
            get
            {
                if ( _metaDataXmlField == null )
                    MetaDataXmlField = new K2Field( this );

                return _metaDataXmlField;
            }
            set
            {
                OnNotifyPropertyChanged( "MetaDataXmlField", ref _metaDataXmlField, value );
            }
        }

        #endregion

        /// <summary>
        /// Leaves Container unset and every field null. Each field is then created lazily on first
        /// read or assigned later.
        /// </summary>
        public CreateDocSetItem(){}

        /// <summary>
        /// Attaches the item to its event without setting any field, so all settings start empty
        /// and are created on demand.
        /// </summary>
        public CreateDocSetItem( DocumentEventItem docEventItem )
        {
            Container = docEventItem;
        }
        /// <summary>
        /// Stores a clone of each supplied field rather than the argument itself. Because Clone is
        /// called on every argument, none of them may be null, or a NullReferenceException is
        /// thrown. Container is assigned before any setter runs.
        /// </summary>
        public CreateDocSetItem( DocumentEventItem docEventItem,
            K2Field siteUrl, K2Field docLibName, K2Field docLibFolder,
            K2Field docSetContentType, K2Field docSetContentTypeId, K2Field docSetName, K2Field docSetDescription,
            K2Field metaDataDetail, K2Field metaDataXmlField )
        {
            Container = docEventItem;
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            DocSetContentType = docSetContentType.Clone<K2Field>();
            DocSetContentTypeId = docSetContentTypeId.Clone<K2Field>();
            DocSetName = docSetName.Clone<K2Field>();
            DocSetDescription = docSetDescription.Clone<K2Field>();
            MetaDataDetail = metaDataDetail.Clone<K2Field>();
            MetaDataXmlField = metaDataXmlField.Clone<K2Field>();
        }

        /// <summary>
        /// The base class writes its data first. Then each field that is neither null nor empty is
        /// added under a key equal to its property name. An empty field gets no key at all, and
        /// OnLoad treats that as absent.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_SPSUrl))
                content.SetProperty("SPSUrl", _SPSUrl);
            if (!K2Field.IsNullOrEmpty(_documentLibrary))
                content.SetProperty("DocumentLibrary", _documentLibrary);
            if (!K2Field.IsNullOrEmpty(_docLibFolder))
                content.SetProperty("DocLibFolder", _docLibFolder);

            if (!K2Field.IsNullOrEmpty(_docSetContentType))
                content.SetProperty("DocSetContentType", _docSetContentType);
            if (!K2Field.IsNullOrEmpty(_docSetContentTypeId))
                content.SetProperty("DocSetContentTypeId", _docSetContentTypeId);
            if (!K2Field.IsNullOrEmpty(_docSetName))
                content.SetProperty("DocSetName", _docSetName);
            if (!K2Field.IsNullOrEmpty(_docSetDescription))
                content.SetProperty("DocSetDescription", _docSetDescription);

            if (!K2Field.IsNullOrEmpty(_metaDataDetail))
                content.SetProperty("MetaDataDetail", _metaDataDetail);
            if (!K2Field.IsNullOrEmpty(_metaDataXmlField))
                content.SetProperty("MetaDataXmlField", _metaDataXmlField);
        }

        /// <summary>
        /// After the base data is loaded, only the keys that are present are assigned, and they go
        /// through the setters. A missing key leaves the field as it was, so a field saved empty
        /// comes back null and its getter later creates a fresh empty K2Field. A stored object that
        /// is not a K2Field becomes null through the as cast.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("SPSUrl"))
                SPSUrl = content.GetPropertyAsPersistableObject("SPSUrl") as K2Field;
            if (content.HasProperty("DocumentLibrary"))
                DocumentLibrary = content.GetPropertyAsPersistableObject("DocumentLibrary") as K2Field;
            if (content.HasProperty("DocLibFolder"))
                DocLibFolder = content.GetPropertyAsPersistableObject("DocLibFolder") as K2Field;

            if (content.HasProperty("DocSetContentType"))
                DocSetContentType = content.GetPropertyAsPersistableObject("DocSetContentType") as K2Field;
            if (content.HasProperty("DocSetContentTypeId"))
                DocSetContentTypeId = content.GetPropertyAsPersistableObject("DocSetContentTypeId") as K2Field;
            if (content.HasProperty("DocSetName"))
                DocSetName = content.GetPropertyAsPersistableObject("DocSetName") as K2Field;
            if (content.HasProperty("DocSetDescription"))
                DocSetDescription = content.GetPropertyAsPersistableObject("DocSetDescription") as K2Field;

            if (content.HasProperty("MetaDataDetail"))
                MetaDataDetail = content.GetPropertyAsPersistableObject("MetaDataDetail") as K2Field;
            if (content.HasProperty("MetaDataXmlField"))
                MetaDataXmlField = content.GetPropertyAsPersistableObject("MetaDataXmlField") as K2Field;
        }

        /// <summary>
        /// Returns the parent's CreateDocSetColl as the list this item belongs to. Container must
        /// be a DocumentEventItem; otherwise the cast yields null and reading the collection throws
        /// NullReferenceException.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                return (Container as DocumentEventItem).CreateDocSetColl;
            }
        }
        /// <summary>
        /// When disposing is true, each field that exists is disposed. The fields are set to null
        /// in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( disposing )
            {
                if (_SPSUrl != null)
                    _SPSUrl.Dispose();
                if (_documentLibrary != null)
                    _documentLibrary.Dispose();
                if (_docLibFolder != null)
                    _docLibFolder.Dispose();

                if (_docSetContentType != null)
                    _docSetContentType.Dispose();
                if (_docSetContentTypeId != null)
                    _docSetContentTypeId.Dispose();
                if ( _docSetName != null )
                    _docSetName.Dispose();
                if ( _docSetDescription != null )
                    _docSetDescription.Dispose();

                if ( _metaDataDetail != null )
                    _metaDataDetail.Dispose();
                if ( _metaDataXmlField != null )
                    _metaDataXmlField.Dispose();
            }

            // Clearing the references even when disposing is false stops this item from holding
            // its fields after disposal.
            _SPSUrl = null;
            _documentLibrary = null;
            _docLibFolder = null;

            _docSetContentType = null;
            _docSetContentTypeId = null;
            _docSetName = null;
            _docSetDescription = null;

            _metaDataDetail = null;
            _metaDataXmlField = null;

            // The base cleanup runs last, after this item's own fields are released.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts from the base clone of this item, then sets each non-empty field on the copy to a
        /// clone of this item's field, going through the setters. Fields that are null or empty
        /// here are left as the base clone produced them.
        /// </summary>
        public override T Clone<T>()
        {
            CreateDocSetItem item = base.Clone<CreateDocSetItem>();

            // SPS Path handling
            if ( !K2Field.IsNullOrEmpty( _SPSUrl ) )
                item.SPSUrl = _SPSUrl.Clone<K2Field>();

            // Document Library
            if ( !K2Field.IsNullOrEmpty( _documentLibrary ) )
                item.DocumentLibrary = _documentLibrary.Clone<K2Field>();

            // Document Library Folder
            if ( !K2Field.IsNullOrEmpty( _docLibFolder ) )
                item.DocLibFolder = _docLibFolder.Clone<K2Field>();

            // Doc Set Parameters
            if ( !K2Field.IsNullOrEmpty( _docSetContentType ) )
                item.DocSetContentType = _docSetContentType.Clone<K2Field>();
            if ( !K2Field.IsNullOrEmpty( _docSetContentTypeId ) )
                item.DocSetContentTypeId = _docSetContentTypeId.Clone<K2Field>();

            if ( !K2Field.IsNullOrEmpty( _docSetName ) )
                item.DocSetName = _docSetName.Clone<K2Field>();

            if ( !K2Field.IsNullOrEmpty( _docSetDescription ) )
                item.DocSetDescription = _docSetDescription.Clone<K2Field>();

            if ( !K2Field.IsNullOrEmpty( _metaDataDetail ) )
                item.MetaDataDetail = _metaDataDetail.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_metaDataXmlField))
            {
                item.MetaDataXmlField = _metaDataXmlField.Clone<K2Field>();
            }

            // The result is converted with as, so asking for a type that a CreateDocSetItem cannot
            // be cast to returns null instead of throwing.
            return item as T;
        }
    }


    /// <summary>
    /// Configuration for one folder to create, with four fields: site URL, document library,
    /// library folder and folder name. It uses the same lazy-field, save, load, clone and dispose
    /// rules as CreateDocSetItem, and it belongs to the parent's CreateFolderColl.
    /// </summary>
    public class CreateFolderItem : PersistableContainerObject
    {
        private K2Field _SPSUrl;
        private K2Field _documentLibrary;
        private K2Field _docLibFolder;
        private K2Field _folderName;

        /// <summary>
        /// Created empty on first read through the setter, like every other K2Field property in
        /// this class.
        /// </summary>
        public K2Field SPSUrl
        {
            get
            {
                if (_SPSUrl == null)
                    SPSUrl = new K2Field(this);
                return _SPSUrl;
            }
            set
            {
                OnNotifyPropertyChanged("SPSUrl", ref _SPSUrl, value);
            }
        }

        public K2Field DocumentLibrary
        {
            get
            {
                if ((_documentLibrary == null))
                    DocumentLibrary = new K2Field(this);

                return _documentLibrary;
            }
            set
            {
                OnNotifyPropertyChanged("DocumentLibrary", ref _documentLibrary, value);
            }
        }

        public K2Field DocLibFolder
        {
            get
            {
                if (_docLibFolder == null)
                    DocLibFolder = new K2Field(this);

                return _docLibFolder;
            }
            set
            {
                OnNotifyPropertyChanged("DocLibFolder", ref _docLibFolder, value);
            }
        }

        public K2Field FolderName
        {
            get
            {
                if (_folderName == null)
                    FolderName = new K2Field(this);

                return _folderName;
            }
            set
            {
                OnNotifyPropertyChanged("FolderName", ref _folderName, value);
            }
        }

        /// <summary>
        /// Typed access to Container. It returns null when the container is not a
        /// DocumentEventItem.
        /// </summary>
        public DocumentEventItem ParentContainer
        {
            get
            {
                return Container as DocumentEventItem;
            }
            set
            {
                Container = value;
            }
        }
        /// <summary>
        /// Leaves the container unset and all four fields null until they are read or assigned.
        /// </summary>
        public CreateFolderItem() { }

        public CreateFolderItem(DocumentEventItem documentEventItem)
        {
            Container = documentEventItem;
        }
        /// <summary>
        /// Stores a clone of each argument, in the order site URL, library, folder and folder name.
        /// Every argument must be non-null because Clone is called on it.
        /// </summary>
        public CreateFolderItem( DocumentEventItem documentEventItem,
            K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field folder)
        {
            Container = documentEventItem;
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            FolderName = folder.Clone<K2Field>();
        }

        /// <summary>
        /// The base data goes first, then only non-empty fields are written. For example, an item
        /// whose FolderName is empty saves with no FolderName key, and loading it leaves that field
        /// null.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_SPSUrl))
                content.SetProperty("SPSUrl", _SPSUrl);
            if (!K2Field.IsNullOrEmpty(_documentLibrary))
                content.SetProperty("DocumentLibrary", _documentLibrary);
            if (!K2Field.IsNullOrEmpty(_docLibFolder))
                content.SetProperty("DocLibFolder", _docLibFolder);

            if (!K2Field.IsNullOrEmpty(_folderName))
                content.SetProperty("FolderName", _folderName);
        }

        /// <summary>
        /// Assigns only the keys found in the content, through the setters. Missing keys keep the
        /// current value, and any stored object that is not a K2Field becomes null.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("SPSUrl"))
                SPSUrl = content.GetPropertyAsPersistableObject("SPSUrl") as K2Field;
            if (content.HasProperty("DocumentLibrary"))
                DocumentLibrary = content.GetPropertyAsPersistableObject("DocumentLibrary") as K2Field;
            if (content.HasProperty("DocLibFolder"))
                DocLibFolder = content.GetPropertyAsPersistableObject("DocLibFolder") as K2Field;
            if (content.HasProperty("FolderName"))
                FolderName = content.GetPropertyAsPersistableObject("FolderName") as K2Field;

        }

        /// <summary>
        /// Returns the parent's CreateFolderColl. If Container is not a DocumentEventItem, this
        /// throws NullReferenceException.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                return (Container as DocumentEventItem).CreateFolderColl;
            }
        }

        /// <summary>
        /// Disposes the existing fields only when disposing is true, but always clears all four
        /// references before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_SPSUrl != null)
                    _SPSUrl.Dispose();
                if (_documentLibrary != null)
                    _documentLibrary.Dispose();
                if (_docLibFolder != null)
                    _docLibFolder.Dispose();

                if (_folderName != null)
                    _folderName.Dispose();
            }

            _SPSUrl = null;
            _documentLibrary = null;
            _docLibFolder = null;

            _folderName = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Takes the base clone and then replaces each non-empty field with a clone of this item's
        /// field. Null or empty fields stay as the base clone left them, and the as cast returns
        /// null for an incompatible T.
        /// </summary>
        public override T Clone<T>()
        {
            CreateFolderItem item = base.Clone<CreateFolderItem>();

            // SPS Path handling
            if (!K2Field.IsNullOrEmpty(_SPSUrl))
                item.SPSUrl = _SPSUrl.Clone<K2Field>();

            // Document Library
            if (!K2Field.IsNullOrEmpty(_documentLibrary))
                item.DocumentLibrary = _documentLibrary.Clone<K2Field>();

            // Document Library Folder
            if (!K2Field.IsNullOrEmpty(_docLibFolder))
                item.DocLibFolder = _docLibFolder.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_folderName))
                item.FolderName = _folderName.Clone<K2Field>();

            return item as T;
        }
    }



    /// <summary>
    /// A mutable holder of four strings with no validation or defaults. Every property is null
    /// until it is assigned.
    /// </summary>
    public class DocumentsInitilzationArgs
    {
        private string _action;
        private string _siteUrl;
        private string _library;
        private string _data;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }

        // The Site url that contains the Document Library
        public string SiteUrl
        {
            get { return _siteUrl; }
            set { _siteUrl = value; }
        }

        // The Document Library to fill with items
        public string Library
        {
            get { return _library; }
            set { _library = value; }
        }

        // Extra user configurable information
        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
