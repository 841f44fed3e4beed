/*
 * Holds the settings of a publishing-server wizard step as ten K2Field values, six for a source
 * site, list, folder, content type, page and list item and four for a destination site, list,
 * folder and page, plus a configured flag and a wizard mode. Both constructors give every field a
 * fresh blank K2Field owned by this object. OnSave writes the two flags every time but writes a
 * field only when it holds something, and OnLoad reads back only the keys it finds, so a field
 * that was empty when saved comes back as the constructor's blank instance. Clone copies the
 * configured flag and each non-empty field into the copy the base class makes. Dispose releases
 * the fields and clears them, and each K2Field getter puts a blank field back if its backing value
 * is null.
 */
namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    using SourceCode.Framework;
    using SourceCode.EnvironmentSettings.Client;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.SharePoint.Publishing;
    using SourceCode.Workflow.ItemReferences.SmartObjectItem;
    using SourceCode.HostClientAPI;

    /// <summary>
    /// Wizard definition whose state is the ten source and destination fields below; persistence,
    /// cloning and disposal are all written out field by field, so a new field has to be added to
    /// every one of those methods as well as to both constructors.
    /// </summary>
    [SourceCode.Framework.Design.K2Image(typeof(PublishingServerImage))]
    public class PublishingServerEventWizardDefinition : WizardDefinition
    {
        #region Member Variables

        /// <summary>
        /// Not written by OnSave, not read by OnLoad and not set by Clone, so this flag lasts only
        /// as long as this instance.
        /// </summary>
        private bool _bIsWizardSelectionUpdated;
        /// <summary>
        /// Written on every save and copied by Clone, so it survives a save/load round trip and a
        /// copy.
        /// </summary>
        private bool _bIsWizardConfigured = false;

		/// <summary>
		/// Starts as the enum's default, the member whose value is zero, and stays that way unless
		/// OnLoad finds a WizardMode key or the property is set.
		/// </summary>
		private SourceCode.Framework.WizardModes _wizardMode = default(SourceCode.Framework.WizardModes);

        /// <summary>
        /// The six source-side fields; each is owned by this definition because it is built with
        /// this as its parent.
        /// </summary>
        private SourceCode.Workflow.Authoring.K2Field _sharePointSite;
        private SourceCode.Workflow.Authoring.K2Field _sharePointList;
        private SourceCode.Workflow.Authoring.K2Field _sharePointFolder;
        private SourceCode.Workflow.Authoring.K2Field _sharePointContentType;
        private SourceCode.Workflow.Authoring.K2Field _sharePointPage;
        private SourceCode.Workflow.Authoring.K2Field _sharePointListItem;
        /// <summary>
        /// The four destination-side fields, handled in exactly the same way as the source ones in
        /// every method below.
        /// </summary>
        private SourceCode.Workflow.Authoring.K2Field _destinationSharePointSite;
        private SourceCode.Workflow.Authoring.K2Field _destinationSharePointList;
        private SourceCode.Workflow.Authoring.K2Field _destinationSharePointFolder;
        private SourceCode.Workflow.Authoring.K2Field _destinationSharePointPage;

        #endregion

        #region Constructors

        /// <summary>
        /// Calls the base constructor first and then builds the ten blank fields, so a new
        /// definition never starts with a null field.
        /// </summary>
        public PublishingServerEventWizardDefinition() : base()
        {
            SharePointSite = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointList = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointFolder = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointContentType = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointPage = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointListItem = new SourceCode.Workflow.Authoring.K2Field(this);

            DestinationSharePointSite = new SourceCode.Workflow.Authoring.K2Field(this);
            DestinationSharePointList = new SourceCode.Workflow.Authoring.K2Field(this);
            DestinationSharePointFolder = new SourceCode.Workflow.Authoring.K2Field(this);
            DestinationSharePointPage = new SourceCode.Workflow.Authoring.K2Field(this);
        }

        /// <summary>
        /// Same field setup as the parameterless constructor, but the registered wizard element
        /// goes to the base class; the two bodies must stay in step when a field is added.
        /// </summary>
        public PublishingServerEventWizardDefinition(SourceCode.Configuration.WizardElement registeredWizard) : base(registeredWizard)
        {
            SharePointSite = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointList = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointFolder = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointContentType = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointPage = new SourceCode.Workflow.Authoring.K2Field(this);
            SharePointListItem = new SourceCode.Workflow.Authoring.K2Field(this);

            DestinationSharePointSite = new SourceCode.Workflow.Authoring.K2Field(this);
            DestinationSharePointList = new SourceCode.Workflow.Authoring.K2Field(this);
            DestinationSharePointFolder = new SourceCode.Workflow.Authoring.K2Field(this);
            DestinationSharePointPage = new SourceCode.Workflow.Authoring.K2Field(this);
        }

        #endregion

        #region PersistableContainerObject Overrides

        /// <summary>
        /// Restores base state first, then each value only if its key exists; a missing key leaves
        /// the current value, usually the constructor's blank field. For example, if only
        /// SharePointSite was non-empty at save time, only that key is read back and the other nine
        /// keep their blank instances.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("WizardMode"))
            {
                // GetPropertyAsEnum takes the enum type and returns an untyped value, hence the
                // cast back to WizardModes.
                _wizardMode = (SourceCode.Framework.WizardModes)content.GetPropertyAsEnum("WizardMode", typeof(SourceCode.Framework.WizardModes));
            }

            if (content.HasProperty("IsWizardConfigured"))
            {
                _bIsWizardConfigured = content.GetPropertyAsBoolean("IsWizardConfigured");
            }

            if (content.HasProperty("SharePointSite"))
            {
                // Assigning through the property rather than the backing field sends the loaded
                // value through OnNotifyPropertyChanged, the same path as any other assignment.
                SharePointSite = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("SharePointSite");
            }

            if (content.HasProperty("SharePointList"))
            {
                SharePointList = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("SharePointList");
            }

            if (content.HasProperty("SharePointFolder"))
            {
                SharePointFolder = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("SharePointFolder");
            }

            if (content.HasProperty("SharePointContentType"))
            {
                SharePointContentType = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("SharePointContentType");
            }

            if (content.HasProperty("SharePointPage"))
            {
                SharePointPage = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("SharePointPage");
            }

            if (content.HasProperty("SharePointListItem"))
            {
                SharePointListItem = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("SharePointListItem");
            }

            if (content.HasProperty("DestinationSharePointSite"))
            {
                DestinationSharePointSite = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("DestinationSharePointSite");
            }

            if (content.HasProperty("DestinationSharePointList"))
            {
                DestinationSharePointList = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("DestinationSharePointList");
            }

            if (content.HasProperty("DestinationSharePointFolder"))
            {
                DestinationSharePointFolder = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("DestinationSharePointFolder");
            }

            if (content.HasProperty("DestinationSharePointPage"))
            {
                DestinationSharePointPage = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("DestinationSharePointPage");
            }
        }

        /// <summary>
        /// Writes base state first, then this class's values under the same key names that OnLoad
        /// reads.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Both flags are written unconditionally, unlike the fields below, so a reload always
            // finds these two keys.
            content.SetProperty("IsWizardConfigured", this.IsWizardConfigured);
            content.SetProperty("WizardMode", this.WizardMode);

            // K2Field.IsNullOrEmpty skips null and empty fields, and testing the backing field
            // directly means saving never triggers the getter's lazy creation.
            if (!K2Field.IsNullOrEmpty(_sharePointSite))
            {
                content.SetProperty("SharePointSite", _sharePointSite);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointList))
            {
                content.SetProperty("SharePointList", _sharePointList);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointFolder))
            {
                content.SetProperty("SharePointFolder", _sharePointFolder);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointContentType))
            {
                content.SetProperty("SharePointContentType", _sharePointContentType);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointPage))
            {
                content.SetProperty("SharePointPage", _sharePointPage);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointListItem))
            {
                content.SetProperty("SharePointListItem", _sharePointListItem);
            }

            if (!K2Field.IsNullOrEmpty(_destinationSharePointSite))
            {
                content.SetProperty("DestinationSharePointSite", _destinationSharePointSite);
            }

            if (!K2Field.IsNullOrEmpty(_destinationSharePointList))
            {
                content.SetProperty("DestinationSharePointList", _destinationSharePointList);
            }

            if (!K2Field.IsNullOrEmpty(_destinationSharePointFolder))
            {
                content.SetProperty("DestinationSharePointFolder", _destinationSharePointFolder);
            }

            if (!K2Field.IsNullOrEmpty(_destinationSharePointPage))
            {
                content.SetProperty("DestinationSharePointPage", _destinationSharePointPage);
            }
        }

        /// <summary>
        /// Lets the base class make the copy typed as this class, then sets this class's own state
        /// on it; the final "as T" yields null if T is not compatible with this type.
        /// </summary>
        public override T Clone<T>()
        {
            PublishingServerEventWizardDefinition wizDefn = base.Clone<PublishingServerEventWizardDefinition>();

            // Of the three pieces of state, this method sets only the configured flag; it does not
            // assign WizardMode or the selection flag.
            wizDefn.IsWizardConfigured = this._bIsWizardConfigured;

            // A non-empty field is deep-copied with Clone<K2Field>, so the copy and the original
            // do not share field instances; an empty field leaves the copy with whatever
            // base.Clone gave it.
            if (!K2Field.IsNullOrEmpty(_sharePointSite))
            {
                wizDefn.SharePointSite = _sharePointSite.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_sharePointList))
            {
                wizDefn.SharePointList = _sharePointList.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_sharePointFolder))
            {
                wizDefn.SharePointFolder = _sharePointFolder.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_sharePointContentType))
            {
                wizDefn.SharePointContentType = _sharePointContentType.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_sharePointPage))
            {
                wizDefn.SharePointPage = _sharePointPage.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_sharePointListItem))
            {
                wizDefn.SharePointListItem = _sharePointListItem.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_destinationSharePointSite))
            {
                wizDefn.DestinationSharePointSite = _destinationSharePointSite.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_destinationSharePointList))
            {
                wizDefn.DestinationSharePointList = _destinationSharePointList.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_destinationSharePointFolder))
            {
                wizDefn.DestinationSharePointFolder = _destinationSharePointFolder.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_destinationSharePointPage))
            {
                wizDefn.DestinationSharePointPage = _destinationSharePointPage.Clone<K2Field>();
            }

            return wizDefn as T;
        }

        /// <summary>
        /// When disposing is true the owned fields are released first; whatever the value of
        /// disposing, all references are then cleared and base.Dispose runs last, after this
        /// class's own teardown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_sharePointSite != null)
                {
                    _sharePointSite.Dispose();
                }

                if (_sharePointList != null)
                {
                    _sharePointList.Dispose();
                }

                if (_sharePointFolder != null)
                {
                    _sharePointFolder.Dispose();
                }

                if (_sharePointContentType != null)
                {
                    _sharePointContentType = null;
                }

                if (_sharePointPage != null)
                {
                    _sharePointPage.Dispose();
                }

                if (_sharePointListItem != null)
                {
                    _sharePointListItem.Dispose();
                }

                if (_destinationSharePointSite != null)
                {
                    _destinationSharePointSite.Dispose();
                }

                if (_destinationSharePointList != null)
                {
                    _destinationSharePointList.Dispose();
                }

                if (_destinationSharePointFolder != null)
                {
                    _destinationSharePointFolder.Dispose();
                }

                if (_destinationSharePointPage != null)
                {
                    _destinationSharePointPage.Dispose();
                }
            }

            // Clearing runs for both disposing values; a later call to a K2Field getter will then
            // create a new blank field rather than return null.
            _sharePointSite = null;
            _sharePointList = null;
            _sharePointFolder = null;
            _sharePointContentType = null;
            _sharePointPage = null;
            _sharePointListItem = null;

            _destinationSharePointSite = null;
            _destinationSharePointList = null;
            _destinationSharePointFolder = null;
            _destinationSharePointPage = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter passes the backing field by ref to OnNotifyPropertyChanged together with the
        /// property name that OnSave and OnLoad use as the key.
        /// </summary>
        public bool IsWizardConfigured
        {
            get { return this._bIsWizardConfigured; }
            set { this.OnNotifyPropertyChanged<bool>("IsWizardConfigured", ref _bIsWizardConfigured, value); }
        }

        public SourceCode.Framework.WizardModes WizardMode
        {
            get { return this._wizardMode; }
            set { this.OnNotifyPropertyChanged<SourceCode.Framework.WizardModes>("WizardMode", ref _wizardMode, value); }
        }

        /// <summary>
        /// A plain property with no change notification, unlike the others in this class.
        /// </summary>
        public bool IsWizardSelectionUpdated
        {
          get { return this._bIsWizardSelectionUpdated; }
          set { this._bIsWizardSelectionUpdated = value; }
        }

        /// <summary>
        /// Lazy getter: if the backing field is null, for instance after Dispose, it builds a blank
        /// field owned by this object and stores it through the setter before returning the backing
        /// field. The nine getters below follow the same pattern.
        /// </summary>
        public SourceCode.Workflow.Authoring.K2Field SharePointSite
        {
            get
            {
                if (_sharePointSite == null)
                {
                    SharePointSite = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _sharePointSite;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("SharePointSite", ref _sharePointSite, value); }
        }

        public SourceCode.Workflow.Authoring.K2Field SharePointList
        {
            get
            {
                if (_sharePointList == null)
                {
                    SharePointList = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _sharePointList;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("SharePointList", ref _sharePointList, value); }
        }

        public SourceCode.Workflow.Authoring.K2Field SharePointFolder
        {
            get
            {
                if (_sharePointFolder == null)
                {
                    SharePointFolder = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _sharePointFolder;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("SharePointFolder", ref _sharePointFolder, value); }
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

        public SourceCode.Workflow.Authoring.K2Field SharePointPage
        {
            get
            {
                if (_sharePointPage == null)
                {
                    SharePointPage = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _sharePointPage;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("SharePointPage", ref _sharePointPage, value); }
        }

        public SourceCode.Workflow.Authoring.K2Field SharePointListItem
        {
            get
            {
                if (_sharePointListItem == null)
                {
                    SharePointListItem = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _sharePointListItem;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("SharePointListItem", ref _sharePointListItem, value); }
        }

        /// <summary>
        /// The destination getters repeat the lazy-creation pattern of the source ones.
        /// </summary>
        public SourceCode.Workflow.Authoring.K2Field DestinationSharePointSite
        {
            get
            {
                if (_destinationSharePointSite == null)
                {
                    DestinationSharePointSite = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _destinationSharePointSite;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("DestinationSharePointSite", ref _destinationSharePointSite, value); }
        }

        public SourceCode.Workflow.Authoring.K2Field DestinationSharePointList
        {
            get
            {
                if (_destinationSharePointList == null)
                {
                    DestinationSharePointList = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _destinationSharePointList;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("DestinationSharePointList", ref _destinationSharePointList, value); }
        }

        public SourceCode.Workflow.Authoring.K2Field DestinationSharePointFolder
        {
            get
            {
                if (_destinationSharePointFolder == null)
                {
                    DestinationSharePointFolder = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _destinationSharePointFolder;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("DestinationSharePointFolder", ref _destinationSharePointFolder, value); }
        }

        public SourceCode.Workflow.Authoring.K2Field DestinationSharePointPage
        {
            get
            {
                if (_destinationSharePointPage == null)
                {
                    DestinationSharePointPage = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _destinationSharePointPage;
            }

            set { this.OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("DestinationSharePointPage", ref _destinationSharePointPage, value); }
        }

        #endregion
    }
}
