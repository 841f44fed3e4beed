/*
 * Holds the design-time settings of a workflow event that shows an InfoPath form to a user, stores
 * them with the process, and turns them into extender configuration, code files and assembly
 * references when the process is built. The selected form template is resolved lazily by key from
 * the process-level InfoPath definition. Choosing a template deployed to SharePoint copies its
 * site URL and library title into the save-form settings. OnLoad and OnSave round-trip the
 * settings through ISerializationInfo, skipping most default or empty values, and Clone copies
 * them with the template reduced to its key. During a build, PrepareConfigurationForBuild fills
 * Extender.Configuration, PrepareCodeFiles loads extender code files from disk, and
 * PrepareForPackaging adds the template file to the package.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Text;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// Event item whose Extender is a WindowsWorkflowExtender created in the constructor; the
    /// configuration and code files built below are written into that extender.
    /// </summary>
    public class InfoPathClientEventItem: EventItem
    {
        #region Private Fields

        /// <summary>
        /// Cache of the process-level definition; the IpProcess getter overwrites it on every
        /// access while the event is attached to a process.
        /// </summary>
        private InfoPathProcessPropertyWizardDefinition _ipProcess = null;
        /// <summary>
        /// Key used to find the template in IpProcess.FormTemplates while _formTemplate is null;
        /// OnSave and Clone refresh it from the resolved template.
        /// </summary>
        private string _formTemplateKey;
        private string _formTemplateView;
        private bool _useCurrentTaskPaneOptions = false;
        private bool _showViewProcessFlowLink = false;
        private bool _useCachedFlow = false;
        /// <summary>
        /// Setting this through SaveFormLocation keeps _saveForm in step; the FormTemplate getter
        /// and setter write the field directly and leave _saveForm as it was.
        /// </summary>
        private FormTemplateLocations _saveFormLocation;
        private K2Field _saveFormPath;
        private K2Field _saveFormSPSiteUrl;
        private K2Field _saveFormDocumentLibraryTitle;
        /// <summary>
        /// Changed only by the SaveFormLocation setter: true for any location except None.
        /// </summary>
        private bool _saveForm = false;
        /// <summary>
        /// Stays null until the FormTemplate getter resolves it or a value is assigned.
        /// </summary>
        private FormTemplateItem _formTemplate = null;
        /// <summary>
        /// Appended as a separate part after the deployment site URL to form the web-service site
        /// URL for SharePoint and WebServer deployments.
        /// </summary>
        private const string layoutsK2 = @"/_layouts/K2";
        private bool _runWizardInAdvanced = false;

        #endregion

        #region Constructors

        public InfoPathClientEventItem()
        {
            InitializeProperties();
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Private, so only OnLoad and Clone assign it; callers pick a template through
        /// FormTemplate instead.
        /// </summary>
        private string FormTemplateKey
        {
            get { return this._formTemplateKey; }
            set { OnNotifyPropertyChanged("FormTemplateKey", ref _formTemplateKey, value); }
        }
        #endregion

        #region Public Properties
        
        public FormTemplateItem FormTemplate
        {
            get
            {
                // Resolution runs only while no template is held and the process has at least one;
                // otherwise the current field is returned, which may be null.
                if (this.IpProcess != null && this.IpProcess.FormTemplates != null &&
                    this.IpProcess.FormTemplates.Count > 0 && this._formTemplate == null)
                {
                    //We are getting back to a FormTemplate Object that does not exist any longer.
                    if (this.IpProcess.FormTemplates.Contains(this._formTemplateKey))
                        OnNotifyPropertyChanged("FormTemplate", ref _formTemplate, this.IpProcess.FormTemplates[this.FormTemplateKey], true);
                    else
                    {
                        // When the stored key is not in the collection, the first template is
                        // taken so the event still has one.
                        OnNotifyPropertyChanged("FormTemplate", ref _formTemplate, this.IpProcess.FormTemplates[0], true);
                        /*Check to see whether it is an external infopath form by the look of it, because 
                         * the save location is still local by default.*/
                        if (_formTemplate.DeploymentLocation == FormTemplateLocations.SharePoint)
                        {
                            this._saveFormLocation = this._formTemplate.DeploymentLocation;
                            // The save settings get clones rather than the template's own field
                            // objects.
                            this._saveFormSPSiteUrl = this._formTemplate.DeploymentSPSiteUrl.Clone<K2Field>();
                            this._saveFormDocumentLibraryTitle = this._formTemplate.DeploymentFormLibraryTitle.Clone<K2Field>();
                        }
                    }
                }

                return _formTemplate;
            }
            set 
            { 
                // The final argument true is passed on both assignments of _formTemplate, in the
                // getter and here.
                OnNotifyPropertyChanged("FormTemplate", ref _formTemplate, value, true);                
                // Unlike the getter fallback, the setter copies the SharePoint settings only when
                // the template is browser-enabled; otherwise the existing save settings are kept.
                if (value != null && value.DeploymentLocation == FormTemplateLocations.SharePoint &&
                    value.DeployBrowserEnable == true)
                {
                    this._saveFormLocation = FormTemplateLocations.SharePoint;
                    this._saveFormSPSiteUrl = value.DeploymentSPSiteUrl.Clone<K2Field>();
                    this._saveFormDocumentLibraryTitle = value.DeploymentFormLibraryTitle.Clone<K2Field>();
                }
            }
        }

        public string FormTemplateView
        {
            get { return this._formTemplateView; }
            set { OnNotifyPropertyChanged("FormTemplateView", ref _formTemplateView, value); }
        }

        public bool UseCurrentTaskPaneOptions
        {
            get { return this._useCurrentTaskPaneOptions; }
            set { OnNotifyPropertyChanged("UseCurrentTaskPaneOptions", ref _useCurrentTaskPaneOptions, value); }
        }

        public bool ShowViewProcessFlowLink
        {
            get { return this._showViewProcessFlowLink; }
            set { OnNotifyPropertyChanged("ShowViewProcessFlowLink", ref _showViewProcessFlowLink, value); }
        }

        public bool UseCachedFlow
        {
            get { return this._useCachedFlow; }
            set { OnNotifyPropertyChanged("UseCachedFlow", ref _useCachedFlow, value); }
        }

        public bool SaveForm
        {
            get { return this._saveForm; }
        }

        public FormTemplateLocations SaveFormLocation
        {
            get { return this._saveFormLocation; }
            set 
            { 
                OnNotifyPropertyChanged("SaveFormLocation", ref _saveFormLocation, value);
                // For example, setting None makes SaveForm false and any other location makes it
                // true.
                OnNotifyPropertyChanged("SaveInfoPathForm", ref _saveForm, (value == FormTemplateLocations.None)? false : true);
            }
        }

        public K2Field SaveFormPath
        {
            get 
            {
                // Created on demand so callers never get null; OnSave reads the field, so a field
                // created here with no parts is not written.
                if (this._saveFormPath == null)
                    this._saveFormPath = new K2Field();
                return this._saveFormPath; 
            }
            set { OnNotifyPropertyChanged("SaveFormPath", ref _saveFormPath, value); }
        }

        public K2Field SaveFormSPSiteUrl
        {
            get 
            {
                if (this._saveFormSPSiteUrl == null)
                    this._saveFormSPSiteUrl = new K2Field();
                return this._saveFormSPSiteUrl; 
            }
            set { OnNotifyPropertyChanged("SaveFormSPSiteUrl", ref _saveFormSPSiteUrl, value); }
        }

        public K2Field SaveFormDocumentLibraryTitle
        {
            get
            {
                if (this._saveFormDocumentLibraryTitle == null)
                    this._saveFormDocumentLibraryTitle = new K2Field();
                return this._saveFormDocumentLibraryTitle;
            }
            set { OnNotifyPropertyChanged("SaveFormDocumentLibraryTitle", ref _saveFormDocumentLibraryTitle, value); }
        }

        /// <summary>
        /// Reading FormTemplate here may trigger its lazy resolution; with no template the result
        /// is false.
        /// </summary>
        public bool OpenAsWebPage
        {
            get
            {
                if (this.FormTemplate == null)
                    return false;

                return this.FormTemplate.OpenAsWebPage;
            }
        }

        public InfoPathProcessPropertyWizardDefinition IpProcess
        {
            get
            {
                //
                // Load the InfoPath process properties
                //
                if (this.Event != null && this.Event.Activity != null && this.Event.Activity.Process != null)
                    this._ipProcess = InfoPathProcessPropertyWizardDefinition.GetOjbect(this.Event.Activity.Process);

                return this._ipProcess;
            }
        }
        
        public bool RunWizardInAdvanced
        {
            get { return _runWizardInAdvanced; }
            set { OnNotifyPropertyChanged("RunWizardInAdvanced", ref _runWizardInAdvanced, value); }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Each value is read only if present, so absent properties keep the defaults set by the
        /// constructor and field initialisers.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            //
            // InfoPath
            //
            if (content.HasProperty("FormTemplateKey"))
                this.FormTemplateKey = content.GetPropertyAsString("FormTemplateKey");
            if (content.HasProperty("FormTemplateView"))
                this.FormTemplateView = content.GetPropertyAsString("FormTemplateView");
            // FormTemplateKey is loaded first so that a later FormTemplate getter call can resolve
            // by key; OnSave here writes only the key, so this branch runs only for content that
            // holds a template object.
            if (content.HasProperty("FormTemplate"))
                this.FormTemplate = (FormTemplateItem)content.GetPropertyAsPersistableObject("FormTemplate");
            if (content.HasProperty("UseCurrentTaskPaneOptions"))
                this.UseCurrentTaskPaneOptions = content.GetPropertyAsBoolean("UseCurrentTaskPaneOptions");
            if (content.HasProperty("ShowViewProcessFlowLink"))
                this.ShowViewProcessFlowLink = content.GetPropertyAsBoolean("ShowViewProcessFlowLink");
            if (content.HasProperty("UseCachedFlow"))
                this.UseCachedFlow = content.GetPropertyAsBoolean("UseCachedFlow");
            // Loaded after FormTemplate so that a stored save location overrides the one the
            // FormTemplate setter may have copied from a SharePoint template.
            if (content.HasProperty("SaveFormLocation"))
                this.SaveFormLocation = (FormTemplateLocations)content.GetPropertyAsEnum("SaveFormLocation", typeof(FormTemplateLocations));
            if (content.HasProperty("SaveFormPath"))
                this.SaveFormPath = (K2Field)content.GetPropertyAsPersistableObject("SaveFormPath");
            // Likewise replaces any site URL copied by the FormTemplate setter above.
            if (content.HasProperty("SaveFormSPSiteUrl"))
                this.SaveFormSPSiteUrl = (K2Field)content.GetPropertyAsPersistableObject("SaveFormSPSiteUrl");
            if (content.HasProperty("SaveFormDocumentLibraryTitle"))
                this.SaveFormDocumentLibraryTitle = (K2Field)content.GetPropertyAsPersistableObject("SaveFormDocumentLibraryTitle");
            if (content.HasProperty("RunWizardInAdvanced")) 
                this.RunWizardInAdvanced = content.GetPropertyAsBoolean("RunWizardInAdvanced");
        }

        /// <summary>
        /// Writes only settings that differ from their defaults, except RunWizardInAdvanced, so
        /// OnLoad leaves absent ones at their defaults.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);            

            //
            // InfoPath 
            //
            if (this._formTemplate != null)
                this._formTemplateKey = FormTemplateItem.GetKey(this._formTemplate);
            if (!string.IsNullOrEmpty(this._formTemplateKey))
                content.SetProperty("FormTemplateKey", this._formTemplateKey);
            if (!string.IsNullOrEmpty(this._formTemplateView))
                content.SetProperty("FormTemplateView", this._formTemplateView);
            if (this._useCurrentTaskPaneOptions)
                content.SetProperty("UseCurrentTaskPaneOptions", this._useCurrentTaskPaneOptions);
            if (this._showViewProcessFlowLink)
                content.SetProperty("ShowViewProcessFlowLink", this._showViewProcessFlowLink);
            if (this._useCachedFlow)
                content.SetProperty("UseCachedFlow", this._useCachedFlow);
            // A location equal to the enum's default value is not written, and OnLoad then leaves
            // the field at that default.
            if (this._saveFormLocation != default(FormTemplateLocations))
                content.SetProperty("SaveFormLocation", _saveFormLocation);
            // Fields with no parts are skipped, so an empty field is stored as absent and comes
            // back from the lazy getter as a new empty field.
            if (this._saveFormPath != null && this._saveFormPath.Parts.Count > 0)
                content.SetProperty("SaveFormPath", this._saveFormPath);
            if (this._saveFormSPSiteUrl != null && this._saveFormSPSiteUrl.Parts.Count > 0)
                content.SetProperty("SaveFormSPSiteUrl", this._saveFormSPSiteUrl);
            if (this._saveFormDocumentLibraryTitle != null && this._saveFormDocumentLibraryTitle.Parts.Count > 0)
                content.SetProperty("SaveFormDocumentLibraryTitle", this._saveFormDocumentLibraryTitle);
            // Written unconditionally, unlike the other flags, so OnLoad always finds it.
            content.SetProperty("RunWizardInAdvanced", _runWizardInAdvanced);
        }

        /// <summary>
        /// Disposes the three K2Field objects the event holds only when disposing; all references
        /// are cleared in either case, and the template and process definition are released without
        /// being disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._saveFormSPSiteUrl != null)
                    this._saveFormSPSiteUrl.Dispose();
                if (this._saveFormDocumentLibraryTitle != null)
                    this._saveFormDocumentLibraryTitle.Dispose();
                if (this._saveFormPath != null)
                    this._saveFormPath.Dispose();
            }

            this._formTemplateKey = null;
            this._formTemplateView = null;
            this._saveFormSPSiteUrl = null;
            this._saveFormDocumentLibraryTitle = null;
            this._saveFormPath = null;
            this._ipProcess = null;
            this._formTemplate = null;
            base.Dispose(disposing);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The clone gets the template as a key, not an object, so it resolves its template lazily
        /// against its own process's definition.
        /// </summary>
        public override T Clone<T>()
        {
            InfoPathClientEventItem c = base.Clone<InfoPathClientEventItem>();

            //
            // InfoPath
            //
            c.FormTemplateKey = (this._formTemplate != null) ? FormTemplateItem.GetKey(this._formTemplate) : this._formTemplateKey;
            c.FormTemplateView = this._formTemplateView;
            c.UseCurrentTaskPaneOptions = this._useCurrentTaskPaneOptions;
            c.ShowViewProcessFlowLink = this._showViewProcessFlowLink;
            c.UseCachedFlow = this._useCachedFlow;
            // Assigned through the property so the clone's SaveForm flag is derived from the
            // location as well.
            c.SaveFormLocation = this._saveFormLocation;
            c.RunWizardInAdvanced = this._runWizardInAdvanced;
            // Each K2Field is cloned, so the copy does not hold the same field objects as this
            // event.
            if (this._saveFormPath != null)
                c.SaveFormPath = this._saveFormPath.Clone<K2Field>();
            if (this._saveFormSPSiteUrl != null)
                c.SaveFormSPSiteUrl = this._saveFormSPSiteUrl.Clone<K2Field>();
            if (this._saveFormDocumentLibraryTitle != null)
                c.SaveFormDocumentLibraryTitle = this._saveFormDocumentLibraryTitle.Clone<K2Field>();

            return c as T;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Adds nothing beyond the base preparation.
        /// </summary>
        protected override void OnPrepareForDeployment(DeploymentPackage package)
        {
            base.OnPrepareForDeployment(package);
        }

        /// <summary>
        /// The base runs first, then the InfoPath entries are written over the extender
        /// configuration.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            this.UpdateConfigurationFields();
        }

        /// <summary>
        /// The base runs first, then the extender's code files are loaded if it has none.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
            this.UpdateExtenderFiles();
        }

        /// <summary>
        /// Built fresh on each read by GetReferences.
        /// </summary>
        protected override string[] References
        {
            get { return GetReferences(); }
        }

        /// <summary>
        /// Returns the base paths in order with the template file's design-time path appended; for
        /// example two base paths give three entries, the template last.
        /// </summary>
        protected override string[] PrepareForPackaging()
        {
            string[] paths = base.PrepareForPackaging();
            List<string> files = new List<string>();
            foreach (string path in paths)
                files.Add(path);

            files.Add(FormTemplate.Path.DesignTimeValue);

            return files.ToArray();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Called once by the constructor; the save-form fields start as empty K2Field objects, so
        /// OnSave skips them until parts are added.
        /// </summary>
        private void InitializeProperties()
        {
            //set up the extender
            this.Extender = new WindowsWorkflowExtender();
            this._saveFormPath = new K2Field();
            this._saveFormSPSiteUrl = new K2Field();
            this._saveFormDocumentLibraryTitle = new K2Field();
            
        }

        /// <summary>
        /// Does nothing without an extender, a configuration or a template; otherwise every value
        /// is written as a K2Field, with flags and names stored as text such as "True" or "False".
        /// </summary>
        private void UpdateConfigurationFields()
        {

            if (this.Extender == null || this.Extender.Configuration == null ||
                this.FormTemplate == null)
                return;

            //
            // InfoPath property settings
            //
            string xmlFieldText;
            // Three cases: no web-service URL gives an empty field; SharePoint or WebServer
            // deployment gives the site URL followed by the layouts suffix; any other location
            // uses the template's own web-service URL.
            if (this.FormTemplate.InfoPathWebServiceSiteUrl == null)
                this.Extender.Configuration["InfoPathWebServiceSiteUrl"] = new K2Field(this);
            else if (this.FormTemplate.DeploymentLocation == FormTemplateLocations.SharePoint || this.FormTemplate.DeploymentLocation == FormTemplateLocations.WebServer)
            {
                // For example a site URL part followed by "/_layouts/K2" as a second part.
                K2Field siteUrl = new K2Field(this);
                siteUrl.Parts.Add(this.FormTemplate.DeploymentSPSiteUrl);
                siteUrl.Parts.Add(layoutsK2);
                this.Extender.Configuration["InfoPathWebServiceSiteUrl"] = siteUrl;
            }
            else
                this.Extender.Configuration["InfoPathWebServiceSiteUrl"] = this.FormTemplate.InfoPathWebServiceSiteUrl;
            this.Extender.Configuration["FormTemplateView"] = new K2Field(new K2FieldPart[] { new ValueTypePart(this.FormTemplateView) });
            this.Extender.Configuration["UseCurrentTaskPaneOptions"] = new K2Field(new K2FieldPart[] { new ValueTypePart(this.UseCurrentTaskPaneOptions.ToString()) });
            this.Extender.Configuration["ShowViewProcessFlowLink"] = new K2Field(new K2FieldPart[] { new ValueTypePart(this.ShowViewProcessFlowLink.ToString()) });
            this.Extender.Configuration["UseCachedFlow"] = new K2Field(new K2FieldPart[] { new ValueTypePart(this.UseCachedFlow.ToString()) });
            // DisableSubmitButton gets the same text as AllowAnyUserToFinishEvent below.
            this.Extender.Configuration["DisableSubmitButton"] = new K2Field(new K2FieldPart[] { new ValueTypePart(this.AllowAnyUserToFinishEvent.ToString()) });
            // The location is stored by its enum name rather than its numeric value.
            this.Extender.Configuration["DeploymentLocation"] = new K2Field(new K2FieldPart[] { new ValueTypePart(Enum.GetName(typeof(FormTemplateLocations), this.FormTemplate.DeploymentLocation)) });
            // A null template field is replaced by an empty field created for this event.
            if (this.FormTemplate.DeploymentPath == null)
                this.Extender.Configuration["DeploymentPath"] = new K2Field(this);
            else
                this.Extender.Configuration["DeploymentPath"] = this.FormTemplate.DeploymentPath;
            this.Extender.Configuration["DeploymentFileVersion"] = new K2Field(new K2FieldPart[] { new ValueTypePart(this.FormTemplate.DeploymentFileVersion) });
            if (this.FormTemplate.DeploymentSPSiteUrl == null)
                this.Extender.Configuration["DeploymentSPSiteUrl"] = new K2Field(this);
            else
                this.Extender.Configuration["DeploymentSPSiteUrl"] = this.FormTemplate.DeploymentSPSiteUrl;
            this.Extender.Configuration["AddAsContentType"] = new K2Field(new K2FieldPart[] { new ValueTypePart(this.FormTemplate.AddAsContentType.ToString()) });
            // None is stored as "-1"; every other location is stored by its enum name.
            if (this.SaveFormLocation == FormTemplateLocations.None)
                this.Extender.Configuration["SaveFormLocation"] = new K2Field(new K2FieldPart[] { new ValueTypePart("-1") });
            else
                this.Extender.Configuration["SaveFormLocation"] = new K2Field(new K2FieldPart[] { new ValueTypePart(Enum.GetName(typeof(FormTemplateLocations), this.SaveFormLocation)) });
            // Because the getter creates a field on demand, this check sees a non-null value and
            // passes on the event's own field.
            if (this.SaveFormSPSiteUrl == null)
                this.Extender.Configuration["SaveFormSPSiteUrl"] = new K2Field(this);
            else
                this.Extender.Configuration["SaveFormSPSiteUrl"] = this.SaveFormSPSiteUrl;
            if (this.SaveFormDocumentLibraryTitle == null)
                this.Extender.Configuration["SaveFormDocumentLibraryTitle"] = new K2Field(this);
            else
                this.Extender.Configuration["SaveFormDocumentLibraryTitle"] = this.SaveFormDocumentLibraryTitle;
            this.Extender.Configuration["OpenAsWebPage"] = new K2Field(new K2FieldPart[] { new ValueTypePart(this.OpenAsWebPage.ToString()) });
            // The value written is the template's DeployBrowserEnable as text; "false" is set
            // first as the default.
            this.Extender.Configuration["DeployBrowserEnable"] = new K2Field(new K2FieldPart[] { new ValueTypePart("false") });
            if (this.FormTemplate != null)
                this.Extender.Configuration["DeployBrowserEnable"] = new K2Field(new K2FieldPart[] {new ValueTypePart(this.FormTemplate.DeployBrowserEnable.ToString()) });
            this.Extender.Configuration["AllowAnyUserToFinishEvent"] = new K2Field(new K2FieldPart[] { new ValueTypePart(this.AllowAnyUserToFinishEvent.ToString()) });
            // Empty text is written when there is no template; otherwise the template's
            // XmlFieldName is written.
            xmlFieldText = string.Empty;
            if (this.FormTemplate != null)
                xmlFieldText = this.FormTemplate.XmlFieldName;
            this.Extender.Configuration["XmlFieldName"] = new K2Field(new K2FieldPart[] { new ValueTypePart(xmlFieldText) });
            // The XML list built by GetMainDataSourceSOMethodsXml is stored as a single text
            // value.
            this.Extender.Configuration["MainDataSourceSOMethods"] = new K2Field(new K2FieldPart[] { new ValueTypePart(GetMainDataSourceSOMethodsXml()) });

            // The connection string is referenced through an artifact library part and wrapped as
            // a string configuration setting.
            this.Extender.Configuration["SmartObjectServerConnectionString"] = ConfigSettingFactory.CreateField<string>(new K2Field(new K2FieldPart[]{new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString())}));
        }

        /// <summary>
        /// Builds one Method element per main data source method key, for example two keys give two
        /// Method elements inside MainDataSourceSOMethods; with no methods only the empty outer
        /// element is returned. It reads _formTemplate directly, so the template must already be
        /// resolved, as UpdateConfigurationFields does first.
        /// </summary>
        public string GetMainDataSourceSOMethodsXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<MainDataSourceSOMethods>");
            _formTemplate.SOMethods.ExecuteForMainDataSourceMethods(m => sb.Append("<Method>" + m.GetKey() + "</Method>"));
            sb.Append("</MainDataSourceSOMethods>");
            return sb.ToString();
        }

        /// <summary>
        /// Loads code files only when the extender has none yet, so repeated builds do not add the
        /// same files again.
        /// </summary>
        private void UpdateExtenderFiles()
        {
            if (this.Extender != null && this.Extender.Process != null &&
                this.Extender.CodeFiles != null && this.Extender.CodeFiles.Count < 1)
            {
                try
                {
                    //add this InfoPathClientData Extender important files
                    string path = "InfoPath." + this.GetType().Name + "\\" + "EventItem";
                    foreach (CodeFile codeFile in new CodeFileResolver(this.Extender, path).GetCodeFilesFromDisk())
                    {
                        this.Extender.CodeFiles.Add(codeFile);
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Returns three references: System.Web.Services by name, and two assemblies resolved from
        /// the configuration folder.
        /// </summary>
        private string[] GetReferences()
        {
            List<string> paths = new List<string>();
            paths.Add(@"System.Web.Services.dll");
            paths.Add(Path.Combine(ConfigurationManager.ConfigurationFolder, @"SourceCode.SharePoint.WebServices.Client.dll"));
            paths.Add(Path.Combine(ConfigurationManager.ConfigurationFolder, @"SourceCode.HostClientAPI.dll"));
            return paths.ToArray();
        }
        #endregion
    }
}
