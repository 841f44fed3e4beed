/*
 * Holds the design-time settings for copying a SharePoint list item to a target site, list and
 * folder, on top of the source-item settings inherited from ItemBase. The target values are
 * K2Field objects created on first read, while PreserveMetadata and IncludeVersionHistory start as
 * true. OnSave writes only values that differ from their defaults, and OnLoad reads back just the
 * properties that are present, so anything absent keeps its default. The exception is content
 * loaded under a version 1.0 container, which turns both flags off before reading. Clone copies
 * the same non-default values, passing each K2Field through its own Clone, and Dispose releases
 * the K2Fields this item holds.
 */
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System;

namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
    public class CopyItem : ItemBase
    {
        #region Variables
        /// <summary>
        /// Both flags start as true, and OnSave and Clone treat true as the default, carrying a
        /// flag over only when it is false.
        /// </summary>
        private bool _preserveMetadata = true;
        private bool _includeVersionHistory = true;

        private K2Field _targetSiteURL;
        private K2Field _targetListName;
        private K2Field _targetListFolder;
        /// <summary>
        /// Defaults to false, so OnSave and Clone carry it over only when it is true.
        /// </summary>
        private bool _targetIsPartOfProcess;
        private K2Field _targetProcessField;
        private string _targetProcessFieldName;
   
        #endregion
        #region Properties
        public K2Field TargetSiteURL
        {
            get
            {
                // An unset value is created on first read through the setter, so the read yields a
                // new K2Field owned by this item and raises a TargetSiteURL change notification.
                // The TargetListName, TargetListFolder and TargetProcessField getters follow the
                // same pattern.
                if (_targetSiteURL == null)
                    TargetSiteURL = new K2Field(this);
                return (_targetSiteURL);
            }
            set { OnNotifyPropertyChanged("TargetSiteURL", ref _targetSiteURL, value); }
        }

        public K2Field TargetListName
        {
            get
            {
                if (_targetListName == null)
                    TargetListName = new K2Field(this);
                return (_targetListName);
            }
            set { OnNotifyPropertyChanged("TargetListName", ref _targetListName, value); }
        }

        public K2Field TargetListFolder
        {
            get
            {
                if (_targetListFolder == null)
                    TargetListFolder = new K2Field(this);
                return (_targetListFolder);
            }
            set { OnNotifyPropertyChanged("TargetListFolder", ref _targetListFolder, value); }
        }
        
        public bool PreserveMetadata
        {
            get { return _preserveMetadata; }
            set { OnNotifyPropertyChanged("PreserveMetadata", ref _preserveMetadata, value); }
        }

        public bool IncludeVersionHistory
        {
            get { return _includeVersionHistory; }
            set { OnNotifyPropertyChanged("IncludeVersionHistory", ref _includeVersionHistory, value); }
        }
        public bool TargetIsPartOfProcess
        {
            get { return _targetIsPartOfProcess; }
            set { OnNotifyPropertyChanged("TargetIsPartOfProcess", ref _targetIsPartOfProcess, value); }
        }

        public K2Field TargetProcessField
        {
            get
            {
                if (_targetProcessField == null)
                    TargetProcessField = new K2Field(this);
                return (_targetProcessField);
            }
            set { OnNotifyPropertyChanged("TargetProcessField", ref _targetProcessField, value); }
        }

        public string TargetProcessFieldName
        {
            get { return _targetProcessFieldName; }
            set { OnNotifyPropertyChanged("TargetProcessFieldName", ref _targetProcessFieldName, value); }
        }
        #endregion
        #region Constructors
        public CopyItem()
        {
        }
        public CopyItem(ListItemEventItem listItemEventItem)
            : base(listItemEventItem)
        {
            // Container is assigned here besides the base constructor call, because ContainedList
            // reads CopyColl from it as a ListItemEventItem.
            Container = listItemEventItem;
        }
        /// <summary>
        /// Each K2Field argument is passed through Clone&lt;K2Field&gt;() before it is stored, and
        /// PreserveMetadata and IncludeVersionHistory keep their default of true. Target values
        /// other than TargetProcessField are written straight to their fields, so those assignments
        /// raise no change notification.
        /// </summary>
        public CopyItem(ListItemEventItem listItemEventItem, K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field itemID, bool usePartOfProcessItems, K2Field processField, string processFieldName, K2Field targetSiteURL, K2Field targetListName, K2Field targetListFolder, bool targetIsPartOfProcess, K2Field targetProcessField, string targetProcessFieldName)
            : base(listItemEventItem)
        {
            SPSUrl = siteUrl.Clone<K2Field>();
            ListName = listName.Clone<K2Field>();
            ListFolder = listFolder.Clone<K2Field>();
            ItemID = itemID.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;

            _targetSiteURL = targetSiteURL.Clone<K2Field>();
            _targetListName = targetListName.Clone<K2Field>();
            _targetListFolder = targetListFolder.Clone<K2Field>();
            _targetIsPartOfProcess = targetIsPartOfProcess;
            TargetProcessField = targetProcessField.Clone<K2Field>();
            _targetProcessFieldName = targetProcessFieldName;
        }
        /// <summary>
        /// Matches the constructor above, but sets both copy flags from its arguments instead of
        /// leaving them true.
        /// </summary>
        public CopyItem(ListItemEventItem listItemEventItem, K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field itemID, bool usePartOfProcessItems, K2Field processField, string processFieldName, K2Field targetSiteURL, K2Field targetListName, K2Field targetListFolder, bool preserveMetadata, bool includeVersionHistory, bool targetIsPartOfProcess, K2Field targetProcessField, string targetProcessFieldName)
            : base(listItemEventItem)
        {
            SPSUrl = siteUrl.Clone<K2Field>();
            ListName = listName.Clone<K2Field>();
            ListFolder = listFolder.Clone<K2Field>();
            ItemID = itemID.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;

            _targetSiteURL = targetSiteURL.Clone<K2Field>();
            _targetListName = targetListName.Clone<K2Field>();
            _targetListFolder = targetListFolder.Clone<K2Field>();
            _preserveMetadata = preserveMetadata;
            _includeVersionHistory = includeVersionHistory;
            _targetIsPartOfProcess = targetIsPartOfProcess;
            TargetProcessField = targetProcessField.Clone<K2Field>();
            _targetProcessFieldName = targetProcessFieldName;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// After the base settings, a target property is written only when it differs from its
        /// default. That means non-empty K2Fields and field name, PreserveMetadata and
        /// IncludeVersionHistory only when false, and TargetIsPartOfProcess only when true. For
        /// example, an item with both flags true and an empty folder saves neither flag nor
        /// TargetListFolder, and OnLoad then leaves all three at their defaults.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_targetSiteURL)) content.SetProperty("TargetSiteURL", _targetSiteURL);
            if (!K2Field.IsNullOrEmpty(_targetListName)) content.SetProperty("TargetListName", _targetListName);
            if (!K2Field.IsNullOrEmpty(_targetListFolder)) content.SetProperty("TargetListFolder", _targetListFolder);
            if (!_preserveMetadata) content.SetProperty("PreserveMetadata", _preserveMetadata);
            if (!_includeVersionHistory) content.SetProperty("IncludeVersionHistory", _includeVersionHistory);
            if (_targetIsPartOfProcess) content.SetProperty("TargetIsPartOfProcess", _targetIsPartOfProcess);
            if (!K2Field.IsNullOrEmpty(_targetProcessField)) content.SetProperty("TargetProcessField", _targetProcessField);
            if (!string.IsNullOrEmpty(_targetProcessFieldName)) content.SetProperty("TargetProcessFieldName", _targetProcessFieldName);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Under a version 1.0 ListItemEventItem both flags are forced to false before the
            // stored properties are read. Content saved without these properties therefore loads
            // as false instead of the field default of true, while a stored value read below still
            // overrides this.
            if (content.ContainerStack.Peek() is ListItemEventItem)
                if ((content.ContainerStack.Peek() as ListItemEventItem).CurrentVersion == new Version("1.0"))
                {
                    PreserveMetadata = false;
                    IncludeVersionHistory = false;
                }

            // Each property is read only if present, and a missing one keeps the current value,
            // which is either the default or the version 1.0 override above.
            if (content.HasProperty("TargetSiteURL")) TargetSiteURL = content.GetPropertyAsPersistableObject("TargetSiteURL") as K2Field;
            if (content.HasProperty("TargetListName")) TargetListName = content.GetPropertyAsPersistableObject("TargetListName") as K2Field;
            if (content.HasProperty("TargetListFolder")) TargetListFolder = content.GetPropertyAsPersistableObject("TargetListFolder") as K2Field;
            if (content.HasProperty("PreserveMetadata")) PreserveMetadata = content.GetPropertyAsBoolean("PreserveMetadata");
            if (content.HasProperty("IncludeVersionHistory")) IncludeVersionHistory = content.GetPropertyAsBoolean("IncludeVersionHistory");
            if (content.HasProperty("TargetIsPartOfProcess")) TargetIsPartOfProcess = content.GetPropertyAsBoolean("TargetIsPartOfProcess");
            if (content.HasProperty("TargetProcessField")) TargetProcessField = content.GetPropertyAsPersistableObject("TargetProcessField") as K2Field;
            if (content.HasProperty("TargetProcessFieldName")) TargetProcessFieldName = content.GetPropertyAsString("TargetProcessFieldName");
        }

        /// <summary>
        /// Requires Container to be a ListItemEventItem, as the constructors taking one arrange.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                return (Container as ListItemEventItem).CopyColl;
            }
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// The K2Fields are disposed only when disposing is true, but all target references,
        /// including the field name, are cleared in both cases before the base class runs its own
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_targetSiteURL != null) _targetSiteURL.Dispose();
                if (_targetListName != null) _targetListName.Dispose();
                if (_targetListFolder != null) _targetListFolder.Dispose();
                if (_targetProcessField != null) _targetProcessField.Dispose();
            }

            _targetSiteURL = null;
            _targetListName = null;
            _targetListFolder = null;
            _targetProcessField = null;
            _targetProcessFieldName = null;

            base.Dispose(disposing);
        }
        #endregion

        #region ICloneable implementation
        /// <summary>
        /// base.Clone&lt;CopyItem&gt;() produces the copy carrying the inherited settings. Only
        /// non-default target values are then assigned to it, each K2Field through its own Clone,
        /// and values equal to the field defaults stay as the base clone holds them. The result is
        /// cast with as, so a T that CopyItem cannot convert to yields null.
        /// </summary>
        public override T Clone<T>()
        {
            var v = base.Clone<CopyItem>();

            if (!K2Field.IsNullOrEmpty(_targetSiteURL)) v.TargetSiteURL = _targetSiteURL.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_targetListName)) v.TargetListName = _targetListName.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_targetListFolder)) v.TargetListFolder = _targetListFolder.Clone<K2Field>();
            if (!_preserveMetadata) v.PreserveMetadata = _preserveMetadata;
            if (!_includeVersionHistory) v.IncludeVersionHistory = _includeVersionHistory;
            if (_targetIsPartOfProcess) v.TargetIsPartOfProcess = _targetIsPartOfProcess;
            if (!K2Field.IsNullOrEmpty(_targetProcessField)) v.TargetProcessField = _targetProcessField.Clone<K2Field>();
            if (!String.IsNullOrEmpty(_targetProcessFieldName)) v.TargetProcessFieldName = _targetProcessFieldName;

            return v as T;
        }
        #endregion
    }
}
