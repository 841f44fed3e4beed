/*
 * Holds the design-time settings of a SharePoint sites-and-workspaces workflow event: an action
 * type, site values kept as K2Field objects, and a few flags and strings. Each K2Field property
 * creates an empty field on first read, so callers never get null, while the backing fields stay
 * null until then. OnLoad and OnSave move the values through ISerializationInfo by property name,
 * Clone copies them into a new instance, and ResetValuesForActionChange empties them in place. At
 * build time PrepareConfigurationForBuild turns the values into named entries of
 * Extender.Configuration, PrepareCodeFiles loads code files from disk once, and References lists
 * three assemblies by path or name.
 */
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint.SitesWorkspaces;

namespace SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces
{
    public class SitesEventItem : EventItem
    {
        /// <summary>
        /// K2Field backing fields are null until a property getter creates one, OnLoad reads one or
        /// Clone assigns one; OnSave, Clone, Dispose and ResetValuesForActionChange read the fields
        /// directly and so never force their creation.
        /// </summary>
        private K2Field _title;
        private K2Field _designTimeSiteURL;
        private K2Field _siteURL;
        private K2Field _description;
        private K2Field _webTemplate;
        private K2Field _webTemplateName;
        private K2Field _anonymousState;
        private K2Field _name;
        /// <summary>
        /// Navigation inheritance starts as true through InitializeFields and returns to true in
        /// ResetValuesForActionChange; unique permissions default to false and are reset to false
        /// there.
        /// </summary>
        private bool _useNavigationInheritance;
        private bool _useUniquePermissions;
        private K2Field _siteLogoDescription;
        private K2Field _siteLogoURL;
        private K2Field _syndicationEnabled;
        private K2Field _newServerRelativeURL;
        private K2Field _currentServerRelativeURL;
        private K2Field _processXmlField;
        /// <summary>
        /// At build time the ProcessFieldName configuration entry is taken from the first part of
        /// ProcessXmlField, not from this string.
        /// </summary>
        private string _processFieldName;
        private bool _processFieldEnabled;
        private ActionType _actionType;
        /// <summary>
        /// Saved only when non-empty and loaded only when present; build preparation takes the
        /// scope from ProcessXmlField's first part instead.
        /// </summary>
        private string _fieldScope;

        /// <summary>
        /// The Action type. 
        /// </summary>
        public ActionType ActionType
        {
            get { return _actionType; }
            // The setter passes the backing field by ref to OnNotifyPropertyChanged, as every
            // property in this class does.
            set { OnNotifyPropertyChanged("ActionType", ref _actionType, value); }
        }

        /// <summary>
        /// DesignTimeSiteURL
        /// </summary>
        public K2Field DesignTimeSiteURL
        {
            get
            {
                // Lazy creation goes through the property setter rather than the field, so
                // creating the default empty field also passes through OnNotifyPropertyChanged.
                if (_designTimeSiteURL == null)
                    DesignTimeSiteURL = new K2Field();
                return _designTimeSiteURL;
            }
            set { OnNotifyPropertyChanged("DesignTimeSiteURL", ref _designTimeSiteURL, value); }
        }

        /// <summary>
        /// The site URL
        /// </summary>
        public K2Field SiteURL
        {
            get
            {
                if (_siteURL == null)
                    SiteURL = new K2Field();
                return _siteURL;
            }
            set { OnNotifyPropertyChanged("SiteURL", ref _siteURL, value); }
        }

        /// <summary>
        /// The title of the site.
        /// </summary>
        public K2Field Title
        {
            get
            {
                if (_title == null)
                    Title = new K2Field();
                return _title;
            }
            set { OnNotifyPropertyChanged("Title", ref _title, value); }
        }

        /// <summary>
        /// The description for the site.
        /// </summary>
        public K2Field Description
        {
            get
            {
                if (_description == null)
                    Description = new K2Field();
                return _description;
            }
            set { OnNotifyPropertyChanged("Description", ref _description, value); }
        }

        /// <summary>
        /// The name/type of the web template.
        /// </summary>
        public K2Field WebTemplateName
        {
            get
            {
                if (_webTemplateName == null)
                    WebTemplateName = new K2Field();
                return _webTemplateName;
            }
            set { OnNotifyPropertyChanged("WebTemplateName", ref _webTemplateName, value); }
        }

