/*
 * Holds six K2Field values (site URL, content type, list, task list, history list and metadata) as
 * one persistable child object. Each getter creates an empty K2Field on first read, so no getter
 * ever returns null. OnSave writes only fields that are not null or empty, and OnLoad restores
 * whichever names are present while the rest keep their defaults. Clone and Dispose walk the same
 * six fields, so a new field has to be added to the fields, properties, InitializeVariables,
 * OnSave, OnLoad, Clone and Dispose together.
 */
using System.Xml.XPath;
using System.Xml.Schema;
using System.Collections;
using System.Security.Cryptography;




using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;


namespace SourceCode.Workflow.Design.SharePoint
{
    /// <summary>
    /// Its only contents are the six K2Field references below; Dispose disposes each of them, and
    /// ContainedList reports no list of siblings.
    /// </summary>
    public class DesignTimeValues : PersistableContainerObject
    {
        #region Fields

        /// <summary>
        /// A backing field may be null before its first read or after Dispose; OnSave and Dispose
        /// test the fields directly, so they never trigger the lazy creation in the getters.
        /// </summary>
        private K2Field _designTimeSiteURL;
        private K2Field _designTimeContentType;
        private K2Field _designTimeList;
        private K2Field _designTimeTaskList;
        private K2Field _designTimeHistoryList;
        private K2Field _metaData;

        #endregion

        #region Public Properties

        public K2Field DesignTimeSiteURL
        {
            get {
                if( _designTimeSiteURL == null)
                {
                    // The default is assigned through the property setter rather than the field,
                    // so it passes through OnNotifyPropertyChanged; the return below then reads
                    // the field that call stored.
                    DesignTimeSiteURL = new K2Field();    
                }

                return _designTimeSiteURL;
            }
            set { OnNotifyPropertyChanged("DesignTimeSiteURL", ref _designTimeSiteURL, value); }
        }

        public K2Field DesignTimeContentType
        {
            get
            {
                if (_designTimeContentType == null)
                {
                    DesignTimeContentType = new K2Field();
                }

                return _designTimeContentType;
            }
            set { OnNotifyPropertyChanged("DesignTimeContentType", ref _designTimeContentType, value); }
        }

        public K2Field DesignTimeList
        {
            get
            {
                if (_designTimeList == null)
                {
                    DesignTimeList = new K2Field();
                }

                return _designTimeList;
            }
            set { OnNotifyPropertyChanged("DesignTimeList", ref _designTimeList, value); }
        }

        public K2Field DesignTimeTaskList
        {
            get
            {
                if (_designTimeTaskList == null)
                {
                    DesignTimeTaskList = new K2Field();
                }

                return _designTimeTaskList;
            }
            set { OnNotifyPropertyChanged("DesignTimeTaskList", ref _designTimeTaskList, value); }
        }

        public K2Field DesignTimeHistoryList
        {
            get
            {
                if (_designTimeHistoryList == null)
                {
                    DesignTimeHistoryList = new K2Field();
                }

                return _designTimeHistoryList;
            }
            set { OnNotifyPropertyChanged("DesignTimeHistoryList", ref _designTimeHistoryList, value); }
        }

        public K2Field MetaData
        {
            get
            {
                // Unlike the other five getters, this lazy default is written straight to the
                // field and does not go through OnNotifyPropertyChanged.
                if (_metaData == null)
                    _metaData = new K2Field();
                return _metaData;
            }
            set { OnNotifyPropertyChanged("MetaData", ref _metaData, value); }
        }

        #endregion

        #region Override Methods & Implementation

        protected override IEnumerable ContainedList
        {
            // Returns null, so this object reports no enclosing list of siblings.
            get { return null; }
        }

        public DesignTimeValues()
        {
            InitializeVariables();
        }

        /// <summary>
        /// Chains to the parameterless constructor, which has already run InitializeVariables while
        /// Container was unset; Container is set first and InitializeVariables runs again, so the
        /// five fields are rebuilt from K2Field instances built with the given parent.
        /// </summary>
        public DesignTimeValues(PersistableContainerObject Parent)
            : this()
        {
            Container = Parent;
            InitializeVariables();
        }

