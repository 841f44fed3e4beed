/*
 * Keeps the state of a document-event wizard between pages and across save and reload. That state
 * covers the chosen action and sub-action, the selected item and metadata entry, several
 * design-time SharePoint locations held as K2Field values, and the event name. It also covers
 * runtime-only helpers: the host service, credential cache, current item and initialization
 * arguments. The K2Field and credential properties create their value on first read, so wizard
 * pages can use them without null checks. OnSave and OnLoad persist the selection values and the
 * non-empty K2Fields, and Clone deep-copies those fields so a copy can be edited without affecting
 * the original. The runtime-only helpers are never saved, cloned or disposed here; Dispose only
 * drops their references.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Common.SharePoint.Document;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.SharePoint;
using System.Net;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// K2Image associates the DocumentEventIcon type with this wizard definition.
    /// </summary>
    [K2Image(typeof(DocumentEventIcon))]
    public class DocumentWizardDefinition : WizardDefinition
    {
        /// <summary>
        /// Defaults to false; OnSave writes it only when true and OnLoad leaves it unchanged when
        /// the key is absent, so false survives a round trip through the default.
        /// </summary>
        bool _runAdvancedMode = false;
        public bool RunAdvancedMode
        {
            get { return _runAdvancedMode; }
            set { OnNotifyPropertyChanged("RunAdvancedMode", ref _runAdvancedMode, value); }
        }

        /// <summary>
        /// Always written by OnSave and always copied by Clone, unlike the optional flags.
        /// </summary>
        ActionTypes _selectedAction;
        public ActionTypes SelectedAction
        {
            get { return _selectedAction; }
            set { OnNotifyPropertyChanged("SelectedAction", ref _selectedAction, value); }
        }

        SubActionTypes _subActionType;
        public SubActionTypes SubActionType
        {
            get { return _subActionType; }
            set { OnNotifyPropertyChanged("SubActionType", ref _subActionType, value); }
        }

        /// <summary>
        /// Saved and loaded like the other selections, but Clone skips the value -1, leaving the
        /// clone's own value in that case.
        /// </summary>
        int _selectedItemID;
        public int SelectedItemID
        {
            get { return _selectedItemID; }
            set { OnNotifyPropertyChanged("SelectedItemID", ref _selectedItemID, value); }
        }
		/// <summary>
		/// -1 means no metadata entry is selected; OnLoad restores -1 whenever the key is missing
		/// instead of keeping the current value.
		/// </summary>
		private int _selectedMetaDataItem = -1;
		public int SelectedMetaDataItem
		{
			get{return _selectedMetaDataItem;}
			set{OnNotifyPropertyChanged("SelectedMetaDataItem",ref _selectedMetaDataItem,value);}
		}

        /// <summary>
        /// Plain property with no change notification; it is not saved or cloned, and Dispose only
        /// clears it.
        /// </summary>
        object _currentItem;
        public object CurrentItem
        {
            get { return _currentItem; }
            set { _currentItem =  value; }
        }

        /// <summary>
        /// Created on first read through the setter, so the new field has this definition as owner
        /// and raises a change notification. The other K2Field properties below follow the same
        /// pattern, each persisted and cloned under its own name.
        /// </summary>
        K2Field _designTimeSiteURL;
        public K2Field DesignTimeSiteURL
        {
            get
            {
                if (_designTimeSiteURL == null)
                {
                    DesignTimeSiteURL = new K2Field(this);
                }
                return _designTimeSiteURL;
            }
            set
            {
                OnNotifyPropertyChanged("DesignTimeSiteURL", ref _designTimeSiteURL, value);
            }
        }

        /// <summary>
        /// Kept and persisted separately from DesignTimeSiteURL, with its own key.
        /// </summary>
        K2Field _destDesignTimeSiteURL;
        public K2Field DestDesignTimeSiteURL
        {
            get
            {
                if (_destDesignTimeSiteURL == null)
                {
                    DestDesignTimeSiteURL = new K2Field(this);
                }
                return _destDesignTimeSiteURL;
            }
            set
            {
                OnNotifyPropertyChanged("DestDesignTimeSiteURL", ref _destDesignTimeSiteURL, value);
            }
        }

        K2Field _designTimeDocLib;
        public K2Field DesignTimeDocLib
        {
            get
            {
                if (_designTimeDocLib == null)
                {
                    DesignTimeDocLib = new K2Field(this);
                }
                return _designTimeDocLib;
            }
            set
            {
                OnNotifyPropertyChanged("DesignTimeDocLib", ref _designTimeDocLib, value);
            }
        }

        K2Field _destDesignTimeDocLib;
        public K2Field DestDesignTimeDocLib
        {
            get
            {
                if (_destDesignTimeDocLib == null)
                {
                    DestDesignTimeDocLib = new K2Field(this);
                }
                return _destDesignTimeDocLib;
            }
            set
            {
                OnNotifyPropertyChanged("DestDesignTimeDocLib", ref _destDesignTimeDocLib, value);
            }
        }

        K2Field _designTimeDocLibFolder;
        public K2Field DesignTimeDocLibFolder
        {
            get
            {
                if (_designTimeDocLibFolder == null)
                {
                    DesignTimeDocLibFolder = new K2Field(this);
                }
                return _designTimeDocLibFolder;
            }
            set
            {
                OnNotifyPropertyChanged("DesignTimeDocLibFolder", ref _designTimeDocLibFolder, value);
            }
        }

        K2Field _designTimeContentType;
        public K2Field DesignTimeContentType
        {
            get
            {
                if (_designTimeContentType == null)
                {
                    DesignTimeContentType = new K2Field(this);
                }
                return _designTimeContentType;
            }
            set
            {
                OnNotifyPropertyChanged("DesignTimeContentType", ref _designTimeContentType, value);
            }
        }

        /// <summary>
        /// Runtime-only service reference: never saved or cloned, and Dispose sets it to null
        /// without disposing it.
        /// </summary>
        IWizardHostService _wizHostServ;
        public IWizardHostService WizHostServ
        {
            get { return _wizHostServ; }
            set { _wizHostServ = value; }
        }

        /// <summary>
        /// Created lazily without a change notification. Assigning null is allowed; the next read
        /// then creates a fresh empty cache. It is not saved or cloned.
        /// </summary>
        CredentialCache _credCache;
        public CredentialCache CredCache
        {
            get
            {
                if (_credCache == null)
                {
                    _credCache = new CredentialCache();
                }
                return _credCache;
            }
            set
            {
                _credCache = value;
            }
        }

        /// <summary>
        /// Same lazy, owner-bound creation as the design-time fields; saved only when not empty.
        /// </summary>
        K2Field _eventName;
        public K2Field EventName
        {
            get
            {
                if (_eventName == null)
                {
                    EventName = new K2Field(this);
                }
                return _eventName;
            }
            set
            {
                OnNotifyPropertyChanged("EventName", ref _eventName, value);
            }
        }

        public DocumentWizardDefinition()
            : base()
        {

        }

        public DocumentWizardDefinition(WizardElement registeredWizard)
            : base(registeredWizard)
        {
        }

        /// <summary>
        /// The enum and integer selections are always written, RunAdvancedMode only when true, and
        /// each K2Field only when it is neither null nor empty; the runtime-only helpers are never
        /// written.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (_runAdvancedMode)
            {
                content.SetProperty("RunAdvancedMode", _runAdvancedMode);                
            }
            // Always written, even when it holds its default value.
            content.SetProperty("SelectedAction", _selectedAction);
            content.SetProperty("SubActionType", _subActionType);
            content.SetProperty("SelectedItemID", _selectedItemID);
            content.SetProperty("SelectedMetaDataItem",_selectedMetaDataItem);
            if (!K2Field.IsNullOrEmpty(_designTimeSiteURL))
            {
                content.SetProperty("DesignTimeSiteURL", _designTimeSiteURL);
            }
            if (!K2Field.IsNullOrEmpty(_destDesignTimeSiteURL))
            {
                content.SetProperty("DestDesignTimeSiteURL", _destDesignTimeSiteURL);
            }
            if (!K2Field.IsNullOrEmpty(_designTimeDocLib))
            {
                content.SetProperty("DesignTimeDocLib", _designTimeDocLib);
            }
            if (!K2Field.IsNullOrEmpty(_destDesignTimeDocLib))
            {
                content.SetProperty("DestDesignTimeDocLib", _destDesignTimeDocLib);
            }
            if (!K2Field.IsNullOrEmpty(_designTimeDocLibFolder))
            {
                content.SetProperty("DesignTimeDocLibFolder", _designTimeDocLibFolder);
            }
            if (!K2Field.IsNullOrEmpty(_designTimeContentType))
            {
                content.SetProperty("DesignTimeContentType", _designTimeContentType);
            }
            if (!K2Field.IsNullOrEmpty(_eventName))
            {
                content.SetProperty("EventName", _eventName);
            }
        }

        /// <summary>
        /// Loaded values go through the public setters, so each one raises a change notification. A
        /// missing key keeps the current value, except for SelectedMetaDataItem, which falls back
        /// to -1.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("RunAdvancedMode"))
            {
                RunAdvancedMode = content.GetPropertyAsBoolean("RunAdvancedMode");
            }
            
            if (content.HasProperty("SelectedAction"))
            {
                SelectedAction = (ActionTypes)content.GetPropertyAsEnum("SelectedAction", typeof(ActionTypes));                
            }
            // When both FileType and SubActionType are present, FileType wins and SubActionType is
            // ignored. OnSave in this class writes only SubActionType, so a FileType value must
            // come from content written elsewhere.
            if (content.HasProperty("FileType"))
            {
                SubActionType = (SubActionTypes)content.GetPropertyAsEnum("FileType", typeof(SubActionTypes));
            }
            else if (content.HasProperty("SubActionType"))
            {
                SubActionType = (SubActionTypes)content.GetPropertyAsEnum("SubActionType", typeof(SubActionTypes));
            }

            if (content.HasProperty("SelectedItemID"))
            {
                SelectedItemID = content.GetPropertyAsInteger("SelectedItemID");
            }
			// Unlike the other keys, absence resets the value to -1, so a reused instance does not
			// keep an earlier selection.
			if(content.HasProperty("SelectedMetaDataItem"))
			{
				SelectedMetaDataItem = content.GetPropertyAsInteger("SelectedMetaDataItem");
			}
			else
			{
				SelectedMetaDataItem = -1;
			}

            if (content.HasProperty("DesignTimeSiteURL"))
            {
                DesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteURL");
            }

            if (content.HasProperty("DestDesignTimeSiteURL"))
            {
                DestDesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DestDesignTimeSiteURL");
            }

            // The destination fields are read before their source counterparts; each key is
            // independent, so the order has no effect on the result.
            if (content.HasProperty("DestDesignTimeDocLib"))
            {
                DestDesignTimeDocLib = (K2Field)content.GetPropertyAsPersistableObject("DestDesignTimeDocLib");
            }

            if (content.HasProperty("DesignTimeDocLib"))
            {
                DesignTimeDocLib = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeDocLib");
            }

            if (content.HasProperty("DesignTimeDocLibFolder"))
            {
                DesignTimeDocLibFolder = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeDocLibFolder");
            }

            if (content.HasProperty("DesignTimeContentType"))
            {
                DesignTimeContentType = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeContentType");
            }

            if (content.HasProperty("EventName"))
            {
                EventName = (K2Field)content.GetPropertyAsPersistableObject("EventName");
            }
        }

        /// <summary>
        /// Runtime-only initialization data; it is not saved or cloned, and Dispose only clears the
        /// reference.
        /// </summary>
        DocumentsInitilzationArgs _initArgs;
        public DocumentsInitilzationArgs InitArgs
        {
            get { return _initArgs; }
            set { _initArgs = value; }
        }

        /// <summary>
        /// Only the K2Field values are disposed, and only when disposing is true. In both cases
        /// every reference is set to null before base.Dispose runs, including the credential cache,
        /// current item, init args and host service, which are released but not disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_designTimeSiteURL != null)
                    _designTimeSiteURL.Dispose();

                if (_destDesignTimeSiteURL != null)
                    _destDesignTimeSiteURL.Dispose();

                if (_designTimeDocLib != null)
                    _designTimeDocLib.Dispose();

                if (_destDesignTimeDocLib != null)
                    _destDesignTimeDocLib.Dispose();

                if (_designTimeDocLibFolder != null)
                    _designTimeDocLibFolder.Dispose();

                if (_designTimeContentType != null)
                    _designTimeContentType.Dispose();

                if (_eventName != null)
                    _eventName.Dispose();
            }

            _credCache = null;
            _currentItem = null;
            _designTimeSiteURL = null;
            _destDesignTimeSiteURL = null;
            _designTimeDocLib = null;
            _destDesignTimeDocLib = null;
            _designTimeDocLibFolder = null;
            _designTimeContentType = null;
            _eventName = null;
            _initArgs = null;
            _wizHostServ = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts from the base clone and copies the selections through the setters.
        /// SelectedAction, SubActionType and SelectedMetaDataItem are copied always and
        /// RunAdvancedMode only when true. Each non-empty K2Field is deep-cloned; a null or empty
        /// field leaves the clone's own value, which its getter fills lazily if null. CurrentItem,
        /// WizHostServ, CredCache and InitArgs are not copied by this method.
        /// </summary>
        public override T Clone<T>()
        {
            var cloned = base.Clone<DocumentWizardDefinition>();
            if (_runAdvancedMode)
            {
                cloned.RunAdvancedMode = _runAdvancedMode;
            }
            cloned.SelectedAction = _selectedAction;
            cloned.SubActionType = _subActionType;
            cloned.SelectedMetaDataItem = _selectedMetaDataItem;
            // For example, 7 is copied to the clone, while -1 leaves the clone's SelectedItemID as
            // the base clone set it.
            if (_selectedItemID != -1)
            {
                cloned.SelectedItemID = _selectedItemID;
            }
            if (!K2Field.IsNullOrEmpty(_designTimeSiteURL))
            {
                cloned.DesignTimeSiteURL = _designTimeSiteURL.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_destDesignTimeSiteURL))
            {
                cloned.DestDesignTimeSiteURL = _destDesignTimeSiteURL.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_designTimeDocLib))
            {
                cloned.DesignTimeDocLib = _designTimeDocLib.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_destDesignTimeDocLib))
            {
                cloned.DestDesignTimeDocLib = _destDesignTimeDocLib.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_designTimeDocLibFolder))
            {
                cloned.DesignTimeDocLibFolder = _designTimeDocLibFolder.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_designTimeContentType))
            {
                cloned.DesignTimeContentType = _designTimeContentType.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_eventName))
            {
                cloned.EventName = _eventName.Clone<K2Field>();
            }
            return cloned as T;
        }
    }
}
