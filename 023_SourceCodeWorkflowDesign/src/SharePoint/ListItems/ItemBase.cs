using System;
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
    #region Base Item

    /// <summary>
    /// Shared design-time settings for one list-item step. Each K2Field is owned by this object and
    /// is saved, loaded, cloned and disposed here. Derived classes choose which of their parent's
    /// collections they belong to through ContainedList.
    /// </summary>
    public class ItemBase : PersistableContainerObject
    {
        private K2Field _spsUrl;
        private K2Field _listName;
        private K2Field _listFolder;
        private K2Field _contentType;
        private K2Field _itemID;
        private bool _isPartOfProcess;
        private bool _usePartOfProcessItems;
        private K2Field _processField;
        private String _processFieldName;

        private K2Field _metaDataDetail;
        private K2Field _metaDataXmlField;
        private bool _useMDXmlField;
        private String _xmlFieldName;

        /// <summary>
        /// Gets or sets the SPS URL.
        /// </summary>
        /// <value>The SPS URL.</value>
        public K2Field SPSUrl
        {
            // The lazy getter assigns through the property setter rather than the field, so
            // creating the default value also raises a change notification. The new field is
            // created with this object as its owner, and the other lazy K2Field getters follow the
            // same pattern.
            get { return _spsUrl ?? (SPSUrl = new K2Field(this)); }
            set
            {
                OnNotifyPropertyChanged("SPSUrl", ref _spsUrl, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the list.
        /// </summary>
        /// <value>The name of the list.</value>
        public K2Field ListName
        {
            get { return _listName ?? (ListName = new K2Field(this)); }
            set
            {
                OnNotifyPropertyChanged("ListName", ref _listName, value);
            }
        }


        /// <summary>
        /// Gets or sets the name of the list folder.
        /// </summary>
        /// <value>The name of the list folder.</value>
        public K2Field ListFolder
        {
            get { return _listFolder ?? (ListFolder = new K2Field(this)); }
            set
            {
                OnNotifyPropertyChanged("ListFolder", ref _listFolder, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        public K2Field ContentType
        {
            get { return _contentType ?? (ContentType = new K2Field(this)); }
            set
            {
                OnNotifyPropertyChanged("ContentType", ref _contentType, value);
            }
        }

        /// <summary>
        /// Gets or sets the item ID.
        /// </summary>
        /// <value>The item ID.</value>
        public K2Field ItemID
        {
            get { return _itemID ?? (ItemID = new K2Field(this)); }
            set
            {
                OnNotifyPropertyChanged("ItemID", ref _itemID, value);
            }
        }

        /// <summary>
        /// bool corresponding to whether an item is part of a process
        /// </summary>
        public bool IsPartOfProcess
        {
            get { return _isPartOfProcess; }
            set
            {
                OnNotifyPropertyChanged("IsPartOfProcess", ref _isPartOfProcess, value);
            }
          }
        /// <summary>
        /// bool corresponding to whether this item should use other items
        /// </summary>
        public bool UsePartOfProcessItems
        {
            get { return _usePartOfProcessItems; }
            set
            {
                OnNotifyPropertyChanged("UsePartOfProcessItems", ref _usePartOfProcessItems, value);
            }
        }
        /// <summary>
        /// Lazily created like the other K2Field properties. It is paired with ProcessFieldName,
        /// which OnSave and Clone handle separately.
        /// </summary>
        public K2Field ProcessField
        {
            get { return _processField ?? (ProcessField = new K2Field(this)); }
            set
            {
                OnNotifyPropertyChanged("ProcessField", ref _processField, value);
            }
        }
        /// <summary>
        /// Name of the field used for parent child link
        /// </summary>
        public String ProcessFieldName
        {
            get { return _processFieldName; }
            set
            {
                OnNotifyPropertyChanged("ProcessFieldName", ref _processFieldName, value);
            }
        }

        public K2Field MetaDataDetail
        {
            get { return _metaDataDetail ?? (MetaDataDetail = new K2Field(this)); }
            set
            {
                OnNotifyPropertyChanged("MetaDataDetail", ref _metaDataDetail, value);
            }
        }

        /// <summary>
        /// This field and MDXMLFieldName are used alongside UseMDXmlField. The three are saved,
        /// loaded and cloned independently, so switching UseMDXmlField off does not clear the other
        /// two.
        /// </summary>
        public K2Field MetaDataXmlField
        {
            get { return _metaDataXmlField ?? (MetaDataXmlField = new K2Field(this)); }
            set
            {
                OnNotifyPropertyChanged("MetaDataXmlField", ref _metaDataXmlField, value);
            }
        }

        /// <summary>
        /// Allow user to go with K2 Fields or MetaData XML field 
        /// </summary>
        public bool UseMDXmlField
        {
            get
            {
                return _useMDXmlField;
            }
            set
            {
                OnNotifyPropertyChanged("UseMDXmlField", ref _useMDXmlField, value);
            }
        }

        public String MDXMLFieldName
        {
            get
            {
                return _xmlFieldName;
            }
            set
            {
                OnNotifyPropertyChanged("MDXMLFieldName", ref _xmlFieldName, value);
            }
        }

        /// <summary>
        /// Gets or sets the parent container.
        /// </summary>
        /// <value>The parent container.</value>
        public ListItemEventItem ParentContainer
        {
            get
            {
                // Yields null when Container is unset or is not a ListItemEventItem, because of
                // the "as" cast.
                return Container as ListItemEventItem;
            }
            set
            {
                Container = value;
            }
        }

        public ItemBase()
        {
        }

        public ItemBase(ListItemEventItem listItemEventItem)
        {
            Container = listItemEventItem;
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            // Base state is written first, then only the values that differ from their defaults.
            // An unset or empty K2Field, a false flag or an empty string leaves no key at all.
            // OnLoad relies on those missing keys to keep the defaults.
            base.OnSave(content);

            // IsNullOrEmpty checks the backing field, not the property, so saving never creates a
            // lazy default field. The property names used here must stay identical to those read
            // in OnLoad, or saved values would not come back.
            if (!K2Field.IsNullOrEmpty(_spsUrl))
                content.SetProperty("SPSUrl", _spsUrl);

            if (!K2Field.IsNullOrEmpty(_listName))
                content.SetProperty("ListName", _listName);

            if (!K2Field.IsNullOrEmpty(_listFolder))
                content.SetProperty("ListFolder", _listFolder);

            if (!K2Field.IsNullOrEmpty(_contentType))
                content.SetProperty("ContentType", _contentType);

            if (!K2Field.IsNullOrEmpty(_itemID))
                content.SetProperty("ItemID", _itemID);

            if (_isPartOfProcess) //bool false is a default value 
                content.SetProperty("IsPartOfProcess", _isPartOfProcess);

            if (_usePartOfProcessItems)
                content.SetProperty("UsePartOfProcessItems", _usePartOfProcessItems);

            if (!K2Field.IsNullOrEmpty(_processField))
                content.SetProperty("ProcessField", _processField);
            
            if (!String.IsNullOrEmpty(_processFieldName))
                content.SetProperty("ProcessFieldName", _processFieldName);

            if (!K2Field.IsNullOrEmpty(_metaDataDetail))
                content.SetProperty("MetaDataDetail", _metaDataDetail);

            if (!K2Field.IsNullOrEmpty(_metaDataXmlField))
                content.SetProperty("MetaDataXmlField", _metaDataXmlField);

            if (_useMDXmlField)
                content.SetProperty("UseMDXmlField", _useMDXmlField);

            if (!String.IsNullOrEmpty(_xmlFieldName))
                content.SetProperty("MDXMLFieldName", _xmlFieldName);
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Every assignment below is guarded by HasProperty, so a key that OnSave skipped
            // leaves the lazy default in place. Loading goes through the property setters, so each
            // restored value raises a change notification.
            base.OnLoad(content);

            if (content.HasProperty("SPSUrl"))
                SPSUrl = (K2Field)content.GetPropertyAsPersistableObject("SPSUrl");

            if (content.HasProperty("ListName"))
                ListName = (K2Field)content.GetPropertyAsPersistableObject("ListName");

            if (content.HasProperty("ListFolder"))
                ListFolder = (K2Field)content.GetPropertyAsPersistableObject("ListFolder");

            if (content.HasProperty("ContentType"))
                ContentType = (K2Field)content.GetPropertyAsPersistableObject("ContentType");

            if (content.HasProperty("ItemID"))
                ItemID = (K2Field)content.GetPropertyAsPersistableObject("ItemID");

            if (content.HasProperty("IsPartOfProcess"))
                IsPartOfProcess = content.GetPropertyAsBoolean("IsPartOfProcess");

            if (content.HasProperty("UsePartOfProcessItems"))
                UsePartOfProcessItems = content.GetPropertyAsBoolean("UsePartOfProcessItems");

            if (content.HasProperty("ProcessField"))
                ProcessField = (K2Field)content.GetPropertyAsPersistableObject("ProcessField");

            if (content.HasProperty("ProcessFieldName"))
                ProcessFieldName = content.GetPropertyAsString("ProcessFieldName");

            if (content.HasProperty("MetaDataDetail"))
                MetaDataDetail = (K2Field)content.GetPropertyAsPersistableObject("MetaDataDetail");

            if (content.HasProperty("MetaDataXmlField"))
                MetaDataXmlField = (K2Field)content.GetPropertyAsPersistableObject("MetaDataXmlField");

            if (content.HasProperty("UseMDXmlField"))
                UseMDXmlField = content.GetPropertyAsBoolean("UseMDXmlField");

            if (content.HasProperty("MDXMLFieldName"))
                MDXMLFieldName = content.GetPropertyAsString("MDXMLFieldName");
        }

        /// <summary>
        /// Gets the item's list
        /// </summary>
        /// <value>The contained list.</value>
        protected override IEnumerable ContainedList
        {
            get
            {
                // A plain ItemBase belongs to no collection. The concrete item types override this
                // to return their parent's collection.
                return null;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Owned K2Fields are disposed only on the managed path. The references are cleared on
            // both paths, so after Dispose a getter would create a fresh empty field instead of
            // handing back a disposed one. The string and bool members hold nothing to release and
            // are left as they are.
            if (disposing)
            {
                if (_spsUrl != null)
                    _spsUrl.Dispose();

                if (_listName != null)
                    _listName.Dispose();

                if (_listFolder != null)
                    _listFolder.Dispose();

                if (_contentType != null)
                    _contentType.Dispose();

                if (_itemID != null)
                    _itemID.Dispose();

                if (_processField != null)
                    _processField.Dispose();

                if (_metaDataDetail != null)
                    _metaDataDetail.Dispose();

                if (_metaDataXmlField != null)
                    _metaDataXmlField.Dispose();
            }

            _spsUrl = null;
            _listName = null;
            _listFolder = null;
            _contentType = null;
            _itemID = null;
            _processField = null;
            _metaDataDetail = null;
            _metaDataXmlField = null;
            // The base is disposed last, after this class's own fields have been released.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            // The copy comes from the base clone, so which runtime type it has is decided there,
            // whatever T is. Because the result is returned "as T", the caller gets null if that
            // object is not a T.
            var theNew = base.Clone<ItemBase>();

            // Each K2Field is cloned rather than shared, so editing the copy does not change this
            // item. Empty fields are skipped, and the copy then builds its own lazy default when
            // one is read.
            if (!K2Field.IsNullOrEmpty(_spsUrl))
                theNew.SPSUrl = _spsUrl.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_listName))
                theNew.ListName = _listName.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_listFolder))
                theNew.ListFolder = _listFolder.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_contentType))
                theNew.ContentType = _contentType.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_itemID))
                theNew.ItemID = _itemID.Clone<K2Field>();

            // The flags and strings are only assigned when they differ from the default. This
            // mirrors OnSave and spares the copy needless change notifications.
            if (_isPartOfProcess)
                theNew.IsPartOfProcess = _isPartOfProcess;

            if (_usePartOfProcessItems)
                theNew.UsePartOfProcessItems = _usePartOfProcessItems;

            if (!K2Field.IsNullOrEmpty(_processField))
                theNew.ProcessField = _processField.Clone<K2Field>();

            if (!String.IsNullOrEmpty(_processFieldName))
                theNew.ProcessFieldName = _processFieldName;

            if (!K2Field.IsNullOrEmpty(_metaDataDetail))
                theNew.MetaDataDetail = _metaDataDetail.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_metaDataXmlField))
                theNew.MetaDataXmlField = _metaDataXmlField.Clone<K2Field>();

            if (_useMDXmlField)
                theNew.UseMDXmlField = _useMDXmlField;

            if (!String.IsNullOrEmpty(_xmlFieldName))
                theNew.MDXMLFieldName = _xmlFieldName;

            return theNew as T;
        }
    }

    #endregion

    #region Create Item

    /// <summary>
    /// Settings for a step that creates a list item. It adds a title to the shared site, list and
    /// metadata settings.
    /// </summary>
    public class CreateItem : ItemBase
    {
        private K2Field _itemTitle;

        /// <summary>
        /// Gets or sets the item title.
        /// </summary>
        /// <value>The item title.</value>
        public K2Field ItemTitle
        {
            // Unlike the base properties, this getter and setter write the field directly. Setting
            // or lazily creating the title therefore raises no change notification.
            get { return _itemTitle ?? (_itemTitle = new K2Field(this)); }
            set { _itemTitle = value; }
        }
        public CreateItem() : base()
        {
        }

        public CreateItem(ListItemEventItem listItemEventItem) : base(listItemEventItem)
        {
            Container = listItemEventItem;
        }

        /// <summary>
        /// Every K2Field argument is cloned, so the new item owns its own copies and the caller's
        /// fields stay independent. All of them must be non-null, because Clone is called on each
        /// one. UsePartOfProcessItems is not taken here and keeps its default of false.
        /// </summary>
        public CreateItem(ListItemEventItem listItemEventItem, K2Field itemTitle, K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field contentType, K2Field itemID, bool isPartOfProcess, K2Field processField, String processFieldName, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, String mdXMLFieldName)
            : base(listItemEventItem)
        {
            // The title goes straight into the field, while the other values pass through the
            // setters and raise notifications.
            _itemTitle = itemTitle.Clone<K2Field>();
            SPSUrl = siteUrl.Clone<K2Field>();
            ListName = listName.Clone<K2Field>();
            ListFolder = listFolder.Clone<K2Field>();
            ContentType = contentType.Clone<K2Field>();
            ItemID = itemID.Clone<K2Field>();
            IsPartOfProcess = isPartOfProcess;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
            UseMDXmlField = useXmlField;
            MetaDataDetail = fileMetaData.Clone<K2Field>();
            MetaDataXmlField = mdXmlField.Clone<K2Field>();
            MDXMLFieldName = mdXMLFieldName;
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            // The base properties are written first, then the title under its own key. The title
            // is only written when it is non-empty.
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_itemTitle))
                content.SetProperty("ItemTitle", _itemTitle);
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Assigned to the field directly, so loading the title raises no change notification,
            // unlike the base properties.
            if (content.HasProperty("ItemTitle"))
                _itemTitle = (K2Field)content.GetPropertyAsPersistableObject("ItemTitle");
        }

        /// <summary>
        /// Gets the list of create items
        /// </summary>
        /// <value>The contained list.</value>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Points at the parent's create collection. It assumes Container is a
                // ListItemEventItem, because the "as" cast yields null otherwise.
                return (Container as ListItemEventItem).CreateColl;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The title is disposed before the base so that all of this class's own state is
            // released first.
            if (disposing && _itemTitle != null)
                _itemTitle.Dispose();

            _itemTitle = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            // Asks the base for a CreateItem copy. The base has already deep-copied the shared
            // settings, so only the title remains to copy here.
            var theNew = base.Clone<CreateItem>();

            if (!K2Field.IsNullOrEmpty(_itemTitle))
                theNew.ItemTitle = _itemTitle.Clone<K2Field>();

            return theNew as T;
        }
    }

    #endregion
    #region Deletion Item

    /// <summary>
    /// Settings for a step that deletes a list item. It adds no fields of its own beyond the shared
    /// settings.
    /// </summary>
    public class DeletionItem : ItemBase
    {
        public DeletionItem() : base()
        {
        }

        public DeletionItem(ListItemEventItem listItemEventItem) : base(listItemEventItem)
        {
            Container = listItemEventItem;
        }
        /// <summary>
        /// Each K2Field argument is cloned, so every one must be non-null. ContentType, the
        /// metadata settings and IsPartOfProcess are not taken here and keep their defaults.
        /// </summary>
        public DeletionItem(ListItemEventItem listItemEventItem, K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field itemID, bool usePartOfProcessItems, K2Field processField, String processFieldName)
            : base(listItemEventItem)
        {
            SPSUrl = siteUrl.Clone<K2Field>();
            ListName = listName.Clone<K2Field>();
            ListFolder = listFolder.Clone<K2Field>();
            ItemID = itemID.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;

        }

        /// <summary>
        /// Gets the list of deletion items
        /// </summary>
        /// <value>The contained list.</value>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Points at the parent's deletion collection, on the same ListItemEventItem
                // assumption as the other item types.
                return (Container as ListItemEventItem).DeletionColl;
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            // No fields of its own, so the base clone already holds everything. This override only
            // fixes the requested type.
            var theNew = base.Clone<DeletionItem>();

            return theNew as T;
        }

    }
    #endregion
    #region Load MetaData Item

    /// <summary>
    /// The LoadMetaDataItem is used to retrieve meta-data about a given item in the SharePoint library.
    /// </summary>
    /// <seealso cref="ItemBase" />
    public class LoadMetaDataItem : ItemBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadMetaDataItem"/> class.
        /// </summary>
        public LoadMetaDataItem() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadMetaDataItem"/> class.
        /// </summary>
        /// <param name="listItemEventItem">The list item event item.</param>
        public LoadMetaDataItem(ListItemEventItem listItemEventItem) : base(listItemEventItem)
        {
            this.Container = listItemEventItem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadMetaDataItem"/> class.
        /// </summary>
        /// <param name="listItemEventItem">The list item event item.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listName">Name of the list.</param>
        /// <param name="listFolder">The list folder.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="itemID">The item ID.</param>
        /// <param name="useXmlField">if set to <c>true</c> [use XML field].</param>
        /// <param name="fileMetaData">The file meta data.</param>
        /// <param name="mdXmlField">The md XML field.</param>
        /// <param name="mdXMLFieldName">Name of the md XML field.</param>
        public LoadMetaDataItem(ListItemEventItem listItemEventItem, K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field contentType, K2Field itemID, bool useXmlField, K2Field fileMetaData, K2Field mdXmlField, String mdXMLFieldName)
            : base(listItemEventItem)
        {
            // Each K2Field argument is cloned, so every one must be non-null. The process-link
            // settings are not taken here and keep their defaults.
            this.SPSUrl = siteUrl.Clone<K2Field>();
            this.ListName = listName.Clone<K2Field>();
            this.ListFolder = listFolder.Clone<K2Field>();
            this.ContentType = contentType.Clone<K2Field>();
            this.ItemID = itemID.Clone<K2Field>();
            this.UseMDXmlField = useXmlField;
            this.MetaDataDetail = fileMetaData.Clone<K2Field>();
            this.MetaDataXmlField = mdXmlField.Clone<K2Field>();
            this.MDXMLFieldName = mdXMLFieldName;
        }
        #endregion

        /// <summary>
        /// Gets the list of meta data items
        /// </summary>
        /// <value>The contained list.</value>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Points at the parent's metadata-load collection, on the same ListItemEventItem
                // assumption as the other item types.
                return (Container as ListItemEventItem).LoadMetaDataColl;
            }
        }
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            var theNew = base.Clone<LoadMetaDataItem>();

            return theNew as T;
        }

    }
    #endregion
}