        /// <summary>
        /// Seeds five of the six fields; MetaData stays null here and is created only on the first
        /// read of its property.
        /// </summary>
        private void InitializeVariables()
        {
            _designTimeSiteURL = new K2Field(Container).Clone<K2Field>();
            _designTimeContentType = new K2Field(Container).Clone<K2Field>();
            _designTimeList = new K2Field(Container).Clone<K2Field>();
            _designTimeHistoryList = new K2Field(Container).Clone<K2Field>();
            _designTimeTaskList = new K2Field(Container).Clone<K2Field>();
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            // The base class loads first, then each property is read only if present, so content
            // saved without a name keeps the value set up by the constructor.
            base.OnLoad(content);

            if (content.HasProperty("DesignTimeSiteURL")) DesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteURL");
            if (content.HasProperty("DesignTimeSiteURL")) DesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteURL");
            if (content.HasProperty("DesignTimeContentType")) DesignTimeContentType = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeContentType");
            if (content.HasProperty("DesignTimeList")) DesignTimeList = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeList");
            if (content.HasProperty("DesignTimeHistoryList")) DesignTimeHistoryList = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeHistoryList");
            if (content.HasProperty("MetaData")) MetaData = (K2Field)content.GetPropertyAsPersistableObject("MetaData");
            if (content.HasProperty("DesignTimeTaskList")) DesignTimeTaskList = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeTaskList");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty fields are skipped, so a site URL that was never set stays out of the saved
            // content and comes back from OnLoad as the constructor default.
            if (!K2Field.IsNullOrEmpty(_designTimeSiteURL)) content.SetProperty("DesignTimeSiteURL", DesignTimeSiteURL);
            if (!K2Field.IsNullOrEmpty(_designTimeContentType)) content.SetProperty("DesignTimeContentType", DesignTimeContentType);
            if (!K2Field.IsNullOrEmpty(_designTimeList)) content.SetProperty("DesignTimeList", DesignTimeList);
            if (!K2Field.IsNullOrEmpty(_designTimeHistoryList)) content.SetProperty("DesignTimeHistoryList", DesignTimeHistoryList);
            if (!K2Field.IsNullOrEmpty(_metaData)) content.SetProperty("MetaData", MetaData);
            if (!K2Field.IsNullOrEmpty(_designTimeTaskList)) content.SetProperty("DesignTimeTaskList", DesignTimeTaskList);
        }

        public override T Clone<T>()
        {
            // The source is read through its getters, so a null field on this instance, such as
            // MetaData that was never read, is first created empty and then cloned; the copy
            // therefore ends up with six non-null fields.
            DesignTimeValues clone = base.Clone<DesignTimeValues>();

            clone.DesignTimeSiteURL = DesignTimeSiteURL.Clone<K2Field>();
            clone.DesignTimeContentType = DesignTimeContentType.Clone<K2Field>();
            clone.DesignTimeList = DesignTimeList.Clone<K2Field>();
            clone.DesignTimeHistoryList = DesignTimeHistoryList.Clone<K2Field>();
            clone.MetaData = MetaData.Clone<K2Field>();
            clone.DesignTimeTaskList = DesignTimeTaskList.Clone<K2Field>();

            return clone as T;
        }

        #region Disposable Pattern

        protected override void Dispose(bool disposing)
        {
            // Child fields are disposed only on the managed path, but the references are cleared
            // on both paths before the base class disposes.
            if (disposing)
            {
                if (_designTimeSiteURL != null) _designTimeSiteURL.Dispose();
                if (_designTimeContentType != null) _designTimeContentType.Dispose();
                if (_designTimeList != null) _designTimeList.Dispose();
                if (_designTimeTaskList != null) _designTimeTaskList.Dispose();
                if (_designTimeHistoryList != null) _designTimeHistoryList.Dispose();
                if (_metaData != null) _metaData.Dispose();
            }

            _designTimeSiteURL = null; 
            _designTimeContentType = null;
            _designTimeList = null;
            _designTimeTaskList = null;
            _designTimeHistoryList = null;
            _metaData = null;

            base.Dispose(disposing);
        }

        #endregion

        #endregion Override Methods & Impelemtation
    }
}