        /// <summary>
        /// The web template lcid
        /// </summary>
        public K2Field WebTemplate
        {
            get
            {
                if (_webTemplate == null)
                    WebTemplate = new K2Field();
                return _webTemplate;
            }
            set { OnNotifyPropertyChanged("WebTemplate", ref _webTemplate, value); }
        }

        /// <summary>
        /// The anonymous state can be:
        /// None - users that do not have permissions to the site cannot access the site.
        /// 
        /// Entire - Everybody can access the entire site.
        /// 
        /// ListsItemsDocuments - Users who do not have permissions to the site can still access Lists, Items and Documents.
        /// 
        /// </summary>
        public K2Field AnonymousState
        {
            get
            {
                if (_anonymousState == null)
                    AnonymousState = new K2Field();
                return _anonymousState;
            }
            set { OnNotifyPropertyChanged("AnonymousState", ref _anonymousState, value); }
        }

        /// <summary>
        /// The Key or name of the site.
        /// </summary>
        public K2Field Name
        {
            get
            {
                // Unlike the getters above, this one and the K2Field getters below pass the event
                // item itself to the K2Field constructor.
                if (_name == null)
                    Name = new K2Field(this);
                return _name;
            }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        /// <summary>
        /// Whether to use navigation inheritance or not.
        /// </summary>
        public bool UseNavigationInheritance
        {
            get { return _useNavigationInheritance; }
            set { OnNotifyPropertyChanged("UseNavigationInheritance", ref _useNavigationInheritance, value); }
        }

        /// <summary>
        /// The site logo description.
        /// </summary>
        public K2Field SiteLogoDescription
        {
            get
            {
                if (_siteLogoDescription == null)
                    SiteLogoDescription = new K2Field(this);
                return _siteLogoDescription;
            }
            set { OnNotifyPropertyChanged("SiteLogoDescription", ref _siteLogoDescription, value); }
        }

        /// <summary>
        /// The site logo URL.
        /// </summary>
        public K2Field SiteLogoURL
        {
            get
            {
                if (_siteLogoURL == null)
                    SiteLogoURL = new K2Field(this);
                return _siteLogoURL;
            }
            set { OnNotifyPropertyChanged("SiteLogoURL", ref _siteLogoURL, value); }
        }

        /// <summary>
        /// Stored as a plain string, written by OnSave only when non-empty, and set to an empty
        /// string by ResetValuesForActionChange.
        /// </summary>
        public string ProcessFieldName
        {
            get { return _processFieldName; }
            set { OnNotifyPropertyChanged("ProcessFieldName", ref _processFieldName, value); }
        }

        /// <summary>
        /// Written on every save and passed to the build configuration as the ProcessFieldEnabled
        /// entry.
        /// </summary>
        public bool ProcessFieldEnabled
        {
            get { return _processFieldEnabled; }
            set { OnNotifyPropertyChanged("ProcessFieldEnabled", ref _processFieldEnabled, value); }
        }

        /// <summary>
        /// Held as a K2Field rather than a bool, so it is saved only when non-empty;
        /// PrepareConfigurationForBuild does not send it to the configuration.
        /// </summary>
        public K2Field SyndicationEnabled
        {
            get
            {
                if (_syndicationEnabled == null)
                    SyndicationEnabled = new K2Field(this);
                return _syndicationEnabled;
            }
            set { OnNotifyPropertyChanged("SyndicationEnabled", ref _syndicationEnabled, value); }
        }

        /// <summary>
        /// Sent to the build configuration under the same name, read through this getter so it is
        /// never null there.
        /// </summary>
        public K2Field NewServerRelativeURL
        {
            get
            {
                if (_newServerRelativeURL == null)
                    NewServerRelativeURL = new K2Field(this);
                return _newServerRelativeURL;
            }
            set { OnNotifyPropertyChanged("NewServerRelativeURL", ref _newServerRelativeURL, value); }
        }

        /// <summary>
        /// Saved on every OnSave and sent to the build configuration as its ToString text.
        /// </summary>
        public bool UseUniquePermissions
        {
            get { return _useUniquePermissions; }
            set { OnNotifyPropertyChanged("UseUniquePermissions", ref _useUniquePermissions, value); }
        }


        /// <summary>
        /// Only the first part of this field is read at build time; a DataFieldPart or XmlFieldPart
        /// there supplies the field scope, the field name and, for XML, the XPath.
        /// </summary>
        public K2Field ProcessXmlField
        {
            get
            {
                if (_processXmlField == null)
                    ProcessXmlField = new K2Field(this);
                return _processXmlField;
            }
            set { OnNotifyPropertyChanged("ProcessXmlField", ref _processXmlField, value); }
        }

        public string FieldScope
        {
            get { return _fieldScope; }
            set { OnNotifyPropertyChanged("FieldScope", ref _fieldScope, value); }
        }


        public SitesEventItem()
        {
            // The extender must exist before build preparation, which writes into
            // Extender.Configuration and Extender.CodeFiles.
            Extender = new WindowsWorkflowExtender();
            // Runs after the extender is set so that UseNavigationInheritance starts as true for a
            // new item.
            InitializeFields();
        }

        /// <summary>
        /// This method is used for reading the custom properites of the extended events.
        /// </summary>
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            // Base state is loaded first; each property below is assigned only when its name is
            // present, so a missing key keeps the value the instance already had, for example
            // UseNavigationInheritance stays true.
            base.OnLoad(content);
            if (content.HasProperty("ActionType"))
            {
                // Assignments go through the property setters, so loading raises the same change
                // notifications as an edit would.
                ActionType =
                    (ActionType)(content.GetPropertyAsEnum("ActionType", typeof(ActionType)));
            }
            if (content.HasProperty("DesignTimeSiteURL"))
                DesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteURL");
            if (content.HasProperty("SiteURL"))
                SiteURL = (K2Field)content.GetPropertyAsPersistableObject("SiteURL");
            if (content.HasProperty("Title"))
                Title = (K2Field)content.GetPropertyAsPersistableObject("Title");
            if (content.HasProperty("Description"))
                Description = (K2Field)content.GetPropertyAsPersistableObject("Description");
            if (content.HasProperty("WebTemplate"))
                WebTemplate = (K2Field)content.GetPropertyAsPersistableObject("WebTemplate");
            if (content.HasProperty("WebTemplateName"))
                WebTemplateName = (K2Field)content.GetPropertyAsPersistableObject("WebTemplateName");

            if (content.HasProperty("AnonymousState"))
                AnonymousState = (K2Field)content.GetPropertyAsPersistableObject("AnonymousState");
            // Persistable objects are cast to K2Field; a stored value of another type makes the
            // cast throw InvalidCastException, while a null passes through.
            if (content.HasProperty("Name"))
                Name = (K2Field)content.GetPropertyAsPersistableObject("Name");
            if (content.HasProperty("UseNavigationInheritance"))
                UseNavigationInheritance = content.GetPropertyAsBoolean("UseNavigationInheritance");
            if (content.HasProperty("UseUniquePermissions"))
                UseUniquePermissions = content.GetPropertyAsBoolean("UseUniquePermissions");
            if (content.HasProperty("SiteLogoDescription"))
                SiteLogoDescription = (K2Field)content.GetPropertyAsPersistableObject("SiteLogoDescription");
            if (content.HasProperty("SiteLogoURL"))
                SiteLogoURL = (K2Field)content.GetPropertyAsPersistableObject("SiteLogoURL");
            if (content.HasProperty("SyndicationEnabled"))
                SyndicationEnabled = (K2Field)content.GetPropertyAsPersistableObject("SyndicationEnabled");
            if (content.HasProperty("NewServerRelativeURL"))
                NewServerRelativeURL = (K2Field)content.GetPropertyAsPersistableObject("NewServerRelativeURL");
            if (content.HasProperty("ProcessXmlField"))
                ProcessXmlField = (K2Field)content.GetPropertyAsPersistableObject("ProcessXmlField");
            // Plain strings and booleans are read with typed getters rather than as persistable
            // objects.
            if (content.HasProperty("ProcessFieldName"))
                ProcessFieldName = content.GetPropertyAsString("ProcessFieldName");
            if (content.HasProperty("ProcessFieldEnabled"))
                ProcessFieldEnabled = content.GetPropertyAsBoolean("ProcessFieldEnabled");
            if (content.HasProperty("FieldScope"))
                FieldScope = content.GetPropertyAsString("FieldScope");
        }

