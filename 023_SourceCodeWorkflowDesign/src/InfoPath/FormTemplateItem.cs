/*
 * Holds the settings for one XSN form template inside an InfoPathProcessPropertyWizardDefinition:
 * where the template lives, where it is deployed, display flags, saved smart object methods and
 * task action controls. OnLoad and OnSave persist the settings, writing most of them only when
 * they differ from the defaults that InitializeProperties sets. InitializeXsn builds a
 * WorkflowFormTemplateEditor from a FormTemplateObject snapshot of this item and keeps it in
 * _formTemplate. Members such as Name, FileName, CurrentSOMethods, RemoveInvalidTaskActionControls
 * and the XML field methods read the template through that editor, so it must be initialized
 * first. WorkflowEnableFormTemplate produces an XML field name, pushes the current settings back
 * into the XSN, and adds matching XML fields to the process and to every client event whose form
 * template Key matches this one. Key is the location name, a "|" and the trimmed path, and it
 * drives identity in IsStartProcess, CompareKey and GetOwners.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Design.InfoPath.Resources;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Authoring.Design;

using SourceCode.Framework;
using SourceCode.Framework.Design;

using SourceCode.EnvironmentSettings.Client;

using System.IO;

namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// Represents the settings for an InfoPath form.
    /// </summary>
    public class FormTemplateItem : PersistableContainerObject
    {
        #region Private data members.

        /// <summary>
        /// Not written by OnSave. Only the public CopyPropertiesTo overload carries it over, so
        /// Clone leaves it false on the copy.
        /// </summary>
        private bool _mustUpdate = false;
        /// <summary>
        /// Null until InitializeXsn or SetFormTemplateEditor assigns it. CopyPropertiesTo hands the
        /// same instance to the target, so a clone and its source share one editor.
        /// </summary>
        private WorkflowFormTemplateEditor _formTemplate;
        /// <summary>
        /// Not persisted. GetAsXml replaces a null value with an empty CredentialCache before
        /// building a FormTemplateObject from this item.
        /// </summary>
        private CredentialCache _credentials;

        /// <summary>
        /// Cached display name. OnLoad and SetName assign it without change notification, and the
        /// Name getter overwrites it from the open XSN whenever the two differ.
        /// </summary>
        private string _name;
        /// <summary>
        /// Selects which address fields HasValue checks, and forms the first half of Key.
        /// </summary>
        private FormTemplateLocations _location;
        private K2Field _path = null;
        private K2Field _spSiteUrl = null;
        private K2Field _formLibraryTitle = null;
        private K2Field _contentTypeName = null;

        private bool _addToProjectSystem = false;
        
        /// <summary>
        /// OnSave does not write this field. It stores a newly generated unique value instead, so
        /// the value read back after a save and load differs from the one held before the save.
        /// </summary>
        private string _deploymentFileVersion = "";
        /// <summary>
        /// Derived state with no public setter. It is true only when _deploymentLocation is
        /// ElsewhereOnServer, and it is recomputed by the DeploymentLocation setter and again in
        /// OnLoad.
        /// </summary>
        private bool _deployElsewhere = false;
        private FormTemplateLocations _deploymentLocation;
        private K2Field _deploymentPath = null;
        private K2Field _deploymentSPSiteUrl = null;
        private K2Field _deploymentFormLibraryTitle = null;
        private bool _deployBrowserEnable = false;
        private bool _addAsContentType = false;

        private bool _openAsWebPage = false;
        private bool _useTaskPane = false;

        private bool _showViewProcessFlowLink = false;
        private bool _showCachedFlow = false;

        /// <summary>
        /// Defaults to true. For that reason OnSave always writes it: if a false value were omitted
        /// like the other flags, it would load back as true.
        /// </summary>
        private bool _clearWorkflowActionsOnOpen = true;
        private bool _disableSubmitButton = false;

        /// <summary>
        /// Smart object methods saved with the item. InitializeXsn adds any method keys from the
        /// open template that are not already present here.
        /// </summary>
        private InfoPathSOMethodCollection _soMethods = null;
        
        /// <summary>
        /// Name of the XML field that this template adds to the process and to client event
        /// activities. CreateXmlFieldValue generates it on first need and it is reused afterwards.
        /// </summary>
        private string _xmlFieldName = "";

        /// <summary>
        /// Guid.Empty means unset, and OnSave omits it in that case.
        /// </summary>
        private Guid _startFormGuid = Guid.Empty;

        private PersistableObjectList<TaskActionControl> _taskActionControls = null;

        private string _defaultView = "";
        private string _relativePath = "";
        #endregion

        #region Constructors.

        /// <summary>
        /// Initializes a new instance of the FormTemplateItem class.
        /// </summary>
        public FormTemplateItem() : base()
        {
            // Container is not assigned here, unlike the other constructor, so AddEventHandlers
            // has no parent process to attach to unless the base constructor supplies one.
            InitializeProperties();
        }

        /// <summary>
        /// Initializes a new instance of the FormTemplateItem class.
        /// </summary>
        public FormTemplateItem(InfoPathProcessPropertyWizardDefinition parent) : base()
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            // The parent is set before InitializeProperties because AddEventHandlers reads
            // InfoPathProcessSettings.Process to subscribe to AnyItemRemoving. With the two steps
            // reversed, no subscription would be made.
            this.Container = parent;

            InitializeProperties();
        }
        #endregion

        #region Public properties.

        /// <summary>
        /// Gets or sets a reference to the InfoPathProcessPropertyWizardDefinition class that is using this object.
        /// </summary>
        public InfoPathProcessPropertyWizardDefinition InfoPathProcessSettings
        {
            // The as-cast yields null when the container is unset or of another type. Many members
            // below treat that null as having no parent and return empty or placeholder values.
            get { return this.Container as InfoPathProcessPropertyWizardDefinition; }

            set { this.Container = value; }
        }

        /// <summary>
        /// Gets or sets a boolean value which indicates whether the InfoPath process associations for the client events must be updated.
        /// This is not persisted.
        /// </summary>
        public bool MustUpdate
        {
            get { return _mustUpdate; }

            set { _mustUpdate = value; }
        }

        /// <summary>
        /// Gets a boolean value which indicates whether the form template point to a location or not, which can be used for deployment.
        /// </summary>
        public bool HasValue
        {
            get
            {
                // Worked cases: FileSystem and ProjectSystem need only a valid Path. SharePoint
                // needs a valid site URL, library title and content type name. Any other location,
                // ElsewhereOnServer included, yields false. Reading Path for ProjectSystem can
                // rewrite it first through the Path getter.
                switch (this.Location)
                {
                    case FormTemplateLocations.FileSystem:
                        {
                            if (!HasValidValue(this.Path)) return false;
                        }
                        break;

                    case FormTemplateLocations.SharePoint:
                        {
                            if (!HasValidValue(this.SPSiteUrl)) return false;

                            if (!HasValidValue(this.FormLibraryTitle)) return false;

                            if (!HasValidValue(this.ContentTypeName)) return false;
                        }
                        break;

                    case FormTemplateLocations.ProjectSystem:
                        {
                            if (!HasValidValue(this.Path)) return false;
                        }
                        break;

                    default: return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a boolean value which indicates whether the form template is the start process.
        /// </summary>
        public bool IsStartProcess
        {
            get
            {
                // Without a parent or a start form nothing can match, so the result is false
                // rather than an exception.
                if (this.InfoPathProcessSettings == null || this.InfoPathProcessSettings.StartFormTemplate == null) return false;

                // The comparison is by key rather than by reference, so a different instance with
                // the same location and path (case-insensitively) also counts as the start form.
                if (FormTemplateItem.CompareKey(this.InfoPathProcessSettings.StartFormTemplate, this) == 0)
                {
                    return true;
                }

                return false;
            }
        }

        public string Name
        {
            get
            {
                // While the template is open the cache is refreshed from the XSN. When it is
                // closed, the last loaded or set name is returned, which can be an empty string.
                if (this.TheNameChanged)
                {
                    _name = _formTemplate.Xsn.Name;
                }

                return _name;
            }
        }

        public FormTemplateLocations Location
        {
            get { return _location; }

            set { OnNotifyPropertyChanged("Location", ref _location, value); }
        }

        public K2Field Path
        {
            get
            {
                // For ProjectSystem items the stored value is resolved through the project to the
                // project file's full name. If that name differs from the stored text, Path is
                // replaced by a new single-value field that holds the full name. The replacement
                // goes through the setter, so a property change is raised during a read.
                string fullPath = string.Empty;

                if (this.Location == FormTemplateLocations.ProjectSystem && _path != null)
                {
                    fullPath = GetProjectSystemFullName(_path.DesignTimeValue);
                }

                // An empty fullPath covers every case where the project, folder or file cannot be
                // resolved; the stored field is then returned unchanged.
                if (!string.IsNullOrEmpty(fullPath) && _path.DesignTimeValue != fullPath)
                {
                    this.Path = new K2Field(new K2FieldPart[] { new ValueTypePart(fullPath) });
                }

                return _path;
            }

            set { OnNotifyPropertyChanged("Path", ref _path, value); }
        }

        public K2Field SPSiteUrl
        {
            get
            {
                // Lazily creates an empty field through the setter, so this getter never returns
                // null. The other lazily created K2Field properties below follow the same pattern.
                if (_spSiteUrl == null)
                {
                    this.SPSiteUrl = new K2Field();
                }

                return _spSiteUrl;
            }

            set { OnNotifyPropertyChanged("SPSiteUrl", ref _spSiteUrl, value); }
        }

        public string SPSiteUrlDescription
        {
            get
            {
                // Maps a null Text to an empty string so that UI bindings always receive a string.
                return this.SPSiteUrl.Text == null ? "" : this.SPSiteUrl.Text;
            }
        }

        public K2Field FormLibraryTitle
        {
            get
            {
                if (_formLibraryTitle == null)
                {
                    this.FormLibraryTitle = new K2Field();
                }

                return _formLibraryTitle;
            }

            set { OnNotifyPropertyChanged("FormLibraryTitle", ref _formLibraryTitle, value); }
        }

        public K2Field ContentTypeName
        {
            get
            {
                if (_contentTypeName == null)
                {
                    this.ContentTypeName = new K2Field();
                }

                return _contentTypeName;
            }

            set { OnNotifyPropertyChanged("ContentTypeName", ref _contentTypeName, value); }
        }

        private string RelativePath
        {
            get { return _relativePath; }
            set { OnNotifyPropertyChanged("RelativePath", ref _relativePath, value); }
        }

        public string FileName
        {
            get
            {
                // Returns empty while no XSN is open, instead of reading through a null editor.
                if (!this.HasOpenXsn)
                {
                    return string.Empty;
                }

                return _formTemplate.Xsn.FileName;
            }
        }

        public bool BrowserEnable
        {
            // Read from the open template, not persisted, and false whenever the XSN is closed.
            get { return (this.HasOpenXsn && this.Xsn.Location.BrowserEnable); }
        }

        public string DeploymentFileVersion
        {
            get { return _deploymentFileVersion; }
            set { OnNotifyPropertyChanged("DeploymentFileVersion", ref _deploymentFileVersion, value); }
        }

        public bool DeployElsewhere
        {
            // Read-only: it changes only as a side effect of setting DeploymentLocation.
            get { return _deployElsewhere; }
        }

        public FormTemplateLocations DeploymentLocation
        {
            get { return _deploymentLocation; }

            set
            {
                // Assigned directly, so unlike the other setters no property change notification
                // is raised for this value.
                _deploymentLocation = value;
                // Keeps the derived _deployElsewhere flag consistent with the location.
                _deployElsewhere = value.Equals(FormTemplateLocations.ElsewhereOnServer);
            }
        }

        public K2Field DeploymentPath
        {
            get
            {
                if (_deploymentPath == null)
                {
                    this.DeploymentPath = new K2Field();
                }

                return _deploymentPath;
            }

            set { OnNotifyPropertyChanged("DeploymentPath", ref _deploymentPath, value); }
        }

        public K2Field DeploymentSPSiteUrl
        {
            get
            {
                if (_deploymentSPSiteUrl == null)
                {
                    this.DeploymentSPSiteUrl = new K2Field();
                }

                return _deploymentSPSiteUrl;
            }

            set { OnNotifyPropertyChanged("DeploymentSPSiteUrl", ref _deploymentSPSiteUrl, value); }
        }

        public string DeploymentSPSiteUrlDescription
        {
            get
            {
                return this.DeploymentSPSiteUrl.Text == null ? "" : this.DeploymentSPSiteUrl.Text;
            }
        }

        public K2Field DeploymentFormLibraryTitle
        {
            get
            {
                if (_deploymentFormLibraryTitle == null)
                {
                    this.DeploymentFormLibraryTitle = new K2Field();
                }

                return _deploymentFormLibraryTitle;
            }

            set { OnNotifyPropertyChanged("DeploymentFormLibraryTitle", ref _deploymentFormLibraryTitle, value); }
        }

        public bool DeployBrowserEnable
        {
            get { return _deployBrowserEnable; }
            set { OnNotifyPropertyChanged("DeployBrowserEnable", ref _deployBrowserEnable, value); }
        }

        public bool AddAsContentType
        {
            get { return _addAsContentType; }
            set { OnNotifyPropertyChanged("AddAsContentType", ref _addAsContentType, value); }
        }

        public bool OpenAsWebPage
        {
            get { return _openAsWebPage; }
            set { OnNotifyPropertyChanged("OpenAsWebPage", ref _openAsWebPage, value); }
        }

        public string DefaultView
        {
            get { return _defaultView; }
            set { OnNotifyPropertyChanged("DefaultView", ref _defaultView, value); }
        }

        public bool UseTaskPane
        {
            get { return _useTaskPane; }
            set { OnNotifyPropertyChanged("UseTaskPane", ref _useTaskPane, value); }
        }

        public bool ShowViewProcessFlowLink
        {
            get { return _showViewProcessFlowLink; }
            set { OnNotifyPropertyChanged("ShowViewProcessFlowLink", ref _showViewProcessFlowLink, value); }
        }

        public bool ShowCachedFlow
        {
            get { return _showCachedFlow; }
            set { OnNotifyPropertyChanged("ShowCachedFlow", ref _showCachedFlow, value); }
        }

        public bool DisableSubmitButton
        {
            get { return _disableSubmitButton; }
            set { OnNotifyPropertyChanged("DisableSubmitButton", ref _disableSubmitButton, value); }
        }

        public bool ClearWorkflowActionsOnOpen
        {
            get { return _clearWorkflowActionsOnOpen; }
            set { OnNotifyPropertyChanged("ClearWorkflowActionsOnOpen", ref _clearWorkflowActionsOnOpen, value); }
        }

        /// <summary>
        /// The name of the process ie Folder\Folder\ProcessName, WITHOUT the project name which is available in SettingsProjectName.
        /// </summary>
        public string ProcessName
        {
            get
            {
                if (this.InfoPathProcessSettings == null || this.InfoPathProcessSettings.Process == null || this.InfoPathProcessSettings.Process.Project == null)
                {
                    return string.Empty;
                }

                // Worked example: with ServerFolderPath "Proj\Sub" and project "Proj", Replace
                // leaves "\Sub", and TrimStart and the join produce "Sub\ProcName". Replace
                // removes every occurrence of the project name, not only a leading one.
                string folderPath = this.InfoPathProcessSettings.Process.ServerFolderPath.Replace(this.InfoPathProcessSettings.Process.Project.Name, string.Empty);

                // An empty remainder means the process sits directly under the project folder, so
                // only the process name is returned.
                if (folderPath != string.Empty)
                {
                    folderPath = folderPath.TrimStart(new char[] {'\\'}) + "\\" + this.InfoPathProcessSettings.Process.Name;
                }
                else
                {
                    folderPath = this.InfoPathProcessSettings.Process.Name;
                }

                return folderPath;
            }
        }

        /// <summary>
        /// The name of the project, not including the project extension .k2proj
        /// </summary>
        public string ProjectName
        {
            get
            {
                if (this.InfoPathProcessSettings == null || this.InfoPathProcessSettings.Process == null || this.InfoPathProcessSettings.Process.Project == null)
                {
                    return string.Empty;
                }

                return this.InfoPathProcessSettings.Process.Project.Name;
            }
        }

        public K2Field K2Server
        {
            get
            {
                if (this.InfoPathProcessSettings == null)
                {
                    // Without a parent, a fresh field owned by this item is returned and is not
                    // stored anywhere. The setter likewise ignores assignments in that case.
                    // InfoPathWebServiceSiteUrl and both SmartObjectServer properties behave the
                    // same way.
                    return new K2Field(this);
                }

                // The value lives on the parent, so every form template under the same parent sees
                // the same server field.
                return this.InfoPathProcessSettings.K2Server;
            }

            set
            {
                if (this.InfoPathProcessSettings == null)
                {
                    return;
                }

                this.InfoPathProcessSettings.K2Server = value;
            }
        }

        public string K2ServerFieldDescription
        {
            get
            {
                return this.K2Server.Text == null ? "" : this.K2Server.Text;
            }
        }

        public K2Field SharePointEnvironmentLibraryUrl
        {
            // Re-read from the environment defaults on each access, never cached or persisted
            // here.
            get { return DesignHelper.GetDefaultFieldFromEnvironment(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL)); }
        }

        public string SharePointEnvironmentLibraryUrlDescription
        {
            get
            {
                return this.SharePointEnvironmentLibraryUrl.Text == null ? "" : this.SharePointEnvironmentLibraryUrl.Text;
            }
        }

        public K2Field InfoPathWebServiceSiteUrl
        {
            get
            {
                if (this.InfoPathProcessSettings == null)
                {
                    return new K2Field(this);
                }

                return this.InfoPathProcessSettings.InfoPathWebServiceSiteUrl;
            }

            set
            {
                if (this.InfoPathProcessSettings == null)
                {
                    return;
                }

                this.InfoPathProcessSettings.InfoPathWebServiceSiteUrl = value;
            }
        }

        public string InfoPathWebServiceSiteUrlFieldDescription
        {
            get
            {
                return this.InfoPathWebServiceSiteUrl.Text == null ? "" : this.InfoPathWebServiceSiteUrl.Text;
            }
        }


        /// <summary>
        /// Publicly read-only. It changes through OnLoad, SetXmlFieldName or CreateXmlFieldValue.
        /// </summary>
        public string XmlFieldName
        {
            get { return _xmlFieldName; }
        }

        public string FolioField
        {
            get
            {
                if (this.InfoPathProcessSettings == null)
                {
                    return string.Empty;
                }

                // GetFolioFieldAsString throws for folio parts it cannot render, so this getter
                // can throw.
                return GetFolioFieldAsString(this.InfoPathProcessSettings.FolioField);
            }
        }

        public CredentialCache Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }
        
        /// <summary>
        /// Null when no editor exists. The XSN may still be closed, which HasOpenXsn checks.
        /// </summary>
        public Solution Xsn
        {
            get
            {
                if (_formTemplate != null)
                {
                    return _formTemplate.Xsn;
                }

                return null;
            }
        }

        public bool HasOpenXsn
        {
            get
            {
                return (this.Xsn != null && this.Xsn.IsOpen);
            }
        }

        public TaskActionControlEditor CtrlEditor
        {
            get
            {
                if (_formTemplate != null)
                {
                    return _formTemplate.CrtlEditor;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a boolean value which indicates whether this form has valid smart objects connections.
        /// </summary>
        public bool UseSmartObjects
        {
            get
            {
                // Reflects the smart object methods of the currently open template
                // (FtObj.SOMethods), not the saved SOMethods collection, so it is false while the
                // XSN is closed.
                return (this.HasOpenXsn && _formTemplate.FtObj.SOMethods.Dictionary != null && _formTemplate.FtObj.SOMethods.Dictionary.Count > 0);
            }
        }

        /// <summary>
        /// Contains the saved smart objects methods.
        /// </summary>
        public InfoPathSOMethodCollection SOMethods
        {
            get
            {
                // Lazy creation through the setter means callers never see null, even after OnLoad
                // found no SOMethods entry.
                if (_soMethods == null)
                {
                    this.SOMethods = new InfoPathSOMethodCollection();
                }

                return _soMethods;
            }

            set { OnNotifyPropertyChanged("SOMethods", ref _soMethods, value); }
        }

        public InfoPathSOMethodCollection CurrentSOMethods
        {
            get
            {
                if (this.HasOpenXsn)
                {
                    // Null while closed. InitializeXsn iterates this only after confirming
                    // HasOpenXsn.
                    return _formTemplate.FtObj.CurrentSOMethods;
                }

                return null;
            }
        }

        public K2Field SmartObjectServerName
        {
            get
            {
                if (this.InfoPathProcessSettings == null)
                {
                    return new K2Field(this);
                }

                return this.InfoPathProcessSettings.SmartObjectServerName;
            }
            set
            {
                if (this.InfoPathProcessSettings == null)
                {
                    return;
                }

                this.InfoPathProcessSettings.SmartObjectServerName = value;
            }
        }

        public K2Field SmartObjectServerPort
        {
            get
            {
                if (this.InfoPathProcessSettings == null)
                {
                    return new K2Field(this);
                }

                return this.InfoPathProcessSettings.SmartObjectServerPort;
            }
            set
            {
                if (this.InfoPathProcessSettings == null)
                {
                    return;
                }

                this.InfoPathProcessSettings.SmartObjectServerPort = value;
            }
        }

        public PersistableObjectList<TaskActionControl> TaskActionControls
        {
            get
            {
                if (_taskActionControls == null)
                {
                    // Lazily replaced through the setter when null. InitializeProperties normally
                    // creates it first, so this path mainly runs after Dispose has cleared the
                    // field.
                    TaskActionControls = new PersistableObjectList<TaskActionControl>();
                }

                return _taskActionControls;
            }
            set { OnNotifyPropertyChanged("TaskActionControls", ref _taskActionControls, value); }
        }

        /// <summary>
        /// Gets the key for this object.
        /// </summary>
        public string Key
        {
            // Example: Location FileSystem with path " C:\f.xsn " gives "FileSystem|C:\f.xsn". A
            // blank path gives an empty key.
            get { return GetKey(this); }
        }
        #endregion

        #region Private properties.

        private bool TheNameChanged
        {
            // True only while the template is open and the cached name differs from the XSN's
            // current name. This is what makes the Name getter refresh the cache.
            get { return TheFormTemplateIsOpen && (_name.CompareTo(_formTemplate.Xsn.Name) != 0); }
        }

        private bool TheFormTemplateIsOpen
        {
            get { return (_formTemplate != null && _formTemplate.Xsn != null && _formTemplate.Xsn.IsOpen); }
        }

        /// <summary>
        /// Gets or sets a guid which indicates whether this form template is the start form according to the workflow jobs.
        /// </summary>
        public Guid StartFormGuid
        {
            // Plain field access with no change notification. It is still persisted by OnSave when
            // not empty.
            get { return _startFormGuid; }
            set { _startFormGuid = value; }
        }

        #endregion

        #region Protected properties.

        protected override IEnumerable ContainedList
        {
            get
            {
                // Exposes the parent's FormTemplates list, which holds this item's siblings, or
                // null when the item has no parent.
                if (this.InfoPathProcessSettings == null)
                {
                    return null;
                }

                return this.InfoPathProcessSettings.FormTemplates;
            }
        }

        #endregion

        #region Private static properties.

        private static string ConnectionString
        {
            get
            {
                // Host server from configuration. GetSOServerFromEnvironment uses it to decide
                // whether to contact the server.
                return SourceCode.Configuration.ConfigurationManager.HostServer;
            }
        }

        #endregion

        #region Protected methods.

        protected override void OnLoad(ISerializationInfo content)
        {
            // Each property is applied only when present. Anything OnSave omitted, such as false
            // flags, empty fields or a FileSystem deployment location, therefore keeps the default
            // set by the field initializers and InitializeProperties.
            base.OnLoad(content);

            if (content.HasProperty("Location"))
            {
                this.Location = (FormTemplateLocations)content.GetPropertyAsEnum("Location", typeof(FormTemplateLocations));
            }

            if (content.HasProperty("Path"))
            {
                this.Path = (K2Field)content.GetPropertyAsPersistableObject("Path");
            }

            if (content.HasProperty("SPSiteUrl"))
            {
                this.SPSiteUrl = (K2Field)content.GetPropertyAsPersistableObject("SPSiteUrl");
            }

            if (content.HasProperty("FormLibraryTitle"))
            {
                this.FormLibraryTitle = (K2Field)content.GetPropertyAsPersistableObject("FormLibraryTitle");
            }

            if (content.HasProperty("ContentTypeName"))
            {
                this.ContentTypeName = (K2Field)content.GetPropertyAsPersistableObject("ContentTypeName");
            }

            if (content.HasProperty("Name"))
            {
                // Written straight to the field, so loading raises no Name change notification and
                // does not consult any open XSN.
                _name = content.GetPropertyAsString("Name");
            }

            if (content.HasProperty("DeploymentLocation"))
            {
                this.DeploymentLocation = (FormTemplateLocations)content.GetPropertyAsEnum("DeploymentLocation", typeof(FormTemplateLocations));
            }

            // The setter above already derives this flag. Repeating it here keeps the flag
            // consistent when no DeploymentLocation entry exists and the field keeps its prior
            // value.
            _deployElsewhere = _deploymentLocation.Equals(FormTemplateLocations.ElsewhereOnServer);

            if (content.HasProperty("DeploymentPath"))
            {
                this.DeploymentPath = (K2Field)content.GetPropertyAsPersistableObject("DeploymentPath");
            }

            if (content.HasProperty("DeploymentSPSiteUrl"))
            {
                this.DeploymentSPSiteUrl = (K2Field)content.GetPropertyAsPersistableObject("DeploymentSPSiteUrl");
            }

            if (content.HasProperty("DeploymentFormLibraryTitle"))
            {
                this.DeploymentFormLibraryTitle = (K2Field)content.GetPropertyAsPersistableObject("DeploymentFormLibraryTitle");
            }

            if (content.HasProperty("DeployBrowserEnable"))
            {
                this.DeployBrowserEnable = content.GetPropertyAsBoolean("DeployBrowserEnable");
            }

            if (content.HasProperty("AddAsContentType"))
            {
                this.AddAsContentType = content.GetPropertyAsBoolean("AddAsContentType");
            }

            if (content.HasProperty("OpenAsWebPage"))
            {
                this.OpenAsWebPage = content.GetPropertyAsBoolean("OpenAsWebPage");
            }

            if (content.HasProperty("UseTaskPane"))
            {
                this.UseTaskPane = content.GetPropertyAsBoolean("UseTaskPane");
            }

            if (content.HasProperty("ShowViewProcessFlowLink"))
            {
                this.ShowViewProcessFlowLink = content.GetPropertyAsBoolean("ShowViewProcessFlowLink");
            }

            if (content.HasProperty("ShowCachedFlow"))
            {
                this.ShowCachedFlow = content.GetPropertyAsBoolean("ShowCachedFlow");
            }

            if (content.HasProperty("DisableSubmitButton"))
            {
                this.DisableSubmitButton = content.GetPropertyAsBoolean("DisableSubmitButton");
            }

            if (content.HasProperty("ClearWorkflowActionsOnOpen"))
            {
                this.ClearWorkflowActionsOnOpen = content.GetPropertyAsBoolean("ClearWorkflowActionsOnOpen");
            }

            if (content.HasProperty("DeploymentFileVersion"))
            {
                this.DeploymentFileVersion = content.GetPropertyAsString("DeploymentFileVersion");
            }

            if (content.HasProperty("XmlFieldName"))
            {
                _xmlFieldName = content.GetPropertyAsString("XmlFieldName");
            }
            
            if (content.HasProperty("TaskActionControls"))
            {
                // The list is filled into the existing TaskActionControls instance, which keeps
                // the owner that InitializeProperties gave it.
                content.GetListProperty("TaskActionControls", this.TaskActionControls);
            }

            if (content.HasProperty("SOMethods"))
            {
                // The current collection is passed in as the target for the loaded data, and the
                // result is assigned back through the setter.
                this.SOMethods = (InfoPathSOMethodCollection)content.GetPropertyAsPersistableObject("SOMethods", this.SOMethods);
            }

            if (content.HasProperty("StartFormGuid"))
            {
                // OnSave stores the Guid as a string. This reads it back as a Guid.
                this.StartFormGuid = content.GetPropertyAsGuid("StartFormGuid");
            }
        }

        /// <summary>
        /// Most entries are written only when they differ from the defaults, so the matching
        /// HasProperty checks in OnLoad fall back to those defaults.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("Location", this.Location);

            // Reading this.Path here runs the Path getter. For ProjectSystem items that getter can
            // replace _path with the resolved full file name before it is written below.
            this.GetProjectSystemRelativePath(this.Path.DesignTimeValue);

            // A path with no parts is omitted, and OnLoad then keeps the empty field from
            // InitializeProperties.
            if (_path != null && _path.Parts.Count > 0)
            {
                content.SetProperty("Path", _path);
            }

            if (string.IsNullOrEmpty(_relativePath))
            {
                content.SetProperty("RelativePath", this._relativePath);
            }

            if (!K2Field.IsNullOrEmpty(_spSiteUrl))
            {
                content.SetProperty("SPSiteUrl", _spSiteUrl);
            }

            if (!K2Field.IsNullOrEmpty(_formLibraryTitle))
            {
                content.SetProperty("FormLibraryTitle", _formLibraryTitle);
            }

            if (!K2Field.IsNullOrEmpty(_contentTypeName))
            {
                content.SetProperty("ContentTypeName", _contentTypeName);
            }

            if (!string.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", _name);
            }

            // FileSystem is not written. On load, a missing entry leaves _deploymentLocation
            // unchanged.
            if (_deploymentLocation != FormTemplateLocations.FileSystem)
            {
                content.SetProperty("DeploymentLocation", _deploymentLocation);
            }

            if (!K2Field.IsNullOrEmpty(_deploymentPath))
            {
                content.SetProperty("DeploymentPath", _deploymentPath);
            }

            if (!K2Field.IsNullOrEmpty(_deploymentSPSiteUrl))
            {
                content.SetProperty("DeploymentSPSiteUrl", _deploymentSPSiteUrl);
            }

            if (!K2Field.IsNullOrEmpty(_deploymentFormLibraryTitle))
            {
                content.SetProperty("DeploymentFormLibraryTitle", _deploymentFormLibraryTitle);
            }

            // Booleans from here on are written only when true, since a missing entry loads back
            // as the false field default. ClearWorkflowActionsOnOpen is the exception below.
            if (_deployBrowserEnable)
            {
                content.SetProperty("DeployBrowserEnable", _deployBrowserEnable);
            }

            if (_addAsContentType)
            {
                content.SetProperty("AddAsContentType", _addAsContentType);
            }

            if (_openAsWebPage)
            {
                content.SetProperty("OpenAsWebPage", _openAsWebPage);
            }

            if (_useTaskPane)
            {
                content.SetProperty("UseTaskPane", _useTaskPane);
            }

            if (_showViewProcessFlowLink)
            {
                content.SetProperty("ShowViewProcessFlowLink", _showViewProcessFlowLink);
            }

            if (_showCachedFlow)
            {
                content.SetProperty("ShowCachedFlow", _showCachedFlow);
            }

            if (_disableSubmitButton)
            {
                content.SetProperty("DisableSubmitButton", _disableSubmitButton);
            }

            content.SetProperty("ClearWorkflowActionsOnOpen", _clearWorkflowActionsOnOpen);

            // A new unique value is generated on every save rather than the value held in
            // _deploymentFileVersion.
            content.SetProperty("DeploymentFileVersion", Utilities.CreateUniqueUrnPart());

            if (!string.IsNullOrEmpty(_xmlFieldName))
            {
                content.SetProperty("XmlFieldName", _xmlFieldName);
            }

            if (_taskActionControls != null && _taskActionControls.Count > 0)
            {
                content.SetListProperty("TaskActionControls", _taskActionControls);
            }

            if (_soMethods != null)
            {
                content.SetProperty("SOMethods", _soMethods);
            }

            if (_startFormGuid != Guid.Empty)
            {
                // Written only for a non-empty Guid, so OnLoad leaves Guid.Empty in place when the
                // entry is absent.
                content.SetProperty("StartFormGuid", _startFormGuid.ToString());
            }
        }
        #endregion

        #region Public methods.

        /// <summary>
        /// Clones the current InfoPathProcessSettings object
        /// </summary>
        public override T Clone<T>()
        {
            // The base clone is completed by copying only the persistable settings. MustUpdate and
            // Credentials are therefore not carried over, while the form template editor reference
            // is shared with the source.
            FormTemplateItem clone = base.Clone<FormTemplateItem>();

            this.CopyPropertiesTo(clone, true);

            return clone as T;
        }
        #endregion

        #region IDisposable implementation.
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                this.AnyItemRemoving -= new EventHandler<SourceCode.Framework.ItemChangeEventArgs>(Process_AnyItemRemoving);
                
                // The owned collections are disposed only on an explicit Dispose. A
                // finalizer-driven call just drops the references below.
                if (_soMethods != null)
                {
                    _soMethods.Dispose();
                }

                if (_taskActionControls != null)
                {
                    _taskActionControls.Dispose();
                }
            }

            // References are cleared on both paths. The editor is released without being disposed,
            // and clones created by CopyPropertiesTo hold the same instance.
            _formTemplate = null;
            _credentials = null;
            _path = null;
            _spSiteUrl = null;
            _formLibraryTitle = null;
            _contentTypeName = null;
            _deploymentPath = null;
            _deploymentSPSiteUrl = null;
            _deploymentFormLibraryTitle = null;
            _soMethods = null;
            _taskActionControls = null;

            base.Dispose(isDisposing);
        }
        #endregion

        #region Private event procedures.
        private void Process_AnyItemRemoving(object sender, SourceCode.Framework.ItemChangeEventArgs e)
        {
            // When a client event that uses a form template is removed from the process, that
            // event's own form template deletes its XML field from the event's activity. The
            // event's template is used, not necessarily this item.
            if (e.Item is InfoPathClientEvent && (e.Item as InfoPathClientEvent).EventItem.FormTemplate != null)
            {
                InfoPathClientEvent evnt = e.Item as InfoPathClientEvent;
                evnt.EventItem.FormTemplate.DeleteXmlField(evnt.Activity);
            }
        }
        #endregion
        
        #region Public methods.

        public void CopyPropertiesTo(FormTemplateItem item)
        {
            // The public overload also copies MustUpdate and Credentials, which Clone skips.
            CopyPropertiesTo(item, false);
        }

        private void CopyPropertiesTo(FormTemplateItem item, bool onlyPersistableProperties)
        {
            // The name goes through SetName, so the target gets it without a change notification.
            item.SetName(_name);
            item.Location = _location;

            // Each K2Field is cloned so the target can be edited independently. A null source
            // field leaves the target's own default in place.
            if (_path != null) item.Path = _path.Clone<K2Field>();
            if (_spSiteUrl != null) item.SPSiteUrl = _spSiteUrl.Clone<K2Field>();
            if (_formLibraryTitle != null) item.FormLibraryTitle = _formLibraryTitle.Clone<K2Field>();
            if (_contentTypeName != null) item.ContentTypeName = _contentTypeName.Clone<K2Field>();

            item.DeploymentFileVersion = _deploymentFileVersion;
            // Assigned through the setter so that the target recomputes its DeployElsewhere flag.
            item.DeploymentLocation = _deploymentLocation;
            if (_deploymentPath != null) item.DeploymentPath = _deploymentPath.Clone<K2Field>();
            if (_deploymentSPSiteUrl != null) item.DeploymentSPSiteUrl = _deploymentSPSiteUrl.Clone<K2Field>();
            if (_deploymentFormLibraryTitle != null) item.DeploymentFormLibraryTitle = _deploymentFormLibraryTitle.Clone<K2Field>();

            // This property is backed by the parent. If the target has no parent the assignment is
            // dropped, and if both items share a parent the same value is written back to it.
            if (this.InfoPathWebServiceSiteUrl != null) item.InfoPathWebServiceSiteUrl = this.InfoPathWebServiceSiteUrl.Clone<K2Field>();

            item.DeployBrowserEnable = _deployBrowserEnable;
            item.AddAsContentType = _addAsContentType;
            item.OpenAsWebPage = _openAsWebPage;
            item.UseTaskPane = _useTaskPane;
            item.ShowViewProcessFlowLink = _showViewProcessFlowLink;
            item.ShowCachedFlow = _showCachedFlow;
            item.DisableSubmitButton = _disableSubmitButton;
            item.ClearWorkflowActionsOnOpen = _clearWorkflowActionsOnOpen;

            item.StartFormGuid = _startFormGuid;

            if (_soMethods != null)
            {
                item.SOMethods = _soMethods.Clone<InfoPathSOMethodCollection>();
            }

            // The editor is shared by reference, not reopened, so both items read the same open
            // XSN.
            item.SetFormTemplateEditor(_formTemplate);

            item.SetXmlFieldName(_xmlFieldName);

            if (_taskActionControls != null)
            {
                // The target's list is cleared first, so the result mirrors the source exactly,
                // with each control cloned.
                item.TaskActionControls.Clear();
                
                foreach (TaskActionControl control in _taskActionControls)
                {
                    item.TaskActionControls.Add(control.Clone<TaskActionControl>());
                }
            }

            if (!onlyPersistableProperties)
            {
                item.MustUpdate = _mustUpdate;
                item.Credentials = _credentials;
            }
        }

        internal void SetFormTemplateEditor(WorkflowFormTemplateEditor value)
        {
            _formTemplate = value;
        }

        public bool IsValid()
        {
            // Requires both a usable address for the current location and membership in the
            // parent's FormTemplates list.
            if (!this.HasValue)
            {
                return false;
            }

            if (this.InfoPathProcessSettings == null || !this.InfoPathProcessSettings.FormTemplates.Contains(this))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Worked cases: a null field, "   " or " NotSet " (after trimming) all return false, while
        /// "C:\a.xsn" returns true. HasValue relies on this for every location.
        /// </summary>
        public static bool HasValidValue(K2Field field)
        {
            if (field == null)
            {
                return false;
            }

            bool textIsEmpty = string.IsNullOrEmpty(field.DesignTimeValue.Trim());
            bool textIsNotSet = (field.DesignTimeValue.Trim().CompareTo("NotSet") == 0);

            if (textIsEmpty || textIsNotSet)
            {
                return false;
            }

            return true;
        }

        public XmlElement GetAsXml()
        {
            // Credentials is made non-null before a FormTemplateObject snapshot of this item is
            // built.
            if (this.Credentials == null)
            {
                this.Credentials = new CredentialCache();
            }

            // A temporary editor is opened and disposed here, so _formTemplate and any XSN it has
            // open are left untouched.
            using (WorkflowFormTemplateEditor fte = new WorkflowFormTemplateEditor(new FormTemplateObject(this)))
            {
                return fte.FtObj.GetAsXml();
            }
        }

        /// <summary>
        /// Clears the Container property.
        /// </summary>
        public void ClearParent()
        {
            this.Container = null;
        }

        public bool IsReadOnly()
        {
            // A blank path is reported as not read-only rather than being passed to FileInfo.
            if (string.IsNullOrEmpty(this.Path.DesignTimeValue.Trim()))
            {
                return false;
            }

            FileInfo fi = new FileInfo(this.Path.DesignTimeValue.Trim());

            return fi.IsReadOnly;
        }

        public void OpenInDesignMode(bool workflowEnable)
        {
            // The XSN must be open so that its ProductVersion can select the matching executable.
            if (!this.HasOpenXsn)
            {
                this.InitializeXsn(true);
            }

            // An empty result means no executable is found for that product version, which is
            // reported with the resource error message.
            string infopathExePath = Common.GetInfoPathExePath(_formTemplate.Xsn.ProductVersion);
            
            if (string.IsNullOrEmpty(infopathExePath))
            {
                throw new Exception(Resource.errorDifferentProductVersion);
            }

            using (System.Diagnostics.Process designProcess = new System.Diagnostics.Process())
            {
                designProcess.EnableRaisingEvents = true;
                designProcess.StartInfo.UseShellExecute = true;
                designProcess.StartInfo.FileName = infopathExePath;
                // The path is quoted so that paths containing spaces reach the designer as a
                // single argument.
                designProcess.StartInfo.Arguments = String.Format(@"/design ""{0}""", this.Path.DesignTimeValue.Trim());
                designProcess.Start();
                
                // Blocks the calling thread until the designer process has exited, polling every
                // 500 ms.
                WaitForProcess(designProcess.Id);
                
                designProcess.Close();
            }

            // Reopened after the designer exits, so the in-memory template reflects edits saved
            // there before any workflow enabling runs.
            InitializeXsn(true);

            if (workflowEnable) WorkflowEnableFormTemplate();
        }

        public void RegenerateDeploymentFileVersion()
        {
            // Assigned through the property, so a change notification is raised.
            this.DeploymentFileVersion = Utilities.CreateUniqueUrnPart();
        }
        #endregion

        #region Private methods.

        private static void WaitForProcess(int processId)
        {
            while (true)
            {
                try
                {
                    // GetProcessById throws ArgumentException once no process with that id is
                    // running, which is the only way out of this loop.
                    System.Diagnostics.Process.GetProcessById(processId);
                    System.Threading.Thread.Sleep(500);
                }
                catch (ArgumentException)
                {
                    break;
                }
            }
        }

        internal void SetName(string value)
        {
            _name = value;
        }

        internal void SetXmlFieldName(string value)
        {
            _xmlFieldName = value;
        }

        private void InitializeProperties()
        {
            // Every field is created with this item as owner, so the fields are never null
            // immediately after construction.
            _path = new K2Field(this);
            _spSiteUrl = new K2Field(this);
            _formLibraryTitle = new K2Field(this);
            _contentTypeName = new K2Field(this);
            _deploymentPath = new K2Field(this);
            _deploymentSPSiteUrl = new K2Field(this);
            _deploymentFormLibraryTitle = new K2Field(this);
            _soMethods = new InfoPathSOMethodCollection();
            _taskActionControls = new PersistableObjectList<TaskActionControl>(this);

            _name = "";
            _defaultView = "";
            _relativePath = "";

            _deploymentFileVersion = "";
            _xmlFieldName = "";
            _clearWorkflowActionsOnOpen = true;

            AddEventHandlers();
        }

        private void AddEventHandlers()
        {
            // The subscription happens only if a parent with a process already exists. Attaching a
            // parent later through InfoPathProcessSettings does not subscribe.
            if (this.InfoPathProcessSettings != null && this.InfoPathProcessSettings.Process != null)
            {
                this.InfoPathProcessSettings.Process.AnyItemRemoving += new EventHandler<SourceCode.Framework.ItemChangeEventArgs>(Process_AnyItemRemoving);
            }
        }

        private string GetFolioFieldAsString(K2Field folio)
        {
            // A null folio or one without parts renders as an empty string.
            if (folio == null || folio.Parts.Count <= 0) return string.Empty;

            string mstrResult = string.Empty;

            foreach (K2FieldPart part in folio.Parts)
            {
                bool isValueType = part is ValueTypePart;
                // An XmlFieldPart counts only when its ExtendedXPath is non-empty, so one with an
                // empty path falls through to the exception.
                bool isXmlFieldPart = (part is XmlFieldPart && !string.IsNullOrEmpty((part as XmlFieldPart).ExtendedXPath));
                bool isWorkflowContextFieldPart = part is WorkflowContextFieldPart;

                if (!isValueType && !isXmlFieldPart && !isWorkflowContextFieldPart)
                {
                    throw new ArgumentOutOfRangeException("Only value type parts and XML field parts are allowed for the folio field.");
                }

                if (isValueType)
                {
                    mstrResult += (part as ValueTypePart).DesignTimeValue;
                }
                else if (isXmlFieldPart)
                {
                    // Worked example: parts "Order-" (value) and an XML field with ExtendedXPath
                    // "/my:f/my:id" render as "Order-[{/my:f/my:id}]". Context parts append their
                    // ContextXPath unwrapped.
                    mstrResult += "[{" + (part as XmlFieldPart).ExtendedXPath + "}]";
                }
                else if (isWorkflowContextFieldPart)
                {
                    mstrResult += (part as WorkflowContextFieldPart).ContextXPath;
                }
            }

            return mstrResult;
        }
        #endregion

        #region Public methods, XSN related.

        /// <summary>
        /// Initializes the XSN and determines all variables.
        /// </summary>
        /// <param name="raiseErrors">Indicates if this method raises exceptions.</param>
        public void InitializeXsn(bool raiseErrors)
        {
            // Loads smart object methods by default.
            InitializeXsn(raiseErrors, true);
        }

        /// <summary>
        /// Initializes the XSN and determines all variables.
        /// </summary>
        /// <param name="raiseErrors">Indicates if this method raises exceptions.</param>
        public void InitializeXsn(bool raiseErrors, bool loadSmartObjects)
        {
            try
            {
                // Every call builds a fresh editor from a snapshot of the current settings and
                // replaces the previous _formTemplate.
                _formTemplate = new WorkflowFormTemplateEditor(new FormTemplateObject(this));
                _formTemplate.InitializeXsn(raiseErrors);

                if (this.HasOpenXsn)
                {
                    // The default view is overwritten from the opened template, replacing any
                    // loaded or previously set value.
                    _defaultView = this.Xsn.DefaultView.Name;                 

                    if (_location == FormTemplateLocations.SharePoint)
                    {
                        // For SharePoint templates, Path is replaced by the opened XSN's own path
                        // part, which changes the item's Key.
                        _path.Parts.Clear();
                        _path.Parts.Add(this.Xsn.Path);
                    }

                    if (loadSmartObjects)
                    {
                        // This is a merge, not a replace: saved entries win on key clashes and
                        // only new keys are added. For example, saved {A} and current {A, B} give
                        // {A (saved), B}.
                        foreach (string key in this.CurrentSOMethods.Dictionary.Keys)
                        {
                            if (!_soMethods.Dictionary.ContainsKey(key))
                            {
                                _soMethods.Dictionary.Add(key, this.CurrentSOMethods.Dictionary[key]);
                            }
                        }
                    }

                    // Runs only while the XSN is open, because validation reads its views and main
                    // data source.
                    RemoveInvalidTaskActionControls();
                }
            }
            catch
            {
                // With raiseErrors false every failure is swallowed. _formTemplate may then hold a
                // new editor whose XSN did not open.
                if (raiseErrors)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Workflow enables the form.
        /// </summary>
        public void WorkflowEnableFormTemplate()
        {
            WorkflowEnableFormTemplate(true);
        }

        /// <summary>
        /// Workflow enables the form.
        /// </summary>
        public void WorkflowEnableFormTemplate(bool loadSmartObjects)
        {
            if (this.InfoPathProcessSettings == null)
            {
                // An explicit exception, because XML field naming and the start view both come
                // from the parent.
                throw new NullReferenceException("InfoPathProcessSettings is null.");
            }

            if (!this.HasOpenXsn)
            {
                this.InitializeXsn(true, loadSmartObjects);
            }

            // A name is generated only once and reused on later calls, so existing XML fields keep
            // matching.
            if (string.IsNullOrEmpty(_xmlFieldName))
            {
                this.CreateXmlFieldValue();
            }

            // A non-empty StartView on the parent overrides the template's default view before the
            // XSN is updated.
            if (!string.IsNullOrEmpty(this.InfoPathProcessSettings.StartView))
            {
                _defaultView = this.InfoPathProcessSettings.StartView;
            }

            // The XSN is updated from a fresh snapshot, so the XML field name and default view set
            // just above are included.
            _formTemplate.UpdateXsn(new FormTemplateObject(this));

            this.AddXmlFieldToOwners();
        }

        /// <summary>
        /// Closes the xsn if a xsn is currently open.
        /// </summary>
        public void CloseXsn()
        {
            if (_formTemplate != null)
            {
                _formTemplate.CloseXsn();
            }
        }

        /// <summary>
        /// Relinks the form template to the project system if it was not already added to the project system.
        /// </summary>
        public void RelinkFormTemplateToProject()
        {
            // An empty result means Path does not resolve to a file in the project, so the
            // template is copied in. Otherwise the existing project file is simply reopened.
            if (string.IsNullOrEmpty(GetProjectSystemFullName(this.Path.DesignTimeValue)))
            {
                if (!this.HasOpenXsn)
                {
                    this.InitializeXsn(true);
                }

                AddFormTemplateToProject();
            }
            else
            {
                InitializeXsn(true);
            }
        }

        public void AddFormTemplateToProject()
        {
            if (this.InfoPathProcessSettings.Process == null)
            {
                return;
            }

            IProject project = this.InfoPathProcessSettings.Process.Project;
            IProjectFolder folder = null;
            IProjectFile file = null;

            // Remembered so that the rollback in the catch block removes the folder only if this
            // call created it.
            bool folderExists = project.Folders.Contains(Resource._projectFolderName);

            try
            {
                if (folderExists)
                {
                    folder = project.Folders[Resource._projectFolderName];
                }
                else
                {
                    folder = project.CreateNewFolder();
                    folder.Name = Resource._projectFolderName;
                    project.Folders.Add(folder);
                }

                string fileName = _formTemplate.Xsn.FileName;

                // On a name clash within the project folder, a new file name is chosen against the
                // folder's directory on disk.
                if (folder.Files.Contains(fileName))
                {
                    fileName = Utilities.GetNewFileName(fileName, new DirectoryInfo(folder.FolderPath));
                }
                
                file = folder.CreateNewFile();
                ((SourceCode.ProjectSystem.ProjectFolder)folder).Save();

                file.FileName = fileName;

                string fullPath = System.IO.Path.Combine(folder.FolderPath, fileName);
                string viewName = System.IO.Path.GetFileNameWithoutExtension(file.FileName);
                // The template is written to its new location on disk, and only then is the file
                // entry added to the folder.
                _formTemplate.Xsn.SaveAs(fullPath, this.DeploymentPath.DesignTimeValue, viewName, true, true);

                folder.Files.Add(file);
            }
            catch
            {
                // Rollback on any failure: the file entry and any newly created folder are removed
                // before the exception is rethrown.
                if (file != null && folder.Files.Contains(file))
                {
                    folder.Files.Remove(file);
                }

                if (!folderExists)
                {
                    if (folder != null && project.Folders.Contains(folder))
                    {
                        project.Folders.Remove(folder);
                    }
                }

                throw;
            }

            // Only after a successful copy is the item repointed: the location becomes
            // ProjectSystem, the SharePoint address parts are cleared, and Path holds the project
            // file's full name.
            this.Location = FormTemplateLocations.ProjectSystem;

            this.Path.Parts.Clear();
            this.SPSiteUrl.Parts.Clear();
            this.FormLibraryTitle.Parts.Clear();

            this.Path.Parts.Add(file.FullFileName);

            // The old XSN is closed and the template is reopened from its new project location.
            _formTemplate.CloseXsn();

            InitializeXsn(true);
        }

        internal void RemoveFormTemplateFromProject()
        {
            IProject project = this.InfoPathProcessSettings.Process.Project;

            if (project.Folders.Contains(Resource._projectFolderName))
            {
                IProjectFolder folder = project.Folders[Resource._projectFolderName];

                // The XSN is opened to learn its file name, which identifies the project file to
                // delete.
                this.InitializeXsn(true);

                string fileName = _formTemplate.Xsn.FileName;

                if (folder.Files.Contains(fileName))
                {
                    IProjectFile file = folder.Files[fileName];

                    _formTemplate.CloseXsn();

                    file.Delete();
                }

                // Once the project folder holds no files, it is deleted when its directory is also
                // empty on disk. Otherwise it is only removed from the project and the remaining
                // files on disk stay.
                if (folder.Files.Count == 0)
                {
                    if (Directory.GetFiles(folder.FolderPath).Length == 0)
                    {
                        ((SourceCode.ProjectSystem.ProjectFolder)folder).Delete();
                    }
                    else
                    {
                        ((SourceCode.ProjectSystem.ProjectFolder)folder).Remove();
                    }
                }
            }
        }

        private string GetProjectSystemFullName(string path)
        {
            // Every missing piece yields an empty string. Callers use that as the signal that the
            // path is not a project file.
            if (string.IsNullOrEmpty(path) || this.InfoPathProcessSettings == null || this.InfoPathProcessSettings.Process == null || this.InfoPathProcessSettings.Process.Project == null)
            {
                return string.Empty;
            }

            IProjectFolder folder = this.InfoPathProcessSettings.Process.Project.GetFolderFromPath(path);

            if (folder == null)
            {
                return string.Empty;
            }

            string fileName = System.IO.Path.GetFileName(path);

            if (!folder.Files.Contains(fileName))
            {
                return string.Empty;
            }

            IProjectFile file = folder.Files[fileName];

            if (file == null)
            {
                return string.Empty;
            }

            return file.FullFileName;
        }

        private string GetProjectSystemRelativePath(string path)
        {
            // Same lookup as GetProjectSystemFullName, but it applies only to ProjectSystem items
            // and returns the folder name joined to the file name, for example "FolderName\a.xsn".
            if (string.IsNullOrEmpty(path) || this.Location != FormTemplateLocations.ProjectSystem || this.InfoPathProcessSettings == null || this.InfoPathProcessSettings.Process == null || this.InfoPathProcessSettings.Process.Project == null)
            {
                return string.Empty;
            }

            IProjectFolder folder = this.InfoPathProcessSettings.Process.Project.GetFolderFromPath(path);

            if (folder == null)
            {
                return string.Empty;
            }

            string folderName = folder.Name;
            string fileName = System.IO.Path.GetFileName(path);

            if (!folder.Files.Contains(fileName))
            {
                return string.Empty;
            }

            IProjectFile file = folder.Files[fileName];

            if (file == null)
            {
                return string.Empty;
            }

            return folderName + "\\" + file.FileName;
        }

        /// <summary>
        /// Removes all task action controls which are no longer valid.
        /// </summary>
        public void RemoveInvalidTaskActionControls()
        {
            // The loop runs backwards so that RemoveAt never shifts an index not yet visited. Any
            // exception from validation counts as invalid and removes that control.
            for (int loop = this.TaskActionControls.Count - 1; loop > -1; loop--)
            {
                try
                {
                    _formTemplate.CrtlEditor.ValidateControlObject(new TaskActionControlObject(this.TaskActionControls[loop]), _formTemplate.Xsn.Views, _formTemplate.Xsn.MainDataSource.GetTemplateXml());
                }
                catch
                {
                    this.TaskActionControls.RemoveAt(loop);
                }
            }
        }
        #endregion

        #region Public static methods.

        /// <summary>
        /// Returns 0 on a case-insensitive key match and -1 otherwise, never 1, so it tests
        /// equality rather than ordering.
        /// </summary>
        public static int CompareKey(FormTemplateItem item1, FormTemplateItem item2)
        {
            bool item1HasValidPath = item1 != null && item1.Path != null && !string.IsNullOrEmpty(item1.Path.DesignTimeValue.Trim());
            bool item2HasValidPath = item2 != null && item2.Path != null && !string.IsNullOrEmpty(item1.Path.DesignTimeValue.Trim());

            if (!item1HasValidPath || !item2HasValidPath)
            {
                return -1;
            }

            string item1key = FormTemplateItem.GetKey(item1);
            string item2key = FormTemplateItem.GetKey(item2);

            if (string.Compare(item1key, item2key, true) == 0)
            {
                return 0;
            }

            return -1;
        }

        public static int CompareKey(FormTemplateItem item, string key)
        {
            if (item == null || item.Path == null || string.IsNullOrEmpty(item.Path.DesignTimeValue.Trim()))
            {
                return -1;
            }

            if (string.IsNullOrEmpty(key))
            {
                return -1;
            }

            string itemKey = FormTemplateItem.GetKey(item);
            // Both keys are normalized against the item's key before comparison, so a full disk
            // path and a project-relative path to the same template can match.
            key = CleanKey(key, itemKey);
            itemKey = CleanKey(itemKey, itemKey);

            if (string.Compare(itemKey.ToLower(), key.ToLower(), true) == 0)
            {
                return 0;
            }

            return -1;
        }

        private static string CleanKey(string key, string refKey)
        {
            // Applies only to keys that look like disk paths. When the key contains the project
            // folder name (case-insensitively), everything before it is dropped. The search text
            // is used as a regular expression pattern.
            if (key.ToLower().Contains(":") || key.ToLower().Contains(@"\"))
            {
                if (!refKey.ToLower().Contains(":") || !refKey.ToLower().Contains(@"\"))
                {
                    string keyPrefix = "";

                    if (key.Contains("|")) keyPrefix = key.Split(new char[] { '|' })[0];

                    string search = Resource._projectFolderName.ToLower();

                    if (key.ToLower().Contains(search))
                    {
                        // Worked example: "ProjectSystem|C:\p\<folder>\a.xsn" becomes
                        // "ProjectSystem|<folder-lowercase>\a.xsn". The prefix keeps its original
                        // case, while the rest is lowercased because the split runs on the
                        // lowercased key.
                        key = System.Text.RegularExpressions.Regex.Split(key.ToLower(), search)[1];

                        if (keyPrefix == string.Empty)
                        {
                            key = search + key;
                        }
                        else
                        {
                            key = keyPrefix + "|" + search + key;
                        }
                    }
                }
            }

            return key;
        }

        public static string GetKey(FormTemplateItem item)
        {
            if (item == null || item.Path == null || string.IsNullOrEmpty(item.Path.DesignTimeValue.Trim()))
            {
                return string.Empty;
            }

            // Uses the enum member's name, such as "FileSystem", so keys stay readable and stable
            // as text.
            return Enum.GetName(typeof(FormTemplateLocations), item.Location) + "|" + item.Path.DesignTimeValue.Trim();
        }

        public static string GetKey(FormTemplateLocations location, string path)
        {
            if (string.IsNullOrEmpty(path.Trim()))
            {
                return string.Empty;
            }

            // Builds the same key format from loose values, for lookups made without an item.
            return Enum.GetName(typeof(FormTemplateLocations), location) + "|" + path.Trim();
        }
        #endregion

        #region XML Field related methods.

        public void AddXmlField(Process process, bool preview)
        {
            // Returns silently when there is no process, no usable address, or the XSN is closed.
            if (process == null || !this.HasValue || !this.HasOpenXsn)
            {
                return;
            }

            if (string.IsNullOrEmpty(_xmlFieldName))
            {
                this.CreateXmlFieldValue();
            }

            XmlField field = null;

            if (process.XmlFields.Contains(this.XmlFieldName))
            {
                field = process.XmlFields[this.XmlFieldName];
                
                // An existing field is refreshed with the current template XML and the real schema
                // files, whatever the preview flag says.
                this.UpdateInfoPathXmlField(field, _formTemplate.GetTemplateXml(), _formTemplate.Xsn.MainDataSource.SchemaFiles);
            }
            else
            {
                if (preview)
                {
                    // Preview schemas are used only when a new field is created in preview mode.
                    field = this.CreateInfoPathXmlField(this.XmlFieldName, _formTemplate.GetTemplateXml(), _formTemplate.GetPreviewSchemas(), FieldScope.Process);
                }
                else
                {
                    field = this.CreateInfoPathXmlField(this.XmlFieldName, _formTemplate.GetTemplateXml(), _formTemplate.Xsn.MainDataSource.SchemaFiles, FieldScope.Process);
                }

                process.XmlFields.Add(field);
            }
        }

        /// <summary>
        /// Same flow as the Process overload, but the new field is created with Activity scope.
        /// </summary>
        public void AddXmlField(Activity activity, bool preview)
        {
            if (activity == null || !this.HasValue || !this.HasOpenXsn)
            {
                return;
            }

            if (string.IsNullOrEmpty(this.XmlFieldName))
            {
                this.CreateXmlFieldValue();
            }
            
            XmlField field = null;

            if (activity.XmlFields.Contains(this.XmlFieldName))
            {
                field = activity.XmlFields[this.XmlFieldName];
                
                this.UpdateInfoPathXmlField(field, _formTemplate.GetTemplateXml(), _formTemplate.Xsn.MainDataSource.SchemaFiles);
            }
            else
            {
                if (preview)
                {
                    field = this.CreateInfoPathXmlField(this.XmlFieldName, _formTemplate.GetTemplateXml(), _formTemplate.GetPreviewSchemas(), FieldScope.Activity);
                }
                else
                {
                    field = this.CreateInfoPathXmlField(this.XmlFieldName, _formTemplate.GetTemplateXml(), _formTemplate.Xsn.MainDataSource.SchemaFiles, FieldScope.Activity);
                }

                activity.XmlFields.Add(field);
            }
        }

        public void DeleteXmlField(Process process)
        {
            // No open XSN is needed, since removal goes by field name only.
            if (process == null || !this.HasValue || string.IsNullOrEmpty(this.XmlFieldName))
            {
                return;
            }

            if (process.XmlFields.Contains(this.XmlFieldName))
            {
                XmlField field = process.XmlFields[this.XmlFieldName];
                process.XmlFields.Remove(field);
            }
        }

        public void DeleteXmlField(Activity activity)
        {
            if (activity == null || !this.HasValue || string.IsNullOrEmpty(this.XmlFieldName))
            {
                return;
            }

            if (activity.XmlFields.Contains(this.XmlFieldName))
            {
                XmlField field = activity.XmlFields[this.XmlFieldName];
                activity.XmlFields.Remove(field);
            }
        }

        private void CreateXmlFieldValue()
        {
            // Name may be refreshed from the open XSN here, so an empty name means neither a saved
            // name nor an open template supplied one.
            if (string.IsNullOrEmpty(this.Name))
            {
                throw new Exception("The XML field name could not be determined, because the Name of the InfoPath form is null or empty.");
            }

            if (this.InfoPathProcessSettings == null || this.InfoPathProcessSettings.Process == null)
            {
                throw new Exception("The XML field name could not be determined, because the Process is null.");
            }

            // Uniqueness is applied in two stages: first against the process's XmlFields, then
            // through Common.GetUniqueXmlFieldName across the process.
            string fieldName = NameGenerationService.GenerateUniqueName(this.InfoPathProcessSettings.Process.XmlFields, this.Name);
            fieldName = Common.GetUniqueXmlFieldName(this.InfoPathProcessSettings.Process, fieldName);

            _xmlFieldName = fieldName;
        }

        private void AddXmlFieldToOwners()
        {
            if (this.InfoPathProcessSettings == null || this.InfoPathProcessSettings.Process == null)
            {
                return;
            }

            // Add XmlFields to the Process and all client events where this InfoPath form template is used.
            this.AddXmlField(this.InfoPathProcessSettings.Process, false);

            // The owners are InfoPathClientEvent objects. When the as-cast to Activity yields
            // null, AddXmlField returns without doing anything.
            foreach (K2Object owner in this.GetOwners(true))
            {
                this.AddXmlField(owner as Activity, false);
            }
        }

        private XmlField CreateInfoPathXmlField(string name, string newFormXml, string[] schemaFiles, FieldScope scope)
        {
            // MetaData and Value are both set to the template XML, and the field is marked as
            // using an imported schema.
            XmlField field = new XmlField(name);
            field.Name = name;
            field.MetaData = newFormXml;
            field.Value = newFormXml;
            field.Scope = scope;
            field.Category = "InfoPath";
            field.ImportedSchema = true;

            field.AddSchemas(schemaFiles);

            return field;
        }

        private void UpdateInfoPathXmlField(XmlField field, string newFormXml, string[] schemaFiles)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            // Schemas are added before the XML is replaced.
            field.AddSchemas(schemaFiles);
            
            field.MetaData = newFormXml;
            field.Value = newFormXml;
        }
        #endregion

        #region FormTemplateItem-owner related.

        /// <summary>
        /// Determines the owners for this form template.
        /// </summary>
        public List<K2Object> GetOwners(bool onlyClientEvents)
        {
            // The process is included only when all owners are requested and this item Equals the
            // start form template. Client events are included when their form template's Key
            // compares equal, case-sensitively, to this Key.
            List<K2Object> owners = new List<K2Object>();

            if (!onlyClientEvents)
            {
                if (this.InfoPathProcessSettings == null)
                {
                    throw new NullReferenceException("InfoPathProcessSettings is null.");
                }

                if (this.InfoPathProcessSettings.StartFormTemplate != null && this.InfoPathProcessSettings.StartFormTemplate.Equals(this))
                {
                    owners.Add(this.InfoPathProcessSettings.Process);
                }
            }

            IList<InfoPathClientEvent> evnts = InfoPathClientEvent.GetAllInfoPathClientEvents(this.InfoPathProcessSettings.Process);

            foreach (InfoPathClientEvent evnt in evnts)
            {
                if (evnt.EventItem != null && evnt.EventItem.FormTemplate != null && evnt.EventItem.FormTemplate.Key.CompareTo(this.Key) == 0)
                {
                    owners.Add(evnt);
                }
            }

            return owners;
        }
        #endregion

        #region Save form methods

        public void UpdateSaveFormLocationForAllEvents()
        {
            // Only SharePoint deployments push a save location to the client events.
            if (this.DeploymentLocation == FormTemplateLocations.SharePoint)
            {
                this.UpdateSPSiteUrlForAllEvents();
                this.UpdateFormLibraryTitleForAllEvents();
            }
        }

        private void UpdateSPSiteUrlForAllEvents()
        {
            // GetOwners(true) returns only InfoPathClientEvent items, so the cast succeeds. Each
            // event receives its own clone of the site URL.
            foreach (K2Object owner in this.GetOwners(true))
            {
                (owner as InfoPathClientEvent).EventItem.SaveFormLocation = FormTemplateLocations.SharePoint;
                (owner as InfoPathClientEvent).EventItem.SaveFormSPSiteUrl = this.DeploymentSPSiteUrl.Clone<K2Field>();
            }
        }

        private void UpdateFormLibraryTitleForAllEvents()
        {
            // Each client event receives an independent clone of the library title.
            foreach (K2Object owner in this.GetOwners(true))
            {
                (owner as InfoPathClientEvent).EventItem.SaveFormDocumentLibraryTitle = this.DeploymentFormLibraryTitle.Clone<K2Field>();
            }
        }
        #endregion

        #region Smart object methods.

        public void RemapSmartObjectsToCurrentEnvironment()
        {
            // Methods with no matching environment field keep their current Server and Port.
            foreach (PersistableObjectDictionaryEntry entry in SOMethods.Dictionary)
            {
                InfoPathSOMethod method = (InfoPathSOMethod)entry.Value;

                string server = GetSOServerFromEnvironment(method.ServerEnviromentFieldDescription);

                method.Server = server ?? method.Server;

                if (server != null)
                {
                    SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder builder = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder(server);

                    // The port is parsed from the environment value used as a connection string.
                    method.Port = (int)builder.Port;
                }
            }
        }

        private string GetSOServerFromEnvironment(string fieldName)
        {
            // A new settings manager is built for each lookup, so remapping costs one manager per
            // saved method.
            EnvironmentSettingsManager esm = new EnvironmentSettingsManager(false);
            esm.ConnectionString = ConnectionString;

            esm.InitializeSettingsManager(false);
            // The manager connects to the server only when no environment templates were loaded
            // locally and a host server is configured. It disconnects after reloading.
            if (!String.IsNullOrEmpty(ConnectionString) && esm.EnvironmentTemplates.Count <= 0)
            {
                esm.ConnectToServer();
                esm.InitializeSettingsManager(true);
                esm.Disconnect();
            }

            foreach (EnvironmentField field in esm.CurrentEnvironment.EnvironmentFields)
            {
                // The first field whose description matches and whose value is non-empty wins. No
                // match gives null, which leaves the method unchanged.
                if (field != null &&
                    field.FieldDescription == fieldName &&
                    field.Value.Length != 0) return field.Value;
            }

            return null;
        }
        #endregion
    }
}
