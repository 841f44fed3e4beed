using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.Common.Utilities;
using System.Xml;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Common.Authentication;
using System.Net;
using System.IO;
using System.Reflection;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.SucceedingRule;
using SourceCode.Workflow.Common.Validation;
using SourceCode.Workflow.Common.WorkflowIntegration;


namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client
{
    using Process = SourceCode.Workflow.Authoring.Process;

    /// <summary>
    /// Extender, Event and the load, save, build and dispose hooks overridden below come from the
    /// EventItem base class, not from this class.
    /// </summary>
    public class SharePointEventItem : EventItem
    {
        #region Fields

        private bool _isModeration;
        private TaskForm _taskForm;
        private K2Field _siteURL;
        private K2Field _defaultAction;
        private K2Field _taskTitle;
        private bool _wizardCompleted;
        /// <summary>
        /// OnSave treats -1 as "nothing selected" and omits the key, but the field starts at 0, so
        /// a fresh item saves ActionSelected = 0.
        /// </summary>
        private int _actionSelected;
        private WFIntegrationPropertyWizardDefinition _processDefinition;
        private Guid _siteId;
        private K2Field _featureId;
        private Guid _workflowTemplateId;
        private Guid _workflowAssociationId;
        /// <summary>
        /// Exposed as LayoutPage; it is cloned and disposed, but OnSave and OnLoad do not handle
        /// it.
        /// </summary>
        private K2Field _layouts;
        private K2Field _k2WorkflowListId;
        private bool _setParticipantsPermission;
        private K2Field _participantsPermission;
        private bool _setOriginatorPermission;
        private K2Field _originatorPermission;
        private bool _resetRoleInheritance;
        /// <summary>
        /// The constructor gives this list the item as its owner; OnLoad fills it in place rather
        /// than replacing it.
        /// </summary>
        private PersistableObjectList<TaskMapping> _taskMappingCollection;
        private Process _process;
        private ASPNETSinglePageGenerationProperties _aspnetSinglePageGenerationProperties;
        private bool _runInAdvancedMode;
        /// <summary>
        /// Set without change notification and not persisted, so it only affects the current
        /// session; Execute reads it to decide whether to call GenerateForms.
        /// </summary>
        private bool _generateFormsFlag;
        /// <summary>
        /// Created lazily by the RuntimeFields getter with this item as owner, and persisted as a
        /// list property.
        /// </summary>
        private RuntimeFieldCollection _runtimeFields;

        #endregion
        #region Construction

        /// <summary>
        /// Creates every owned object up front; TaskForm, ASPNETSinglePageGenerationProperties and
        /// TaskMappingCollection receive this item. The lazy getters, by contrast, use
        /// parameterless constructors and do not receive this item.
        /// </summary>
        public SharePointEventItem()
        {
            // PrepareConfigurationForBuild and PrepareCodeFiles both write into this extender, so
            // it must exist before any build step runs.
            this.Extender = new WindowsWorkflowExtender();
            this.TaskForm = new TaskForm(this);
            this.TaskTitle = new K2Field();
            this.FeatureId = new K2Field();
            this.K2WorkflowListId = new K2Field();
            this.SiteURL = new K2Field();
            this.DefaultAction = new K2Field();
            this.ParticipantsPermission = new K2Field();
            this.OriginatorPermission = new K2Field();
            this.ProcessDefinition = new WFIntegrationPropertyWizardDefinition();
            this.ASPNETSinglePageGenerationProperties = new ASPNETSinglePageGenerationProperties(this);
            this.TaskMappingCollection = new PersistableObjectList<TaskMapping>(this);
        }

        #endregion

        #region Properties

        public bool IsModeration
        {
            get { return _isModeration; }
            set { this.OnNotifyPropertyChanged("IsModeration", ref _isModeration, value); }
        }

        public TaskForm TaskForm
        {
            get
            {               
                // When the field has been cleared, for example after Dispose, the getter recreates
                // the form with the parameterless constructor through the notifying setter.
                if (_taskForm == null)
                    this.TaskForm = new TaskForm();
                return _taskForm;
            }
            set { this.OnNotifyPropertyChanged("TaskForm", ref _taskForm, value); }
        }

        public K2Field SiteURL
        {
            get
            {
                if (_siteURL == null)
                    this.SiteURL = new K2Field();
                return _siteURL;
            }
            set { this.OnNotifyPropertyChanged("SiteURL", ref _siteURL, value); }
        }

        public K2Field DefaultAction
        {
            get
            {
                if (_defaultAction == null)
                    this.DefaultAction = new K2Field();
                return _defaultAction;
            }
            set { this.OnNotifyPropertyChanged("DefaultAction", ref _defaultAction, value); }
        }

        public K2Field TaskTitle
        {
            get
            {
                if (_taskTitle == null)
                    this.TaskTitle = new K2Field();
                return _taskTitle;
            }
            set { this.OnNotifyPropertyChanged("TaskTitle", ref _taskTitle, value); }
        }

        public bool WizardCompleted
        {
            get { return _wizardCompleted; }
            set { this.OnNotifyPropertyChanged("WizardCompleted", ref _wizardCompleted, value); }
        }

        public int ActionSelected
        {
            get { return _actionSelected; }
            set { this.OnNotifyPropertyChanged("ActionSelected", ref _actionSelected, value); }
        }

        public WFIntegrationPropertyWizardDefinition ProcessDefinition
        {
            get
            {
                if (_processDefinition == null)
                    this.ProcessDefinition = new WFIntegrationPropertyWizardDefinition();
                return _processDefinition;
            }
            set { this.OnNotifyPropertyChanged("ProcessDefinition", ref _processDefinition, value); }
        }

        public Guid SiteId
        {
            get { return _siteId; }
            set { this.OnNotifyPropertyChanged("SiteId", ref _siteId, value); }
        }

        public K2Field FeatureId
        {
            get
            {
                if (_featureId == null)
                    this.FeatureId = new K2Field();
                return _featureId;
            }
            set { this.OnNotifyPropertyChanged("FeatureId", ref _featureId, value); }
        }

        public Guid WorkflowTemplateId
        {
            get { return _workflowTemplateId; }
            set { this.OnNotifyPropertyChanged("WorkflowTemplateId", ref _workflowTemplateId, value); }
        }

        public Guid WorkflowAssociationId
        {
            get { return _workflowAssociationId; }
            set { this.OnNotifyPropertyChanged("WorkflowAssociationId", ref _workflowAssociationId, value); }
        }

        /// <summary>
        /// Raises its change notification under the name "Layouts", not "LayoutPage", so listeners
        /// must match that string.
        /// </summary>
        public K2Field LayoutPage
        {
            get
            {
                if (_layouts == null)
                    this.LayoutPage = new K2Field();
                return _layouts;
            }
            set { this.OnNotifyPropertyChanged("Layouts", ref _layouts, value); }
        }

        public K2Field K2WorkflowListId
        {
            get
            {
                if (_k2WorkflowListId == null)
                    K2WorkflowListId = new K2Field();
                return _k2WorkflowListId;
            }
            set { this.OnNotifyPropertyChanged("K2WorkflowListId", ref _k2WorkflowListId, value); }
        }

        /// <summary>
        /// Returns the same value as the Process property below: the process reached through
        /// Event.Activity.
        /// </summary>
        public Process ParentProcess
        {
            get { return this.Process; }
        }

        public bool SetParticipantsPermission
        {
            get { return _setParticipantsPermission; }
            set { this.OnNotifyPropertyChanged("SetParticipantsPermission", ref _setParticipantsPermission, value); }
        }

        public K2Field ParticipantsPermission
        {
            get
            {
                if (_participantsPermission == null)
                    this.ParticipantsPermission = new K2Field();
                return _participantsPermission;
            }
            set { this.OnNotifyPropertyChanged("ParticipantsPermission", ref _participantsPermission, value); }
        }

        public bool SetOriginatorPermission
        {
            get { return _setOriginatorPermission; }
            set { this.OnNotifyPropertyChanged("SetOriginatorPermission", ref _setOriginatorPermission, value); }
        }

        public K2Field OriginatorPermission
        {
            get
            {
                if (_originatorPermission == null)
                    this.OriginatorPermission = new K2Field();
                return _originatorPermission;
            }
            set { this.OnNotifyPropertyChanged("OriginatorPermission", ref _originatorPermission, value); }
        }

        public bool ResetRoleInheritance
        {
            get { return _resetRoleInheritance; }
            set { this.OnNotifyPropertyChanged("ResetRoleInheritance", ref _resetRoleInheritance, value); }
        }

        public PersistableObjectList<TaskMapping> TaskMappingCollection
        {
            get
            {
                if (_taskMappingCollection == null)
                    this.TaskMappingCollection = new PersistableObjectList<TaskMapping>();
                return _taskMappingCollection;
            }
            set { this.OnNotifyPropertyChanged("TaskMappingCollection", ref _taskMappingCollection, value); }
        }

        /// <summary>
        /// Declared here over the base member of the same name; PrepareCodeFiles uses base.Process
        /// explicitly, while Execute's callers pass the process in.
        /// </summary>
        public Process Process
        {
            get
            {

                // Walks Event, then Activity, then Process, and returns null at the first missing
                // link. For example, an event not yet attached to an activity yields null.
                if (this.Event != null)
                    if (this.Event.Activity != null)
                        if (this.Event.Activity.Process != null)
                            return this.Event.Activity.Process;
                return null;
            }
        }

        public ASPNETSinglePageGenerationProperties ASPNETSinglePageGenerationProperties
        {
            get
            {
                if (_aspnetSinglePageGenerationProperties == null)
                    this.ASPNETSinglePageGenerationProperties = new ASPNETSinglePageGenerationProperties();
                return _aspnetSinglePageGenerationProperties;
            }
            set { OnNotifyPropertyChanged("ASPNETSinglePageGenerationProperties", ref _aspnetSinglePageGenerationProperties, value); }
        }

        public bool RunInAdvancedMode
        {
            get { return _runInAdvancedMode; }
            set { this.OnNotifyPropertyChanged("RunInAdvancedMode", ref _runInAdvancedMode, value); }
        }


        public bool GenerateFormsFlag
        {
            get { return _generateFormsFlag; }
            // Writes the field directly, unlike the other setters, so no property-changed
            // notification is raised.
            set { _generateFormsFlag = value; }
        }

        public RuntimeFieldCollection RuntimeFields
        {
            get
            {
                // Assigns the backing field directly rather than through the setter, so the lazy
                // creation raises no change notification.
                if (_runtimeFields == null)
                    _runtimeFields = new RuntimeFieldCollection(this);

                return _runtimeFields;
            }
            set { this.OnNotifyPropertyChanged("RuntimeFields", ref _runtimeFields, value); }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The base class loads first. Each key is read only if present, because OnSave omits
        /// default values; a missing key leaves the constructor's default in place.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("TaskForm"))
                this.TaskForm = (TaskForm)content.GetPropertyAsPersistableObject("TaskForm");

            if (content.HasProperty("WizardCompleted"))
                this.WizardCompleted = content.GetPropertyAsBoolean("WizardCompleted");

            if (content.HasProperty("ActionSelected"))
                this.ActionSelected = content.GetPropertyAsInteger("ActionSelected");

            if (content.HasProperty("FeatureId"))
                this.FeatureId = (K2Field)content.GetPropertyAsPersistableObject("FeatureId");

            // The GUIDs are stored as strings and parsed with new Guid(string), which throws
            // FormatException on malformed text and aborts the rest of the load.
            if (content.HasProperty("SiteId"))
                this.SiteId = new Guid(content.GetPropertyAsString("SiteId"));

            if (content.HasProperty("K2WorkflowListId"))
                this.K2WorkflowListId = (K2Field)content.GetPropertyAsPersistableObject("K2WorkflowListId");

            if (content.HasProperty("TaskTitle"))
                this.TaskTitle = (K2Field)content.GetPropertyAsPersistableObject("TaskTitle");

            if (content.HasProperty("SiteURL"))
                this.SiteURL = (K2Field)content.GetPropertyAsPersistableObject("SiteURL");

            if (content.HasProperty("DefaultAction"))
                this.DefaultAction = (K2Field)content.GetPropertyAsPersistableObject("DefaultAction");

            if (content.HasProperty("WorkflowAssociationId"))
                this.WorkflowAssociationId = new Guid(content.GetPropertyAsString("WorkflowAssociationId"));

            if (content.HasProperty("WorkflowTemplateId"))
                this.WorkflowTemplateId = new Guid(content.GetPropertyAsString("WorkflowTemplateId"));

            if (content.HasProperty("SetParticipantsPermission"))
                this.SetParticipantsPermission = (bool)content.GetPropertyAsBoolean("SetParticipantsPermission");

            if (content.HasProperty("ParticipantsPermission"))
                this.ParticipantsPermission = (K2Field)content.GetPropertyAsPersistableObject("ParticipantsPermission");

            if (content.HasProperty("SetOriginatorPermission"))
                this.SetOriginatorPermission = (bool)content.GetPropertyAsBoolean("SetOriginatorPermission");

            if (content.HasProperty("OriginatorPermission"))
                this.OriginatorPermission = (K2Field)content.GetPropertyAsPersistableObject("OriginatorPermission");

            if (content.HasProperty("IsModeration"))
                this.IsModeration = (bool)content.GetPropertyAsBoolean("IsModeration");

            if (content.HasProperty("ASPNETSinglePageGenerationProperties"))
                this.ASPNETSinglePageGenerationProperties = (ASPNETSinglePageGenerationProperties)content.GetPropertyAsPersistableObject("ASPNETSinglePageGenerationProperties");

            if (content.HasProperty("RunInAdvancedMode"))
                this.RunInAdvancedMode = content.GetPropertyAsBoolean("RunInAdvancedMode");

            // The getter ensures the collection exists, and GetListProperty fills it in place, so
            // the owner set in the constructor is kept.
            if (content.HasProperty("TaskMappingCollection"))
                content.GetListProperty("TaskMappingCollection", this.TaskMappingCollection);

            if (content.HasProperty("RuntimeFields"))
                content.GetListProperty("RuntimeFields", this.RuntimeFields);
        }

        /// <summary>
        /// The base class saves first. Booleans are written only when true and K2Fields only when
        /// non-empty. For example, WizardCompleted = false writes nothing, and OnLoad then keeps
        /// the default false.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (_taskForm != null)
                content.SetProperty("TaskForm", _taskForm);

            if (_wizardCompleted)
                content.SetProperty("WizardCompleted", _wizardCompleted);

            // -1 is the only ActionSelected value left out of the saved content.
            if (_actionSelected != -1)
                content.SetProperty("ActionSelected", _actionSelected);

            if (!K2Field.IsNullOrEmpty(_featureId))
                content.SetProperty("FeatureId", _featureId);

            if (!K2Field.IsNullOrEmpty(_k2WorkflowListId))
                content.SetProperty("K2WorkflowListId", _k2WorkflowListId);

            // The three GUID values are written in string form, which OnLoad parses back with new
            // Guid(string).
            if (_siteId != null)
                content.SetProperty("SiteId", _siteId.ToString());

            if (!K2Field.IsNullOrEmpty(_taskTitle))
                content.SetProperty("TaskTitle", _taskTitle);

            if (!K2Field.IsNullOrEmpty(_siteURL))
                content.SetProperty("SiteURL", _siteURL);

            if (!K2Field.IsNullOrEmpty(_defaultAction))
                content.SetProperty("DefaultAction", _defaultAction);

            if (_workflowAssociationId != null)
                content.SetProperty("WorkflowAssociationId", _workflowAssociationId.ToString());

            if (_workflowTemplateId != null)
                content.SetProperty("WorkflowTemplateId", _workflowTemplateId.ToString());

            if (_setParticipantsPermission)
                content.SetProperty("SetParticipantsPermission", _setParticipantsPermission);

            if (!K2Field.IsNullOrEmpty(_participantsPermission))
                content.SetProperty("ParticipantsPermission", _participantsPermission);

            if (_setOriginatorPermission)
                content.SetProperty("SetOriginatorPermission", _setOriginatorPermission);

            if (!K2Field.IsNullOrEmpty(_originatorPermission))
                content.SetProperty("OriginatorPermission", _originatorPermission);

            // List properties are written with SetListProperty so OnLoad can read them back with
            // GetListProperty into the existing collections.
            if (_taskMappingCollection != null)
                content.SetListProperty("TaskMappingCollection", _taskMappingCollection);

            if (_isModeration)
                content.SetProperty("IsModeration", this._isModeration);

            if (_aspnetSinglePageGenerationProperties != null)
                content.SetProperty("ASPNETSinglePageGenerationProperties", _aspnetSinglePageGenerationProperties);

            if (_runInAdvancedMode)
                content.SetProperty("RunInAdvancedMode", _runInAdvancedMode);

            if (_runtimeFields != null)
                content.SetListProperty("RuntimeFields", _runtimeFields);
        }

        /// <summary>
        /// The base configuration is prepared first; then each setting is stored as a string field
        /// under the key the runtime side reads.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {

            base.PrepareConfigurationForBuild();
            this.Extender.Configuration["TaskTitle"] = ConfigSettingFactory.CreateField<string>(this.TaskTitle);
            // Folio is built from the same TaskTitle field, so the folio always matches the task
            // title.
            this.Extender.Configuration["Folio"] = ConfigSettingFactory.CreateField<string>(this.TaskTitle);
            // Stores the XML produced by ActionK2Field, which lists every action name currently on
            // the event.
            this.Extender.Configuration["DefinedActions"] = ConfigSettingFactory.CreateField<string>(this.ActionK2Field());
            this.Extender.Configuration["SiteURL"] = ConfigSettingFactory.CreateField<string>(this.SiteURL);
            this.Extender.Configuration["DefaultAction"] = ConfigSettingFactory.CreateField<string>(this.DefaultAction);
            this.Extender.Configuration["FeatureId"] = ConfigSettingFactory.CreateField<string>(this.FeatureId);
            this.Extender.Configuration["OriginatorPermissionRoleDefId"] = ConfigSettingFactory.CreateField<string>(this.OriginatorPermission);
            this.Extender.Configuration["ParticipantsPermissionRoleDefId"] = ConfigSettingFactory.CreateField<string>(this.ParticipantsPermission);
            // The connection string is passed as an artifact-library field part rather than a
            // literal value, so it is resolved from the SmartObject environment field instead of
            // being fixed at design time.
            this.Extender.Configuration["SmartObjectServerConnectionString"] = ConfigSettingFactory.CreateField<string>(new K2Field(new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString())));
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
            // Returns early when the extender has no process or the item is not attached to an
            // event, because the steps below need both.
            if (this.Extender.Process == null || this.Event == null) { return; }

            // Publishing actions are added before code files are resolved, so they exist whenever
            // a PublishingServerEvent is present anywhere in the process.
            if (base.Process != null && DoesPublishingEventExist(base.Process)) { AddPublishingActions(); }

            // Code files are loaded from disk only when none exist yet, so files already on the
            // extender are kept as they are.
            if (this.Extender.CodeFiles.Count == 0)
            {
                CodeFileResolver codeResolver = new CodeFileResolver(this.Extender, @"WorkflowIntegration.SharePointEventItem\EventItem");
                foreach (CodeFile codeFile in codeResolver.GetCodeFilesFromDisk())
                    this.Extender.CodeFiles.Add(codeFile);
            }
        }

        /// <summary>
        /// Assemblies the generated code is compiled against: two from the configuration folder,
        /// plus System.Web.Services.dll by name.
        /// </summary>
        protected override string[] References
        {
            get
            {
                List<string> references = new List<string>
                {
                    Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll"),
                    Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Common.dll"),
                    "System.Web.Services.dll"
                };
                return references.ToArray();
            }
        }

        /// <summary>
        /// Starts from the base clone, copies value-type settings directly and deep-clones K2Fields
        /// only when non-empty, so empty ones stay as the clone's own defaults. List items are
        /// cloned one by one into the clone's collections.
        /// </summary>
        public override T Clone<T>()
        {
            SharePointEventItem eventClone = base.Clone<SharePointEventItem>();
            eventClone.IsModeration = this.IsModeration;
            if (_taskForm != null)
                eventClone.TaskForm = this.TaskForm.Clone<TaskForm>();
            if (!K2Field.IsNullOrEmpty(_siteURL))
                eventClone.SiteURL = this.SiteURL.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_defaultAction))
                eventClone.DefaultAction = this.DefaultAction.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_taskTitle))
                eventClone.TaskTitle = this.TaskTitle.Clone<K2Field>();
            eventClone.WizardCompleted = this.WizardCompleted;
            eventClone.ActionSelected = this.ActionSelected;
            eventClone.SiteId = this.SiteId;
            if (!K2Field.IsNullOrEmpty(_featureId))
                eventClone.FeatureId = this.FeatureId.Clone<K2Field>();
            eventClone.WorkflowTemplateId = this.WorkflowTemplateId;
            if (!K2Field.IsNullOrEmpty(_k2WorkflowListId))
                eventClone.K2WorkflowListId = this.K2WorkflowListId.Clone<K2Field>();
            eventClone.ResetRoleInheritance = this.ResetRoleInheritance;
            if (!K2Field.IsNullOrEmpty(_originatorPermission))
                eventClone.OriginatorPermission = this.OriginatorPermission.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_participantsPermission))
                eventClone.ParticipantsPermission = this.ParticipantsPermission.Clone<K2Field>();
            eventClone.SetOriginatorPermission = this.SetOriginatorPermission;
            eventClone.SetParticipantsPermission = this.SetParticipantsPermission;
            eventClone.RunInAdvancedMode = this.RunInAdvancedMode;
            eventClone.WorkflowAssociationId = this.WorkflowAssociationId;
            if (_taskMappingCollection != null)
            {
                foreach (TaskMapping mapping in _taskMappingCollection)
                {
                    eventClone.TaskMappingCollection.Add(mapping.Clone<TaskMapping>());
                }
            }
            // Reads through the LayoutPage getter, which creates a default field on the source
            // item when the backing field is null.
            if (this.LayoutPage != null)
                eventClone.LayoutPage = this.LayoutPage.Clone<K2Field>();
            // Also uses the getter, so cloning creates a default generation-properties object on
            // the source if it had none.
            eventClone.ASPNETSinglePageGenerationProperties = this.ASPNETSinglePageGenerationProperties.Clone<ASPNETSinglePageGenerationProperties>();
            if (_runtimeFields != null)
            {
                foreach (RuntimeField field in _runtimeFields)
                {
                    eventClone.RuntimeFields.Add(field.Clone<RuntimeField>());
                }
            }
            return eventClone as T;
        }

        /// <summary>
        /// Owned objects are disposed only when disposing is true, but every reference is nulled in
        /// either case, and the base class is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_taskForm != null)
                    _taskForm.Dispose();
                if (_siteURL != null)
                    _siteURL.Dispose();
                if (_defaultAction != null)
                    _defaultAction.Dispose();
                if (_taskTitle != null)
                    _taskTitle.Dispose();
                if (_featureId != null)
                    _featureId.Dispose();
                if (_layouts != null)
                    _layouts.Dispose();
                if (_k2WorkflowListId != null)
                    _k2WorkflowListId.Dispose();
                if (_aspnetSinglePageGenerationProperties != null)
                    _aspnetSinglePageGenerationProperties.Dispose();
                if (_aspnetSinglePageGenerationProperties != null)
                    _aspnetSinglePageGenerationProperties.Dispose();
                if (_originatorPermission != null)
                    _originatorPermission.Dispose();
                if (_participantsPermission != null)
                    _participantsPermission.Dispose();
                if (_runtimeFields != null)
                {
                    // Each runtime field is disposed before the list is cleared and then disposed
                    // itself.
                    foreach (RuntimeField field in _runtimeFields)
                    {
                        field.Dispose();
                    }
                    _runtimeFields.Clear();
                }
                if(_runtimeFields != null){
                    _runtimeFields.Dispose();
                }
            }
            _taskForm = null;
            _siteURL = null;
            _defaultAction = null;
            _taskTitle = null;
            _featureId = null;
            _layouts = null;
            _k2WorkflowListId = null;
            // The task-mapping list is dropped here without being disposed.
            _taskMappingCollection = null;
            _aspnetSinglePageGenerationProperties = null;
            _originatorPermission = null;
            _participantsPermission = null;
            _runtimeFields = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the event and process XML fields first, then updates an existing InfoPath task
        /// form or generates forms, and finally refreshes start-action fields. That last step runs
        /// after GenerateForms may have renamed the TaskForm.
        /// </summary>
        public void Execute(Process CurrentProcess, Activity CurrentActivity)
        {
            ConfigureEvent configureEvent = new ConfigureEvent();
            configureEvent.AddEventXmlField(CurrentProcess, CurrentActivity);
            configureEvent.AddProcessXmlField(CurrentProcess, this);

            // update the generated task form
            if (ProcessDefinition.FormsTechnology == FormsTechnologies.InfoPath && TaskForm.FormsSource == FormsSources.Existing)
                configureEvent.UpdateAndPublishTaskForm(TaskForm.FilePath.DesignTimeValue);

            //If GenerateFormsFlag is True then go on
            if (GenerateFormsFlag && TaskForm.FormsSource == FormsSources.GeneratedForm)
                GenerateForms(CurrentProcess);

            SharedHelper.UpdateAllTaskEventStartActionFields((SharePointEventItem)this);
        }

        /// <summary>
        /// Calls the site web service at the configured SiteURL and stores the returned site id in
        /// SiteId. The endpoint URL is returned through the out parameter, and the credentials come
        /// from the caller's cache.
        /// </summary>
        public void VerifySiteURL(out string URL, CredentialCache CredCache)
        {
            SourceCode.Workflow.Common.Authentication.WebServices ws = new SourceCode.Workflow.Common.Authentication.WebServices();

            SourceCode.SharePoint.WebServices.K2SPSites sp = new SourceCode.SharePoint.WebServices.K2SPSites();

            K2Uri uri = new K2Uri(this.SiteURL.DesignTimeValue);

            try
            {
                // The endpoint is the formatted site URI with "_vti_bin/K2SPSites.asmx" appended;
                // FormatURI(true) supplies the base the suffix is joined to.
                URL = uri.FormatURI(true) + "_vti_bin/K2SPSites.asmx";
                ws.SetProperties(sp, URL, CredCache, false, DesignHelper.GetSmartObjectServerConnectionString());
                SourceCode.SharePoint.WebServices.K2SPSite Context = sp.GetSiteContext();
                // SiteId changes only when the call succeeds; a failure propagates the exception
                // and leaves the previous SiteId.
                this.SiteId = Context.Id;
            }
            finally
            {
                // The proxy is disposed in the finally block, so it is released whether the call
                // succeeds or throws.
                sp.Dispose();
            }
        }


        /// <summary>
        /// Builds a single-part K2Field that holds an XML list of the event's action names, used
        /// for the "DefinedActions" setting.
        /// </summary>
        private K2Field ActionK2Field()
        {
            K2Field fld = new K2Field();

            XmlDocument doc = new XmlDocument();
            doc.Load(StringToStream(@"<Actions></Actions>"));
            // Appends a nested Actions element under the document's root Actions element; entries
            // go under this nested node.
            XmlNode actions = AddActionTable(doc.DocumentElement, "Actions");
            string actionsString = "";

            if (this.Event != null)
            {

                foreach (EventAction act in this.Event.Actions)
                {

                    actionsString = actionsString + "|" + act.Name;
                    AddActionTableEntry(actions, act.Name, act.Name);

                }
            }
            // The result is the nested element's XML only. For example, actions Approve and Reject
            // give <Actions><Action Name="Approve" Value="Approve" /><Action Name="Reject"
            // Value="Reject" /></Actions>; with no event or no actions the result is <Actions />.
            actionsString = actions.OuterXml.ToString();

            fld.Parts.Add(new ValueTypePart(actionsString));
            return fld;
        }

        /// <summary>
        /// AddPublishingActions
        /// </summary>
        private void AddPublishingActions()
        {
            // Makes sure the event has an Approve and a Reject action, creating them with
            // publishing action items and fresh extenders when missing. Each action, new or
            // existing, then gets its "_Code" setting set to a field holding "<ROOT></ROOT>".
            if (this.Event == null) { return; }

            K2Field code = new K2Field();
            code.Parts.Add(new ValueTypePart("<ROOT></ROOT>"));

            EventAction action = null;
            string actionName = string.Empty;

            // add approve action
            actionName = "Approve";
            if (!this.Event.Actions.Contains(actionName))
            {
                action = new EventAction();
                action.Name = actionName;
                action.ActionItem = new PublishingApproveAction();
                action.ActionItem.Extender = new WindowsWorkflowExtender();
                this.Event.Actions.Add(action);
            }
            else
            {
                // An existing action with this name is reused as it is; only its "_Code"
                // configuration is overwritten below.
                action = this.Event.Actions[actionName];
            }

            if (action != null)
            {
                // Each action receives its own clone, so the two actions never share one field
                // instance.
                action.ActionItem.Extender.Configuration["_Code"] = code.Clone<K2Field>();
            }

            // add decline action
            actionName = "Reject";
            if (!this.Event.Actions.Contains(actionName))
            {
                action = new EventAction();
                action.Name = actionName;
                action.ActionItem = new PublishingDeclineAction();
                action.ActionItem.Extender = new WindowsWorkflowExtender();
                this.Event.Actions.Add(action);
            }
            else
            {
                action = this.Event.Actions[actionName];
            }

            if (action != null)
            {
                action.ActionItem.Extender.Configuration["_Code"] = code.Clone<K2Field>();
            }
        }

        /// <summary>
        /// DoesPublishingEventExist
        /// </summary>
        private bool DoesPublishingEventExist(Process Process)
        {
            // Checks every event of every activity and returns true at the first
            // PublishingServerEvent; a process with no activities or events returns false.
            foreach (Activity activity in Process.Activities)
            {
                foreach (Event eventItem in activity.Events)
                {
                    if (eventItem is SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEvent)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private MemoryStream StringToStream(string StringToConvert)
        {
            int count = int.Parse(StringToConvert.Length.ToString());
            byte[] arr = new byte[StringToConvert.Length];
            UTF8Encoding encoding = new UTF8Encoding();

            // The UTF-8 bytes of the string become a new MemoryStream positioned at 0, ready for
            // XmlDocument.Load.
            return new MemoryStream(encoding.GetBytes(StringToConvert));
        }

        private static XmlNode AddActionTable(XmlNode exportActionTables, string profileName)
        {
            // Always appends a child element named "Actions", whatever profileName holds.
            XmlNode exportActionTable = SharePointEventItem.CreateElement(exportActionTables, "Actions");
            return exportActionTable;
        }

        private static void AddActionTableEntry(XmlNode exportActionTable, string name, string value)
        {
            // Each entry is an Action element whose Name and Value attributes are both set from
            // the arguments.
            XmlElement exportActionTableEntry = SharePointEventItem.CreateElement(exportActionTable, "Action");
            SharePointEventItem.CreateAttribute(exportActionTableEntry, "Name", name);
            SharePointEventItem.CreateAttribute(exportActionTableEntry, "Value", value);
        }

        private static void CreateAttribute(XmlNode node, string name, string val)
        {
            // The attribute must come from the node's owner document before it can be appended;
            // appending before setting Value has the same result.
            XmlAttribute attr = node.OwnerDocument.CreateAttribute(name);
            node.Attributes.Append(attr);
            attr.Value = val;
        }

        private static XmlElement CreateElement(XmlNode parent, string name)
        {
            // The element is created through the parent's owner document and appended as the
            // parent's last child.
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        private string BuildControlFile(string TemplateControl_ascx, ASPNETSinglePageGenerationProperties PageGenerationProperties, bool isAss)
        {

            return "";
        }

        private string BuildClassFile(string TemplateControl_cs, ASPNETSinglePageGenerationProperties PageGenerationProperties)
        {

            return "";
        }


        private string GetControlName(string Type, Process CurrentProcess)
        {
            // Trims both names, turns spaces into underscores, and removes backslashes and forward
            // slashes. For example, project "My Project", process "Expense/Claim" and Type "Task"
            // give "My_Project_ExpenseClaim_Task".
            return CurrentProcess.Project.Name.Trim().Replace(" ",
              "_").Replace(@"\", "").Replace("/", "").ToString() + "_" + CurrentProcess.Name.Trim().Replace(
              " ", "_").Replace(@"\", "").Replace("/", "").ToString() + "_" + Type;
        }

        /// <summary>
        /// Called by the wizard to generate forms for the current process
        /// </summary>
        /// <param name="CurrentProcess"></param>
        public void GenerateForms(Process CurrentProcess)
        {
            try
            {
                // The server and web-service site come from the wizard's ProcessDefinition as
                // clones, so later edits to the definition do not change these properties.
                ASPNETSinglePageGenerationProperties.Server = ProcessDefinition.K2ServerName.Clone<K2Field>();
                ASPNETSinglePageGenerationProperties.Service = ProcessDefinition.WebServicesSiteURL.Clone<K2Field>();
                // The parts are cleared before adding, so repeated generation replaces the page
                // name instead of appending to it.
                ASPNETSinglePageGenerationProperties.PageName.Parts.Clear();
                ASPNETSinglePageGenerationProperties.PageName.Parts.Add(new ValueTypePart(GetControlName("Task", CurrentProcess)));
                // The task form takes a clone of the page name, keeping the two fields
                // independent.
                TaskForm.Name = ASPNETSinglePageGenerationProperties.PageName.Clone<K2Field>();
                K2Field workflowName = new K2Field(CurrentProcess);
                // The workflow name is the project and process names joined by a backslash; for
                // example, project "Sales" and process "Order" give "Sales\Order".
                workflowName.Parts.Add(new ValueTypePart(CurrentProcess.Project.Name + "\\" + CurrentProcess.Name));
                ASPNETSinglePageGenerationProperties.WorkflowName = workflowName.Clone<K2Field>();

                // Creates the skeleton web project folder from the "CSWebsiteWI" template; the
                // returned path is where the pages are written.
                string fullPath = WICommon.GenerateSkeletonWebProjectFolder(CurrentProcess, "CSWebsiteWI");

                ASPNETHelper.GenerateWorkflowIntegration(ASPNETHelper.ClearString(CurrentProcess.Project.Name) + "_"
                            + ASPNETHelper.ClearString(CurrentProcess.Name), fullPath, ASPNETSinglePageGenerationProperties, ASPNETPageTypes.TaskPage);

                // The website path is recorded only after generation succeeds; a failure leaves
                // the previous path in place.
                ASPNETSinglePageGenerationProperties.WebSitePath.Parts.Clear();
                ASPNETSinglePageGenerationProperties.WebSitePath.Parts.Add(new ValueTypePart(fullPath));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true as soon as one runtime field is required; an empty collection returns
        /// false. Reading the property creates the collection if needed.
        /// </summary>
        public bool HasRequiredFields()
        {
            foreach (RuntimeField field in RuntimeFields)
            {
                if (field.Required) { return true; }
            }
            return false;
        }
        private void GenerateTaskField()
        {
            try
            {
                // The XML field is named after the event's activity, which also serves as the
                // duplicate check below.
                XmlField field = new XmlField(this.Event.Activity.Name);
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xmldecl;
                // The declaration carries only version 1.0, with no encoding or standalone
                // attributes.
                xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
                doc.AppendChild(xmldecl);
                XmlElement root = doc.CreateElement("ROOT");
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // Adds xsi:noNamespaceSchemaLocation, which points the document at
                // TaskMappings.xsd.
                XmlAttribute schemaLocation = doc.CreateAttribute("xsi", "noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
                schemaLocation.Value = "TaskMappings.xsd";
                root.SetAttributeNode(schemaLocation);
                foreach (TaskMapping m in TaskMappingCollection)
                {
                    // If a mapping's first part is not a DataFieldPart, reading Scope throws; the
                    // catch below then ends the method with no field added.
                    DataFieldPart dfsPart = m.K2Field.Parts[0] as DataFieldPart;
                    XmlElement node = doc.CreateElement("Field");
                    XmlAttribute attribute = doc.CreateAttribute("Name");
                    attribute.Value = m.Name;
                    node.Attributes.Append(attribute);
                    attribute = doc.CreateAttribute("Scope");
                    attribute.Value = dfsPart.Scope;
                    node.Attributes.Append(attribute);
                    // The Category attribute is added with no value, and XPath and ExtendedXPath
                    // are set to empty.
                    attribute = doc.CreateAttribute("Category");
                    node.Attributes.Append(attribute);
                    attribute = doc.CreateAttribute("XPath");
                    attribute.Value = string.Empty;
                    node.Attributes.Append(attribute);
                    attribute = doc.CreateAttribute("ExtendedXPath");
                    attribute.Value = string.Empty;
                    node.Attributes.Append(attribute);

                    root.AppendChild(node);
                }

                // The root is appended after the declaration, so the declaration stays the first
                // node.
                doc.AppendChild(root);
                field.Value = doc.OuterXml;
                field.MetaData = doc.OuterXml;
                // The schema text is read from the embedded TaskMappings.xsd resource through
                // FieldXSD.
                field.SchemaURI = FieldXSD("TaskMappings");

                // The field is added only if the process has no XML field with the activity's
                // name, so an existing field is never replaced.
                if (!Process.XmlFields.Contains(this.Event.Activity.Name))
                {
                    Process.XmlFields.Add(field);
                }
            }
            catch (Exception Ex)
            {
                string msg = Ex.Message;
            }
        }

        /// <summary>
        /// Reads the manifest resource named Name plus ".xsd" from the assembly that contains
        /// WFIntegrationPropertyWizardDefinition and returns its text. For example, "TaskMappings"
        /// looks up "TaskMappings.xsd"; a missing resource gives a null stream and the read throws.
        /// </summary>
        public string FieldXSD(string Name)
        {
            Stream fStream;
            fStream = Assembly.GetAssembly(typeof(WFIntegrationPropertyWizardDefinition)).GetManifestResourceStream(Name + ".xsd");
            Byte[] myByteArray;
            // The buffer is sized to the full stream length, and the whole resource is read in one
            // call before the stream is closed.
            myByteArray = new Byte[fStream.Length];
            fStream.Read(myByteArray, 0, (int)(fStream.Length));
            fStream.Close();
            ASCIIEncoding AE = new ASCIIEncoding();
            // Decodes as ASCII, so any byte above 127 comes back as a question mark.
            return AE.GetString(myByteArray);
        }
        #endregion
    }
}