        /// <summary>
        /// This method is used for saving the custom properites of the extended events.
        /// </summary>
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            // ActionType and the three booleans are written every time; K2Field and string values
            // are written only when non-empty, so an empty field leaves no key and a later OnLoad
            // leaves that property as it was.
            base.OnSave(content);
            content.SetProperty("ActionType", _actionType);
            if (!K2Field.IsNullOrEmpty(_designTimeSiteURL))
                content.SetProperty("DesignTimeSiteURL", _designTimeSiteURL);
            if (!K2Field.IsNullOrEmpty(_siteURL))
                content.SetProperty("SiteURL", _siteURL);
            if (!K2Field.IsNullOrEmpty(_title))
                content.SetProperty("Title", _title);
            if (!K2Field.IsNullOrEmpty(_description))
                content.SetProperty("Description", _description);
            if (!K2Field.IsNullOrEmpty(_webTemplate))
                content.SetProperty("WebTemplate", _webTemplate);
            if (!K2Field.IsNullOrEmpty(_webTemplateName))
                content.SetProperty("WebTemplateName", _webTemplateName);
            if (!K2Field.IsNullOrEmpty(_anonymousState))
                content.SetProperty("AnonymousState", _anonymousState);
            if (!K2Field.IsNullOrEmpty(_name))
                content.SetProperty("Name", _name);

            // Because these are always written, a saved false for navigation inheritance survives
            // a reload instead of falling back to the default true.
            content.SetProperty("UseNavigationInheritance", _useNavigationInheritance);
            content.SetProperty("UseUniquePermissions", _useUniquePermissions);
            if (!K2Field.IsNullOrEmpty(_siteLogoDescription))
                content.SetProperty("SiteLogoDescription", _siteLogoDescription);
            if (!K2Field.IsNullOrEmpty(_siteLogoURL))
                content.SetProperty("SiteLogoURL", _siteLogoURL);
            if (!K2Field.IsNullOrEmpty(_syndicationEnabled))
                content.SetProperty("SyndicationEnabled", _syndicationEnabled);
            if (!K2Field.IsNullOrEmpty(_newServerRelativeURL))
                content.SetProperty("NewServerRelativeURL", _newServerRelativeURL);
            if (!K2Field.IsNullOrEmpty(_processXmlField))
                content.SetProperty("ProcessXmlField", _processXmlField);

            if (!string.IsNullOrEmpty(_processFieldName))
                content.SetProperty("ProcessFieldName", _processFieldName);

            content.SetProperty("ProcessFieldEnabled", _processFieldEnabled);

            if (!string.IsNullOrEmpty(_fieldScope))
                content.SetProperty("FieldScope", _fieldScope);
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns>A generic cloned object</returns>
        public override T Clone<T>()
        {
            // The base clone is taken first, then this class's values are copied over; each
            // non-empty K2Field copied here is given its own Clone<K2Field>() result rather than
            // the source instance.
            SitesEventItem eventItem = base.Clone<SitesEventItem>();
            // Value-type settings are copied directly through the setters.
            eventItem.ActionType = _actionType;
            if (!K2Field.IsNullOrEmpty(_designTimeSiteURL))
                eventItem.DesignTimeSiteURL = _designTimeSiteURL.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_anonymousState))
                eventItem.AnonymousState = _anonymousState.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_description))
                eventItem.Description = _description.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_name))
                eventItem.Name = _name.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_siteURL))
                eventItem.SiteURL = _siteURL.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_title))
                eventItem.Title = _title.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_newServerRelativeURL))
                eventItem.NewServerRelativeURL = _newServerRelativeURL.Clone<K2Field>();

            eventItem.UseUniquePermissions = _useUniquePermissions;
            eventItem.UseNavigationInheritance = _useNavigationInheritance;
            if (!K2Field.IsNullOrEmpty(_webTemplate))
                eventItem.WebTemplate = _webTemplate.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_webTemplateName))
                eventItem.WebTemplateName = _webTemplateName.Clone<K2Field>();
            eventItem.ProcessFieldEnabled = _processFieldEnabled;
            if (!K2Field.IsNullOrEmpty(_processXmlField))
                eventItem.ProcessXmlField = _processXmlField.Clone<K2Field>();

            if (!string.IsNullOrEmpty(_fieldScope))
                eventItem.FieldScope = _fieldScope;

            // The as cast returns null when T is not compatible with SitesEventItem.
            return eventItem as T;
        }

        protected override void Dispose(bool disposing)
        {
            // Owned K2Field objects are disposed only on an explicit dispose; the references are
            // cleared in either case before the base class disposes.
            if (disposing)
            {
                if (_title != null)
                    _title.Dispose();
                if (_designTimeSiteURL != null)
                    _designTimeSiteURL.Dispose();
                if (_siteURL != null)
                    _siteURL.Dispose();
                if (_description != null)
                    _description.Dispose();
                if (_webTemplate != null)
                    _webTemplate.Dispose();
                if (_webTemplateName != null)
                    _webTemplateName.Dispose();
                if (_anonymousState != null)
                    _anonymousState.Dispose();
                if (_name != null)
                    _name.Dispose();
                if (_siteLogoDescription != null)
                    _siteLogoDescription.Dispose();
                if (_siteLogoURL != null)
                    _siteLogoURL.Dispose();
                if (_syndicationEnabled != null)
                    _syndicationEnabled.Dispose();
                if (_newServerRelativeURL != null)
                    _newServerRelativeURL.Dispose();
                if (_currentServerRelativeURL != null)
                    _currentServerRelativeURL.Dispose();
                if (_processXmlField != null)
                    _processXmlField.Dispose();
            }
            // After this, a read through any K2Field property creates a fresh empty field, since
            // the getters only test for null.
            _title = null;
            _designTimeSiteURL = null;
            _siteURL = null;
            _description = null;
            _webTemplate = null;
            _webTemplateName = null;
            _anonymousState = null;
            _name = null;
            _siteLogoDescription = null;
            _siteLogoURL = null;
            _syndicationEnabled = null;
            _newServerRelativeURL = null;
            _currentServerRelativeURL = null;
            _processXmlField = null;
            _processFieldName = null;
            _fieldScope = null;
            base.Dispose(disposing);
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // ActionType and the two booleans below are stored as ValueTypePart text via ToString,
            // so true becomes "True".
            Extender.Configuration["ActionType"] = new K2Field(new ValueTypePart(_actionType.ToString()));
            // These read through the properties, so a value that was never set arrives as a
            // freshly created empty K2Field, never null.
            Extender.Configuration["SiteURL"] = SiteURL;
            Extender.Configuration["NewServerRelativeURL"] = NewServerRelativeURL;
            Extender.Configuration["Title"] = Title;
            Extender.Configuration["Description"] = Description;
            // The WebTemplate configuration entry receives the WebTemplateName field, not the
            // WebTemplate field.
            Extender.Configuration["WebTemplate"] = WebTemplateName;
            Extender.Configuration["UseUniquePermissions"] =
                new K2Field(new ValueTypePart(_useUniquePermissions.ToString()));
            Extender.Configuration["UseNavigationInheritance"] =
                new K2Field(new ValueTypePart(_useNavigationInheritance.ToString()));
            // Defaults are written first: empty process field name and XPath, and ActivityInstance
            // scope; they remain when ProcessXmlField has no parts or its first part is neither a
            // DataFieldPart nor an XmlFieldPart.
            Extender.Configuration["ProcessFieldName"] = new K2Field(new ValueTypePart(string.Empty));
            Extender.Configuration["ProcessFieldXPath"] = new K2Field(new ValueTypePart(string.Empty));
            Extender.Configuration["FieldScope"] = new K2Field(new ValueTypePart(K2FieldScopeTypes.ActivityInstance.ToString()));

            // Reading ProcessXmlField through its property creates it if needed, so the field
            // itself is never null here.
            if (ProcessXmlField.Parts.Count > 0)
            {
                // Example: a DataFieldPart with its Scope and DataFieldName replaces FieldScope
                // and ProcessFieldName, while ProcessFieldXPath keeps its empty default.
                if (ProcessXmlField.Parts[0] is DataFieldPart)
                {
                    DataFieldPart part = (DataFieldPart)ProcessXmlField.Parts[0];
                    Extender.Configuration["FieldScope"] = new K2Field(new ValueTypePart(part.Scope));
                    Extender.Configuration["ProcessFieldName"] = new K2Field(new ValueTypePart(part.DataFieldName));
                }
                else if (ProcessXmlField.Parts[0] is XmlFieldPart)
                {
                    // An XmlFieldPart overrides all three entries, adding its XPath to the scope
                    // and name.
                    XmlFieldPart part = (XmlFieldPart)ProcessXmlField.Parts[0];
                    Extender.Configuration["FieldScope"] = new K2Field(new ValueTypePart(part.Scope));
                    Extender.Configuration["ProcessFieldName"] = new K2Field(new ValueTypePart(part.XmlFieldName));
                    Extender.Configuration["ProcessFieldXPath"] = new K2Field(new ValueTypePart(part.XPath));
                }
            }
            // Unlike the other flags, this passes the bool itself to ValueTypePart instead of its
            // text.
            Extender.Configuration["ProcessFieldEnabled"] =
                new K2Field(new ValueTypePart(_processFieldEnabled));

            // The connection string entry wraps an artifact library part built from DesignHelper's
            // SmartObject environment field in ConfigSettingFactory.CreateField<string>.
            Extender.Configuration["SmartObjectServerConnectionString"] =
                ConfigSettingFactory.CreateField<string>(new K2Field(
                    new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString())));
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
            // Runtime Client libraries
            if (Extender.Process != null)
            {
                // Code files are loaded from disk only when the extender belongs to a process and
                // has none yet, so repeated build preparation does not add them twice.
                if (Extender.CodeFiles.Count == 0)
                {
                    CodeFileResolver resolver =
                        new CodeFileResolver(Extender, "SitesAndWorkspaces.SitesEventItem\\EventItem");
                    foreach (CodeFile codeFile in resolver.GetCodeFilesFromDisk())
                        Extender.CodeFiles.Add(codeFile);
                }
            }
        }

        protected override string[] References
        {
            get
            {
                // A new array is built on every read: two assemblies combined with the
                // configuration folder path, and System.Web.Services.dll by file name only.
                List<string> references = new List<string>();
                references.Add(System.IO.Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,
                    "SourceCode.SharePoint.WebServices.Client.dll"));
                references.Add(System.IO.Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,
                    "SourceCode.Workflow.Common.dll"));
                references.Add("System.Web.Services.dll");
                return references.ToArray();
            }
        }

        private void InitializeFields()
        {
            // Navigation inheritance defaults to true; every other field keeps its language
            // default.
            _useNavigationInheritance = true;
        }

        /// <summary>
        /// Existing K2Field objects keep their identity and only lose their parts, null fields stay
        /// null, and flags return to their defaults; backing fields are written directly, so no
        /// change notification is raised, and ActionType and FieldScope are left as they are.
        /// </summary>
        public void ResetValuesForActionChange()
        {
            if (_designTimeSiteURL != null)
                _designTimeSiteURL.Parts.Clear();
            if (_siteURL != null)
                _siteURL.Parts.Clear();
            if (_title != null)
                _title.Parts.Clear();
            if (_description != null)
                _description.Parts.Clear();
            if (_webTemplateName != null)
                _webTemplateName.Parts.Clear();
            if (_webTemplate != null)
                _webTemplate.Parts.Clear();
            if (_anonymousState != null)
                _anonymousState.Parts.Clear();
            if (_name != null)
                _name.Parts.Clear();
            _useNavigationInheritance = true;
            if (_siteLogoDescription != null)
                _siteLogoDescription.Parts.Clear();
            if (_siteLogoURL != null)
                _siteLogoURL.Parts.Clear();

            // The name becomes an empty string rather than null; OnSave skips both alike.
            _processFieldName = string.Empty;
            _processFieldEnabled = false;
            if (_syndicationEnabled != null)
                _syndicationEnabled.Parts.Clear();
            if (_newServerRelativeURL != null)
                _newServerRelativeURL.Parts.Clear();
            _useUniquePermissions = false;
            if (_processXmlField != null)
                _processXmlField.Parts.Clear();
        }
    }
}
