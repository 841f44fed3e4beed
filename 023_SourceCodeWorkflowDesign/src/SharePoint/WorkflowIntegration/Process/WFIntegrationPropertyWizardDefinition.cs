/*
 * Holds the SharePoint workflow-integration settings of a process wizard: the site, list, content
 * type, task and history lists, forms, start options and server fields. It saves and restores them
 * in OnLoad and OnSave, deep-copies them in Clone and releases them in Dispose. At deployment,
 * OnPrepareForDeployment adds a task whose resource is the XML string from GetSettingsAsXmlNode,
 * which flattens each setting into Variable elements. Execute runs after the wizard: it adds the
 * process XML field, builds the web pages through GenerateWebProject when the association form
 * comes from K2, and creates start actions. BuildMetaDataXML asks the SharePoint web services for
 * list or content type fields and turns them into a process XML field plus a metadata field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Design;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.Encoding;
using SourceCode.Workflow.Common.Validation;
using SourceCode.Workflow.Common.WorkflowIntegration;
using ContentType = SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.ContentType;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process {
    /// <summary>
    /// Property wizard definition whose public setters go through OnNotifyPropertyChanged, so
    /// listeners see each change. Most reference-typed properties create a default instance when
    /// read while null, so callers can read them without a null check.
    /// </summary>
    [K2Image(typeof (ProcessClientEventImage))]
    public class WFIntegrationPropertyWizardDefinition : DefaultPropertyWizardDefinition {
        #region Variables

        /// <summary>
        /// Name of the process XML field that CreateSharePointItemXMLFields creates or replaces;
        /// the XmlFieldParts built in BuildXmlMetaDataValue point into a field of this same name,
        /// so both must stay in step.
        /// </summary>
        private const string _spItemName = "SharePoint_Item";

        /// <summary>
        /// The GenerateFormsFlag setter raises no change notification, and OnSave, OnLoad and Clone
        /// never touch this field.
        /// </summary>
        private bool _generateFormsFlag;
        private DesignTimeValues _designTimeValues;
        private bool _wizardHasExecuted;
        /// <summary>
        /// OnSave skips it when it is -1, and Validate requires an associated list title when it is
        /// 0; nothing here sets it, so a new instance starts at 0.
        /// </summary>
        private int _selectedAction;
        private bool _setUserPermissionsOnStart;
        private TargetTypes _targetTypes;
        private FormsTechnologies _formsTechnologies;
        private FormsSources _formsSources;
        /// <summary>
        /// Set to Guid.Empty by InitializeVariables and copied by Clone, but OnSave never writes
        /// it, so it is not restored on load.
        /// </summary>
        private Guid _featureID;
        private K2Field _siteURL;
        private AssociatedList _associatedList;
        private ContentType _associatedContentType;
        private K2Field _associationName;
        private K2Field _associationDescription;
        private TaskList _taskList;
        private HistoryList _historyList;
        private AssociationForm _associationForm;
        private InstantiationForm _instantiationForm;
        /// <summary>
        /// Backing field for AllowStartManually, and the one OnSave and Clone read directly.
        /// </summary>
        private bool _alowStartManually;
        private bool _requireManageListPermission;
        private bool _allowStartOnItemCreated;
        private bool _allowStartOnItemChanged;
        private bool _allowStartOnItemMajorCheckIn;
        private bool _updateInheritedContentTypes;
        private K2Field _folio;
        private K2Field _metaData;
        private K2Field _sharepointItemMetaData;
        private K2Field _k2ServerName;
        private K2Field _k2ManagementServerName;
        private K2Field _webServicesSiteURL;
        private bool _isModeration;
        private ASPNETSinglePageGenerationProperties _aSPNETAssociationPageGenerationProperties;
        private ASPNETSinglePageGenerationProperties _aSPNETInstantiationPageGenerationProperties;
        /// <summary>
        /// Saved only when true, so a loaded definition without the key keeps the default false.
        /// </summary>
        private bool _runInAdvancedMode;
        /// <summary>
        /// Owned collection: Dispose disposes each RuntimeField in it before clearing and disposing
        /// the collection itself.
        /// </summary>
        private RuntimeFieldCollection _runtimeFields;

        #endregion Variables

        #region Properties

        public bool GenerateFormsFlag {
            get { return _generateFormsFlag; }
            set { _generateFormsFlag = value; }
        }

        public DesignTimeValues DesignTimeValues {
            // Lazy creation goes through the property setter, so the new object is announced like
            // any other assignment; unlike InitializeVariables it uses the parameterless
            // constructor.
            get { return _designTimeValues ?? (DesignTimeValues = new DesignTimeValues()); }
            set { OnNotifyPropertyChanged("DesignTimeValues", ref _designTimeValues, value); }
        }

        public bool WizardHasExecuted {
            get { return _wizardHasExecuted; }
            set { OnNotifyPropertyChanged("WizardHasExecuted", ref _wizardHasExecuted, value); }
        }

        /// <summary>
        /// Gets or Sets the action the designer has selected.
        /// </summary>
        public int SelectedAction {
            get { return _selectedAction; }
            // Raises a change notification even for -1, though OnSave leaves -1 out of the stored
            // content.
            set { OnNotifyPropertyChanged("SelectedAction", ref _selectedAction, value); }
        }

        public bool SetUserPermissionsOnStart {
            get { return _setUserPermissionsOnStart; }
            set { OnNotifyPropertyChanged("SetUserPermissionsOnStart", ref _setUserPermissionsOnStart, value); }
        }

        public TargetTypes TargetType {
            get { return _targetTypes; }
            set { OnNotifyPropertyChanged("TargetType", ref _targetTypes, value); }
        }

        public FormsTechnologies FormsTechnology {
            get { return _formsTechnologies; }
            set { OnNotifyPropertyChanged("FormsTechnology", ref _formsTechnologies, value); }
        }

        public FormsSources FormsSource {
            get { return _formsSources; }
            set { OnNotifyPropertyChanged("FormsSource", ref _formsSources, value); }
        }

        public Guid FeatureID {
            get { return _featureID; }
            set { OnNotifyPropertyChanged("FeatureID", ref _featureID, value); }
        }

        public K2Field SiteURL {
            get { return _siteURL ?? (SiteURL = new K2Field()); }
            set { OnNotifyPropertyChanged("K2Field", ref _siteURL, value); }
        }

        public AssociatedList AssociatedList {
            get { return _associatedList ?? (AssociatedList = new AssociatedList()); }
            set { OnNotifyPropertyChanged("AssociatedList", ref _associatedList, value); }
        }

        public ContentType AssociatedContentType {
            get { return _associatedContentType ?? (AssociatedContentType = new ContentType()); }
            set { OnNotifyPropertyChanged("AssociatedContentType", ref _associatedContentType, value); }
        }

        public K2Field AssociationName {
            get { return _associationName ?? (AssociationName = new K2Field()); }
            set { OnNotifyPropertyChanged("AssociationName", ref _associationName, value); }
        }

        public K2Field AssociationDescription {
            get { return _associationDescription ?? (AssociationDescription = new K2Field()); }
            set { OnNotifyPropertyChanged("AssociationDescription", ref _associationDescription, value); }
        }

        public TaskList TaskList {
            get { return _taskList ?? (TaskList = new TaskList()); }
            set { OnNotifyPropertyChanged("TaskList", ref _taskList, value); }
        }

        public HistoryList HistoryList {
            get { return _historyList ?? (HistoryList = new HistoryList()); }
            set { OnNotifyPropertyChanged("HistoryList", ref _historyList, value); }
        }

        public AssociationForm AssociationForm {
            get { return _associationForm ?? (AssociationForm = new AssociationForm()); }
            set { OnNotifyPropertyChanged("AssociationForm", ref _associationForm, value); }
        }

        public InstantiationForm InstantiationForm {
            get { return _instantiationForm ?? (InstantiationForm = new InstantiationForm()); }
            set { OnNotifyPropertyChanged("InstantiationForm", ref _instantiationForm, value); }
        }

        public bool AllowStartManually {
            get { return _alowStartManually; }
            set { OnNotifyPropertyChanged("AllowStartManually", ref _alowStartManually, value); }
        }

        public bool RequireManageListPermission {
            get { return _requireManageListPermission; }
            set { OnNotifyPropertyChanged("RequireManageListPermission", ref _requireManageListPermission, value); }
        }

        public bool AllowStartOnItemCreated {
            get { return _allowStartOnItemCreated; }
            set { OnNotifyPropertyChanged("AllowStartOnItemCreated", ref _allowStartOnItemCreated, value); }
        }

        public bool AllowStartOnItemChanged {
            get { return _allowStartOnItemChanged; }
            set { OnNotifyPropertyChanged("AllowStartOnItemChanged", ref _allowStartOnItemChanged, value); }
        }

        public bool AllowStartOnItemMajorCheckIn {
            get { return _allowStartOnItemMajorCheckIn; }
            set { OnNotifyPropertyChanged("AllowStartOnItemMajorCheckIn", ref _allowStartOnItemMajorCheckIn, value); }
        }

        public bool UpdateInheritedContentTypes {
            get { return _updateInheritedContentTypes; }
            set { OnNotifyPropertyChanged("UpdateInheritedContentTypes", ref _updateInheritedContentTypes, value); }
        }

        public K2Field Folio {
            get { return _folio ?? (Folio = new K2Field()); }
            set { OnNotifyPropertyChanged("Folio", ref _folio, value); }
        }

        public K2Field MetaData {
            get { return _metaData ?? (MetaData = new K2Field()); }
            set { OnNotifyPropertyChanged("MetaData", ref _metaData, value); }
        }

        public K2Field SharePointItemMetaData {
            // Lazy creation assigns the field directly, so unlike most other properties no change
            // notification is raised when the default is made.
            get { return _sharepointItemMetaData ?? (_sharepointItemMetaData = new K2Field()); }
            set { OnNotifyPropertyChanged("SharePointItemMetaData", ref _sharepointItemMetaData, value); }
        }

        public K2Field K2ServerName {
            get { return _k2ServerName ?? (K2ServerName = new K2Field()); }
            set { OnNotifyPropertyChanged("K2ServerName", ref _k2ServerName, value); }
        }

        public K2Field K2ManagementServerName {
            get { return _k2ManagementServerName ?? (K2ManagementServerName = new K2Field()); }
            set { OnNotifyPropertyChanged("K2ManagementServerName", ref _k2ManagementServerName, value); }
        }

        public K2Field WebServicesSiteURL {
            get { return _webServicesSiteURL ?? (WebServicesSiteURL = new K2Field()); }
            set { OnNotifyPropertyChanged("WebServicesSiteURL", ref _webServicesSiteURL, value); }
        }

        public bool IsModeration {
            get { return _isModeration; }
            set { OnNotifyPropertyChanged("IsModeration", ref _isModeration, value); }
        }

        /// <summary>
        /// Filled in by GenerateWebProject; its Service field is emptied by
        /// RemoveOldWebServiceUrlRefs at load and before validation.
        /// </summary>
        public ASPNETSinglePageGenerationProperties ASPNETAssociationPageGenerationProperties {
            get {
                return _aSPNETAssociationPageGenerationProperties ??
                       (ASPNETAssociationPageGenerationProperties = new ASPNETSinglePageGenerationProperties());
            }
            set {
                OnNotifyPropertyChanged("ASPNETAssociationPageGenerationProperties",
                    ref _aSPNETAssociationPageGenerationProperties, value);
            }
        }

        /// <summary>
        /// GenerateWebProject copies the layout, data fields, XML fields and SmartObjects into this
        /// from the association page properties, so edits made here alone do not survive the next
        /// generation.
        /// </summary>
        public ASPNETSinglePageGenerationProperties ASPNETInstantiationPageGenerationProperties {
            get {
                return _aSPNETInstantiationPageGenerationProperties ??
                       (ASPNETInstantiationPageGenerationProperties = new ASPNETSinglePageGenerationProperties());
            }
            set {
                OnNotifyPropertyChanged("ASPNETInstantiationPageGenerationProperties",
                    ref _aSPNETInstantiationPageGenerationProperties, value);
            }
        }


        public bool RunInAdvancedMode {
            get { return _runInAdvancedMode; }
            set { OnNotifyPropertyChanged("RunInAdvancedMode", ref _runInAdvancedMode, value); }
        }

        public RuntimeFieldCollection RuntimeFields {
            // Like SharePointItemMetaData, the lazy path writes the field directly and passes this
            // definition as the owner of the new collection.
            get { return _runtimeFields ?? (_runtimeFields = new RuntimeFieldCollection(this)); }
            set { OnNotifyPropertyChanged("RuntimeFields", ref _runtimeFields, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Every field is populated in the constructor, so the lazy getters only act after a null
        /// is assigned explicitly or after Dispose.
        /// </summary>
        public WFIntegrationPropertyWizardDefinition() {
            InitializeVariables();
        }

        /// <summary>
        /// The process whose wizard definition holds these settings.
        /// </summary>
        public SourceCode.Workflow.Authoring.Process Process {
            // Resolves to null unless Container is a WizardDefinition whose Parent is a Process.
            // Validate, ConfigureProcessFinishRule, Execute, GetSettingsAsXmlNode and
            // BuildMetaDataXML all dereference this value.
            get {
                if (Container != null && Container is WizardDefinition)
                    return ((WizardDefinition)Container).Parent as SourceCode.Workflow.Authoring.Process;
                return null;
            }
        }

        /// <summary>
        /// Same initialization as the default constructor, after the base class has recorded the
        /// registered wizard element.
        /// </summary>
        public WFIntegrationPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard) :
            base(registeredPropertyWizard) {
            InitializeVariables();
        }

        #endregion

        #region InitializeVariables

        /// <summary>
        /// Sets up all the default variables
        /// </summary>
        private void InitializeVariables() {
            // Assigns through the property setters, so each default raises a change notification;
            // the fields receive this definition as their owner. Booleans and SelectedAction are
            // left at false and 0.
            DesignTimeValues = new DesignTimeValues(this);
            SiteURL = new K2Field(this);
            AssociatedList = new AssociatedList(this);
            AssociatedContentType = new ContentType(this);
            AssociationName = new K2Field(this);
            AssociationDescription = new K2Field(this);
            TaskList = new TaskList(this);
            HistoryList = new HistoryList(this);
            AssociationForm = new AssociationForm(this);
            InstantiationForm = new InstantiationForm(this);

            MetaData = new K2Field(this);
            SharePointItemMetaData = new K2Field(this);
            Folio = new K2Field(this);
            K2ServerName = new K2Field(this);
            K2ManagementServerName = new K2Field(this);
            WebServicesSiteURL = new K2Field(this);
            // Feature ID starts empty and is only changed by a caller or by Clone.
            FeatureID = Guid.Empty;

            ASPNETAssociationPageGenerationProperties = new ASPNETSinglePageGenerationProperties();
            ASPNETInstantiationPageGenerationProperties = new ASPNETSinglePageGenerationProperties();
            // A collection created here receives the loaded entries in OnLoad, which fills it
            // rather than replacing it.
            RuntimeFields = new RuntimeFieldCollection(this);
        }

        #endregion

        #region Validation

        /// <summary>
        /// The web service URL parts are emptied before base.Validate runs, so the base checks see
        /// those fields already cleared.
        /// </summary>
        protected override ValidationErrorCollection Validate() {
            RemoveOldWebServiceUrlRefs();
            ValidationErrorCollection validationErrors = base.Validate();

            // The list title is required only when the container is a DefaultWizardDefinition and
            // SelectedAction is 0; any other action or container skips the check.
            if ((base.Container != null) && (base.Container is DefaultWizardDefinition) &&
                ((SelectedAction == 0)) &&
                (AssociatedList.Title.DesignTimeValue == string.Empty)) {
                validationErrors.Add(new ValidationError(Resource.errorCompileNoAssociationList));
            }

            // Skipped when this definition sits inside a SharePointEventItem. Otherwise every
            // event of every activity is scanned, and a SharePointEvent whose task form source
            // differs from this FormsSource adds an error carrying that event's name. Process must
            // be non-null here.
            if (!(base.Container is SharePointEventItem)) {
                foreach (Activity activity in Process.Activities) {
                    foreach (SourceCode.Workflow.Authoring.Event pevent in activity.Events) {
                        if (pevent is SharePointEvent) {
                            var pspevent = pevent as SharePointEvent;
                            if (pspevent.EventItem.TaskForm.FormsSource != FormsSource) {
                                validationErrors.Add(
                                    new ValidationError(Resource.errorSharePointTaskNotSourceIncorrect +
                                                        pspevent.Name));
                                // Leaves only the inner loop, so each activity reports at most its
                                // first mismatching event. For example, two mismatched events in
                                // one activity yield one error, while two in separate activities
                                // yield two.
                                break;
                            }
                        }
                    }
                }
            }
            return validationErrors;
        }

        #endregion Validation

        #region Save/Open

        /// <summary>
        /// Base data loads first. Each property is then assigned only when its key exists, so keys
        /// that OnSave left out keep the defaults from InitializeVariables, such as false for
        /// unsaved booleans.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content) {
            base.OnLoad(content);

            if (content.HasProperty("WizardHasExecuted"))
                WizardHasExecuted = content.GetPropertyAsBoolean("WizardHasExecuted");

            if (content.HasProperty("SetUserPermissionsOnStart"))
                SetUserPermissionsOnStart = content.GetPropertyAsBoolean("SetUserPermissionsOnStart");

            if (content.HasProperty("DesignTimeValues"))
                DesignTimeValues = (DesignTimeValues) content.GetPropertyAsPersistableObject("DesignTimeValues");

            if (content.HasProperty("SelectedAction"))
                SelectedAction = content.GetPropertyAsInteger("SelectedAction");

            if (content.HasProperty("TargetType"))
                TargetType = (TargetTypes) content.GetPropertyAsEnum("TargetType", typeof (TargetTypes));

            if (content.HasProperty("FormsTechnology"))
                FormsTechnology =
                    (FormsTechnologies) content.GetPropertyAsEnum("FormsTechnology", typeof (FormsTechnologies));

            if (content.HasProperty("FormsSource"))
                FormsSource = (FormsSources) content.GetPropertyAsEnum("FormsSource", typeof (FormsSources));

            if (content.HasProperty("SiteURL"))
                SiteURL = (K2Field) content.GetPropertyAsPersistableObject("SiteURL");

            if (content.HasProperty("AssociatedList"))
                AssociatedList = (AssociatedList) content.GetPropertyAsPersistableObject("AssociatedList");

            if (content.HasProperty("AssociatedContentType"))
                AssociatedContentType = (ContentType) content.GetPropertyAsPersistableObject("AssociatedContentType");

            if (content.HasProperty("AssociationName"))
                AssociationName = (K2Field) content.GetPropertyAsPersistableObject("AssociationName");

            if (content.HasProperty("AssociationDescription"))
                AssociationDescription = (K2Field) content.GetPropertyAsPersistableObject("AssociationDescription");

            if (content.HasProperty("TaskList"))
                TaskList = (TaskList) content.GetPropertyAsPersistableObject("TaskList");

            if (content.HasProperty("HistoryList"))
                HistoryList = (HistoryList) content.GetPropertyAsPersistableObject("HistoryList");

            if (content.HasProperty("AssociationForm"))
                AssociationForm = (AssociationForm) content.GetPropertyAsPersistableObject("AssociationForm");

            if (content.HasProperty("InstantiationForm"))
                InstantiationForm = (InstantiationForm) content.GetPropertyAsPersistableObject("InstantiationForm");

            if (content.HasProperty("AllowStartManually"))
                AllowStartManually = content.GetPropertyAsBoolean("AllowStartManually");

            if (content.HasProperty("RequireManageListPermission"))
                RequireManageListPermission = content.GetPropertyAsBoolean("RequireManageListPermission");

            if (content.HasProperty("AllowStartOnItemCreated"))
                AllowStartOnItemCreated = content.GetPropertyAsBoolean("AllowStartOnItemCreated");

            if (content.HasProperty("AllowStartOnItemChanged"))
                AllowStartOnItemChanged = content.GetPropertyAsBoolean("AllowStartOnItemChanged");

            if (content.HasProperty("AllowStartOnItemMajorCheckIn"))
                AllowStartOnItemMajorCheckIn = content.GetPropertyAsBoolean("AllowStartOnItemMajorCheckIn");

            if (content.HasProperty("UpdateInheritedContentTypes"))
                UpdateInheritedContentTypes = content.GetPropertyAsBoolean("UpdateInheritedContentTypes");

            if (content.HasProperty("Folio"))
                Folio = (K2Field) content.GetPropertyAsPersistableObject("Folio");

            if (content.HasProperty("MetaData"))
                MetaData = (K2Field) content.GetPropertyAsPersistableObject("MetaData");

            if (content.HasProperty("SharePointItemMetaData"))
                SharePointItemMetaData = (K2Field) content.GetPropertyAsPersistableObject("SharePointItemMetaData");

            if (content.HasProperty("K2ServerName"))
                K2ServerName = (K2Field) content.GetPropertyAsPersistableObject("K2ServerName");

            if (content.HasProperty("K2ManagementServerName"))
                K2ManagementServerName = (K2Field) content.GetPropertyAsPersistableObject("K2ManagementServerName");

            if (content.HasProperty("WebServicesSiteURL"))
                WebServicesSiteURL = (K2Field) content.GetPropertyAsPersistableObject("WebServicesSiteURL");

            if (content.HasProperty("IsModeration"))
                IsModeration = content.GetPropertyAsBoolean("IsModeration");

            if (content.HasProperty("ASPNETAssociationPageGenerationProperties"))
                ASPNETAssociationPageGenerationProperties =
                    (ASPNETSinglePageGenerationProperties) content.GetPropertyAsPersistableObject(
                        "ASPNETAssociationPageGenerationProperties");

            if (content.HasProperty("ASPNETInstantiationPageGenerationProperties"))
                ASPNETInstantiationPageGenerationProperties =
                    (ASPNETSinglePageGenerationProperties) content.GetPropertyAsPersistableObject(
                        "ASPNETInstantiationPageGenerationProperties");

            if (content.HasProperty("RunInAdvancedMode"))
                RunInAdvancedMode = content.GetPropertyAsBoolean("RunInAdvancedMode");

            // Reads the stored list into the existing collection returned by RuntimeFields rather
            // than assigning a new one.
            if (content.HasProperty("RuntimeFields"))
                content.GetListProperty("RuntimeFields", RuntimeFields);

            // A management server field that loaded with no parts is replaced by the environment
            // default for SmartObjectField, so older definitions without the key still end up with
            // a value.
            if (K2ManagementServerName != null && K2ManagementServerName.Parts.Count == 0) {
                K2ManagementServerName = DesignHelper.GetDefaultFieldFromEnvironment(typeof (EnvironmentSettings.SmartObjectField));
            }


            // Runs last, so any web service URL parts that were loaded from content are dropped
            // again.
            RemoveOldWebServiceUrlRefs();
        }



        /// <summary>
        /// Writes only values that differ from the defaults: booleans when true, K2Fields when not
        /// null or empty, objects when non-null, and SelectedAction when not -1. OnLoad's
        /// HasProperty checks rebuild the same state from what is present.
        /// </summary>
        protected override void OnSave(ISerializationInfo content) {
            base.OnSave(content);

            if (_wizardHasExecuted)
                content.SetProperty("WizardHasExecuted", _wizardHasExecuted);

            if (_setUserPermissionsOnStart)
                content.SetProperty("SetUserPermissionsOnStart", _setUserPermissionsOnStart);

            if (_designTimeValues != null)
                content.SetProperty("DesignTimeValues", _designTimeValues);

            if (_selectedAction != -1)
                content.SetProperty("SelectedAction", _selectedAction);

            // The three enum settings are always written, whatever their value.
            content.SetProperty("TargetType", _targetTypes);

            content.SetProperty("FormsTechnology", _formsTechnologies);

            content.SetProperty("FormsSource", _formsSources);

            if (!K2Field.IsNullOrEmpty(_siteURL))
                content.SetProperty("SiteURL", _siteURL);

            if (_associatedList != null)
                content.SetProperty("AssociatedList", _associatedList);

            if (_associatedContentType != null)
                content.SetProperty("AssociatedContentType", _associatedContentType);

            if (_associationName != null)
                content.SetProperty("AssociationName", _associationName);

            if (_associationDescription != null)
                content.SetProperty("AssociationDescription", _associationDescription);

            if (_taskList != null)
                content.SetProperty("TaskList", _taskList);

            if (_historyList != null)
                content.SetProperty("HistoryList", _historyList);

            if (_associationForm != null)
                content.SetProperty("AssociationForm", _associationForm);

            if (_instantiationForm != null)
                content.SetProperty("InstantiationForm", _instantiationForm);

            if (_alowStartManually)
                content.SetProperty("AllowStartManually", _alowStartManually);

            if (_requireManageListPermission)
                content.SetProperty("RequireManageListPermission", _requireManageListPermission);

            // Writes through the property getter, which returns the same backing field as the
            // condition.
            if (_allowStartOnItemCreated)
                content.SetProperty("AllowStartOnItemCreated", AllowStartOnItemCreated);

            if (_allowStartOnItemChanged)
                content.SetProperty("AllowStartOnItemChanged", _allowStartOnItemChanged);

            if (_allowStartOnItemMajorCheckIn)
                content.SetProperty("AllowStartOnItemMajorCheckIn", _allowStartOnItemMajorCheckIn);

            if (!K2Field.IsNullOrEmpty(_metaData))
                content.SetProperty("MetaData", _metaData);

            if (!K2Field.IsNullOrEmpty(_sharepointItemMetaData))
                content.SetProperty("SharePointItemMetaData", _sharepointItemMetaData);

            if (_updateInheritedContentTypes)
                content.SetProperty("UpdateInheritedContentTypes", _updateInheritedContentTypes);

            if (!K2Field.IsNullOrEmpty(_folio))
                content.SetProperty("Folio", _folio);

            if (!K2Field.IsNullOrEmpty(_k2ServerName))
                content.SetProperty("K2ServerName", _k2ServerName);

            if (!K2Field.IsNullOrEmpty(_k2ManagementServerName))
                content.SetProperty("K2ManagementServerName", _k2ManagementServerName);

            if (!K2Field.IsNullOrEmpty(_webServicesSiteURL))
                content.SetProperty("WebServicesSiteURL", _webServicesSiteURL);

            if (_isModeration)
                content.SetProperty("IsModeration", _isModeration);

            if (_aSPNETAssociationPageGenerationProperties != null)
                content.SetProperty("ASPNETAssociationPageGenerationProperties",
                    _aSPNETAssociationPageGenerationProperties);

            if (_aSPNETInstantiationPageGenerationProperties != null)
                content.SetProperty("ASPNETInstantiationPageGenerationProperties",
                    _aSPNETInstantiationPageGenerationProperties);


            if (_runInAdvancedMode)
                content.SetProperty("RunInAdvancedMode", _runInAdvancedMode);

            // Stored as a list property, matching the GetListProperty read in OnLoad.
            if (_runtimeFields != null)
                content.SetListProperty("RuntimeFields", _runtimeFields);
        }

        #endregion Save/Open

        /// <summary>
        /// Adds the workflow integration deployment task to the deployment package
        /// </summary>
        /// <param name="package"></param>
        protected override void OnPrepareForDeployment(DeploymentPackage package) {
            // Looks for an existing target by its fixed Text, so several definitions deployed in
            // one package share a single target. Each call adds one more task to that target.
            bool target_exists_in_deployment_package = false;
            // Created up front and discarded when a matching target is found; only a new target is
            // filled in and added to the package.
            DeploymentTarget workflowIntegrationDeploymentTarget = new DeploymentTarget(this);

            foreach (DeploymentTarget target in package.Targets) {
                if (target.Text == "K2 Workflow Integration Process Deployment") {
                    target_exists_in_deployment_package = true;
                    // Get the target that already exists
                    workflowIntegrationDeploymentTarget = target;
                    break;
                }
            }

            if (target_exists_in_deployment_package == false) {
                //Create the Target
                workflowIntegrationDeploymentTarget.Text = "K2 Workflow Integration Process Deployment";
                workflowIntegrationDeploymentTarget.Description =
                    "This target executes all the deployment tasks related to the K2 Workflow Integration process settings.";
                // Execution order 2 matches the order given to each task from
                // CreateWorkflowIntegrationTask.
                workflowIntegrationDeploymentTarget.ExecutionOrder = 2;
            }

            //Create Deployment Task to add SharePoint Integration settings to the packet
            workflowIntegrationDeploymentTarget.Tasks.Add(CreateWorkflowIntegrationTask());

            //Add the target to the package
            if (target_exists_in_deployment_package == false)
                package.Targets.Add(workflowIntegrationDeploymentTarget);
        }

        /// <summary>
        ///  Clone the Properties of the current element and return a copy 
        /// </summary>
        /// <returns></returns>
        public override T Clone<T>() {
            // Starts from base.Clone and then replaces selected members with deep copies.
            // K2Fields, DesignTimeValues and the content type are cloned rather than shared, and
            // empty K2Fields are left as base.Clone produced them.
            WFIntegrationPropertyWizardDefinition clone = base.Clone<WFIntegrationPropertyWizardDefinition>();

            if (_designTimeValues != null)
                clone.DesignTimeValues = _designTimeValues.Clone<DesignTimeValues>();

            // Each boolean is assigned only under the condition shown; when the condition is false
            // the clone keeps the value from base.Clone.
            if (!_alowStartManually)
                clone.AllowStartManually = _alowStartManually;

            if (!AllowStartOnItemChanged)
                clone.AllowStartOnItemChanged = _allowStartOnItemChanged;

            if (!AllowStartOnItemCreated)
                clone.AllowStartOnItemCreated = _allowStartOnItemCreated;

            if (!AllowStartOnItemCreated)
                clone.AllowStartOnItemMajorCheckIn = _allowStartOnItemMajorCheckIn;

            if (!K2Field.IsNullOrEmpty(_associationName))
                clone.AssociationName = _associationName.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_associationDescription))
                clone.AssociationDescription = _associationDescription.Clone<K2Field>();

            clone.FeatureID = _featureID;

            if (!_updateInheritedContentTypes)
                clone.UpdateInheritedContentTypes = _updateInheritedContentTypes;

            if (!K2Field.IsNullOrEmpty(_folio))
                clone.Folio = _folio.Clone<K2Field>();

            if (!_isModeration)
                clone.IsModeration = _isModeration;

            if (!K2Field.IsNullOrEmpty(_k2ServerName))
                clone.K2ServerName = _k2ServerName.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_k2ManagementServerName))
                clone.K2ManagementServerName = _k2ManagementServerName.Clone<K2Field>();

            if (!_requireManageListPermission)
                clone.RequireManageListPermission = _requireManageListPermission;

            if (!K2Field.IsNullOrEmpty(_metaData))
                clone.MetaData = _metaData.Clone<K2Field>();

            if (!_runInAdvancedMode)
                clone.RunInAdvancedMode = _runInAdvancedMode;

            // A -1 action is not copied, mirroring OnSave.
            if (_selectedAction != -1)
                clone.SelectedAction = _selectedAction;

            if (!K2Field.IsNullOrEmpty(_webServicesSiteURL))
                clone.WebServicesSiteURL = _webServicesSiteURL.Clone<K2Field>();

            if (_associatedContentType != null)
                clone.AssociatedContentType = _associatedContentType.Clone<ContentType>();

            if (!K2Field.IsNullOrEmpty(_siteURL))
                clone.SiteURL = _siteURL.Clone<K2Field>();

            clone.TargetType = TargetType;

            // Each runtime field is cloned and appended to the clone's own collection, so the two
            // definitions hold separate RuntimeField objects.
            if (_runtimeFields != null)
                foreach (var runtimeField in _runtimeFields) {
                    clone.RuntimeFields.Add(((RuntimeField) runtimeField).Clone<RuntimeField>());
                }
            return clone as T;
        }

        /// <summary>
        /// Dispose of the object
        /// Release held resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // Owned children are disposed only on the disposing path, but every field is nulled on
            // both paths before the base runs. A property read after disposal therefore builds a
            // fresh default through the lazy getters.
            if (disposing) {
                if (_designTimeValues != null) {
                    _designTimeValues.Dispose();
                }

                if (_siteURL != null) {
                    _siteURL.Dispose();
                }

                if (_associatedList != null) {
                    _associatedList.Dispose();
                }

                if (_associatedContentType != null) {
                    _associatedContentType.Dispose();
                }

                if (_associationName != null) {
                    _associationName.Dispose();
                }

                if (_associationDescription != null) {
                    _associationDescription.Dispose();
                }

                if (_taskList != null) {
                    _taskList.Dispose();
                }

                if (_historyList != null) {
                    _historyList.Dispose();
                }

                if (_associationForm != null) {
                    _associationForm.Dispose();
                }

                if (_instantiationForm != null) {
                    _instantiationForm.Dispose();
                }

                if (_folio != null) {
                    _folio.Dispose();
                }

                if (_metaData != null) {
                    _metaData.Dispose();
                }

                if (_k2ServerName != null) {
                    _k2ServerName.Dispose();
                }

                if (_k2ManagementServerName != null) {
                    _k2ManagementServerName.Dispose();
                }

                if (_webServicesSiteURL != null) {
                    _webServicesSiteURL.Dispose();
                }

                if (_aSPNETAssociationPageGenerationProperties != null) {
                    _aSPNETAssociationPageGenerationProperties.Dispose();
                }

                if (_aSPNETInstantiationPageGenerationProperties != null) {
                    _aSPNETInstantiationPageGenerationProperties.Dispose();
                }

                if (_runtimeFields != null) {
                    // Each element is disposed before Clear, because after Clear the collection no
                    // longer exposes them.
                    foreach (var item in _runtimeFields) {
                        ((RuntimeField) item).Dispose();
                    }
                    _runtimeFields.Clear();
                    _runtimeFields.Dispose();
                }

                if (_sharepointItemMetaData != null) {
                    _sharepointItemMetaData.Dispose();
                }
            }

            _designTimeValues = null;
            _siteURL = null;
            _associatedList = null;
            _associatedContentType = null;
            _associationName = null;
            _associationDescription = null;
            _taskList = null;
            _historyList = null;
            _associationForm = null;
            _instantiationForm = null;
            _folio = null;
            _metaData = null;
            _k2ServerName = null;
            _k2ManagementServerName = null;
            _webServicesSiteURL = null;
            _aSPNETAssociationPageGenerationProperties = null;
            _aSPNETInstantiationPageGenerationProperties = null;
            _runtimeFields = null;
            _sharepointItemMetaData = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Configures the Finish Rule
        /// </summary>
        /// <param name="CurrentProcess"></param>
        /// <param name="force"></param>
        public void ConfigureProcessFinishRule(SourceCode.Workflow.Authoring.Process CurrentProcess, bool force) {
            // Acts on this.Process rather than the CurrentProcess argument. It installs the
            // workflow-integration finish rule when the process has none, or replaces any existing
            // rule when force is true.
            if ((this.Process.FinishRule == null) || force) {
                this.Process.FinishRule = new ProcessWorkflowIntegrationProcessFinishRule();
            }
        }

        /// <summary>
        /// Execute the registered logic
        /// </summary>
        /// <param name="CurrentProcess"></param>
        /// <param name="CredCache"></param>
        public void Execute(SourceCode.Workflow.Authoring.Process CurrentProcess, CredentialCache CredCache) {
            // Runs the post-wizard steps in order: add the process XML field, handle the
            // association form source, reset the association description, create the XML field
            // named WFIProcessField, and build start actions from the runtime fields.
            var cfgProcess = new ConfigureProcess();

            cfgProcess.AddProcessXmlField(CurrentProcess, this);

            // A K2 form source generates the pages, which also sets AssociationForm.Name. Any
            // source other than K2 or SharePoint clears the form name, and a SharePoint source
            // leaves the name unchanged.
            if (this.AssociationForm.FormsSource == FormsSources.K2) {
                this.GenerateWebProject(CurrentProcess);
            } else if (this.AssociationForm.FormsSource != FormsSources.SharePoint) {
                this.AssociationForm.Name.Parts.Clear();
            }

            // The description is always overwritten with the resource text, so a designer-entered
            // value does not survive Execute.
            this.AssociationDescription.Parts.Clear();
            this.AssociationDescription.Parts.Add(new ValueTypePart(Resource.lblAssociationDescription));

            DefaultField.CreateXMLField(CurrentProcess, "WFIProcessField");

            // Uses this.Process, so the container chain must resolve even though CurrentProcess is
            // passed in.
            SharedHelper.CreateFieldsStartAction(this.Process, this.RuntimeFields);
        }



        #region Deployment Tasks

        /// <summary>
        /// Creates the deployment package.
        /// </summary>
        /// <returns></returns>
        private DeploymentTask CreateWorkflowIntegrationTask() {
            // Builds a task that loads a type from the assembly in the configuration folder and
            // carries the settings XML as a content resource.
            DeploymentTask task = new DeploymentTask();

            // Guid.ToString gives the hyphenated form, so this keeps its first eight hex
            // characters; the suffix makes the Text of each task differ when several are added to
            // one target.
            string uniqueString = Guid.NewGuid().ToString();
            if (uniqueString.Contains("-")) {
                uniqueString = uniqueString.Split('-')[0];
            }

            task.Text = "Create and associatie a K2 Workflow Feature to a Sharepoint Site Collection." + uniqueString;
            task.Description = "Create and associatie a K2 Workflow Feature to a Sharepoint Site Collection.";
            task.AssemblyFile = System.IO.Path.Combine(ConfigurationManager.ConfigurationFolder,
                "SourceCode.DeploymentTasks.dll");
            task.Type = "SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration.WorkflowIntegrationTask";

            // The XML is captured now, so changes made to the settings after packaging are not in
            // the task.
            string xmlData = GetSettingsAsXmlNode();
            //Create the Resource to hold the XmlData from K2
            DeploymentTaskResource resource = new DeploymentTaskResource("WorkflowIntegrationSettings",
                ResourceValueTypes.Content, xmlData);
            task.Resources.Add(resource);

            task.ExecutionOrder = 2;
            return task;
        }

        /// <summary>
        /// retrieves the next WebSite Directory that does not have an existing WebSite in it
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        private string GetNextWebSiteDirectory(string Path) {
            // Tries WebSite1 through WebSite99 under Path and returns the bare folder name, not
            // the full path, of the first one that does not exist. It returns an empty string when
            // all 99 exist.
            for (int i = 1; i < 100; i++) {
                if (Directory.Exists(Path + "\\WebSite" + i) == false) {
                    return "WebSite" + i;
                }
            }
            return "";
        }

        /// <summary>
        /// Creates a Auto name for the web site application
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="CurrentProcess"></param>
        /// <returns></returns>
        private string GetControlName(string Type, SourceCode.Workflow.Authoring.Process CurrentProcess) {
            // Trims each name, turns spaces into underscores and drops backslashes and forward
            // slashes. For example, project " My Project", process "Leave/Req" and type
            // "Association" give "My_Project_LeaveReq_Association".
            return CurrentProcess.Project.Name.Trim().Replace(" ", "_").Replace(@"\", "").Replace("/", "").ToString() +
                   "_" + CurrentProcess.Name.Trim().Replace(" ", "_").Replace(@"\", "").Replace("/", "").ToString() +
                   "_" + Type;
        }

        #endregion Deployment Tasks

        /// <summary>
        /// Removes all url webservice references
        /// </summary>
        private void RemoveOldWebServiceUrlRefs() {
            // Empties the runtime web service URL field and the Service field of both page
            // generation property sets; OnLoad and Validate both call this.
            this.WebServicesSiteURL.Parts.Clear();
            ASPNETAssociationPageGenerationProperties.Service.Parts.Clear();
            ASPNETInstantiationPageGenerationProperties.Service.Parts.Clear();
        }

        /// <summary>
        /// Generates the association and instantiation web pages for the process
        /// </summary>
        /// <param name="CurrentProcess"></param>
        public void GenerateWebProject(SourceCode.Workflow.Authoring.Process CurrentProcess) {
            // Old names and titles are cleared first so the single part added below is the whole
            // value; titles become one empty part.
            ASPNETAssociationPageGenerationProperties.PageName.Parts.Clear();
            ASPNETInstantiationPageGenerationProperties.PageName.Parts.Clear();
            ASPNETAssociationPageGenerationProperties.PageTitle.Parts.Clear();
            ASPNETInstantiationPageGenerationProperties.PageTitle.Parts.Clear();

            ASPNETAssociationPageGenerationProperties.PageTitle.Parts.Add(new ValueTypePart(""));
            ASPNETInstantiationPageGenerationProperties.PageTitle.Parts.Add(new ValueTypePart(""));
            ASPNETAssociationPageGenerationProperties.PageName.Parts.Add(
                new ValueTypePart(GetControlName("Association", CurrentProcess)));
            ASPNETInstantiationPageGenerationProperties.PageName.Parts.Add(
                new ValueTypePart(GetControlName("Instantiation", CurrentProcess)));

            // The forms receive clones of the page names, so the forms and the page properties do
            // not share field objects.
            AssociationForm.Name = ASPNETAssociationPageGenerationProperties.PageName.Clone<K2Field>();
            InstantiationForm.Name = ASPNETInstantiationPageGenerationProperties.PageName.Clone<K2Field>();

            // Server and service come from the definition's own fields at call time.
            // WebServicesSiteURL is empty after a load or validation unless parts were added
            // since.
            ASPNETAssociationPageGenerationProperties.Server = K2ServerName.Clone<K2Field>();
            ASPNETInstantiationPageGenerationProperties.Server = K2ServerName.Clone<K2Field>();
            ASPNETAssociationPageGenerationProperties.Service = WebServicesSiteURL.Clone<K2Field>();
            ASPNETInstantiationPageGenerationProperties.Service = WebServicesSiteURL.Clone<K2Field>();

            K2Field workflowName = new K2Field(CurrentProcess);
            // The workflow name is the literal project and process names joined by a backslash,
            // such as "HR\Leave".
            workflowName.Parts.Add(new ValueTypePart(CurrentProcess.Project.Name + "\\" + CurrentProcess.Name));
            ASPNETAssociationPageGenerationProperties.WorkflowName = workflowName.Clone<K2Field>();
            ASPNETInstantiationPageGenerationProperties.WorkflowName = workflowName.Clone<K2Field>();

            // The instantiation page takes a clone of the association layout, but the data fields,
            // XML fields and SmartObjects are assigned by reference, so both pages share those
            // objects.
            ASPNETInstantiationPageGenerationProperties.Layout =
                ASPNETAssociationPageGenerationProperties.Layout.Clone<K2Field>();
            ASPNETInstantiationPageGenerationProperties.DataFields = ASPNETAssociationPageGenerationProperties.DataFields;
            ASPNETInstantiationPageGenerationProperties.XmlFields = ASPNETAssociationPageGenerationProperties.XmlFields;
            ASPNETInstantiationPageGenerationProperties.SmartObjects =
                ASPNETAssociationPageGenerationProperties.SmartObjects;

            // The skeleton folder is created before either page is written, and both pages go into
            // the same folder.
            string webSitePath = WICommon.GenerateSkeletonWebProjectFolder(CurrentProcess, "CSWebsiteWI");
            string projectName = ASPNETHelper.ClearString(CurrentProcess.Project.Name) + "_" +
                                 ASPNETHelper.ClearString(CurrentProcess.Name);

            // The association page is generated before the instantiation page, both under the same
            // project name built from the cleaned project and process names.
            ASPNETHelper.GenerateWorkflowIntegration(projectName, webSitePath,
                ASPNETAssociationPageGenerationProperties, ASPNETPageTypes.AssociationPage);
            ASPNETHelper.GenerateWorkflowIntegration(projectName, webSitePath,
                ASPNETInstantiationPageGenerationProperties, ASPNETPageTypes.InstantiationPage);

            // The generated folder is recorded in WebSitePath; GetSettingsAsXmlNode later reads
            // the association copy as the deployment web site path.
            ASPNETAssociationPageGenerationProperties.WebSitePath.Parts.Clear();
            ASPNETInstantiationPageGenerationProperties.WebSitePath.Parts.Clear();
            ASPNETAssociationPageGenerationProperties.WebSitePath.Parts.Add(new ValueTypePart(webSitePath));
            ASPNETInstantiationPageGenerationProperties.WebSitePath.Parts.Add(new ValueTypePart(webSitePath));
        }

        /// <summary>
        /// Gets the XML node.
        /// </summary>
        /// <returns></returns>
        public string GetSettingsAsXmlNode() {
            // Returns a root element holding two BuildTask children. One, named
            // K2WorkflowIntegration, holds the settings as Variable elements with Name and Value
            // attributes; the other, named K2SharePointEvents, holds one Task variable per
            // SharePoint event. A K2 form source, or a path filled from an event, also triggers
            // creation of the deployment web site.
            bool hasSetDefaults = false;

            if (FormsSource == FormsSources.K2) {
                hasSetDefaults = true;
            }

            // The root is created by a new XmlDocument but never appended to it; child nodes still
            // reach that document through OwnerDocument in CreateElement.
            XmlNode exportWorkflowIntegration = new XmlDocument().CreateNode(XmlNodeType.Element,
                "K2WorkflowIntegration", string.Empty);

            //Create variables table
            XmlNode exportWorkflowIntegrationVarsTable = AddWorkflowTable(exportWorkflowIntegration,
                "K2WorkflowIntegration");

            //SetUserPermissionsOnStart
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "SetUserPermissionsOnStart",
                SetUserPermissionsOnStart.ToString());

            // Target Type
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "TargetType", TargetType.ToString());

            //SiteURL
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "SiteURL", GetSiteDefinition());

            // Forms Technology
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "FormsTechnology", FormsTechnology.ToString());

            //AssociatedSPList
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "AssociatedSPList", AssociatedList.GetXML());

            //AssociatedContentType
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "AssociatedContentType",
                AssociatedContentType.GetXML());

            //AssociationForm
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "AssociationForm", AssociationForm.GetXML());

            //InstantiationForm
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "InstantiationForm", InstantiationForm.GetXML());

            //AssociationName
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "AssociationName",
                AssociationName.DesignTimeValue);

            //AssociationDescription
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "AssociationDescription",
                AssociationDescription.DesignTimeValue);

            //TaskList
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "TaskList", TaskList.GetXML());

            //HistoryList
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "HistoryList", HistoryList.GetXML());

            //StartOptions
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "StartOptions", this.GetStartOptionsXML());

            //K2ServerName
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "K2ServerName", GetK2ServerDefinition());

            //K2ManagementServerName
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "K2ManagementServerName",
                GetK2ManagementDefinition());

            //Folio
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "Folio", GetFolioPartsText());

            // WebsiteRuntimeServices
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "WebServicesSiteURL", GetK2RuntimeDefinition());

            //Process
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "Process", GetProcessXML(this.Process));

            //MetaData
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "MetaData",
                CreateMetaDataPacket(MetaData.DesignTimeValue, SharePointItemMetaData.DesignTimeValue));

            //Update Inherited Content Types
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "UpdateInheritedContentTypes",
                UpdateInheritedContentTypes.ToString());

            //Create the SharePointEvent table
            string path = this.ASPNETAssociationPageGenerationProperties.WebSitePath.DesignTimeValue;
            // The events table is appended after the variables table, so it is the second
            // BuildTask under the root.
            XmlNode exportSharepointEvents = AddSharePointEventTable(exportWorkflowIntegration,
                "K2SharePointEvents");

            // The last SharePoint event item seen stays in this variable after the loop.
            SharePointEventItem pevent = null;

            foreach (Activity act in Process.Activities) {
                foreach (SourceCode.Workflow.Authoring.Event eve in act.Events) {
                    if (eve.EventItem is SharePointEventItem) {
                        pevent = (SharePointEventItem) eve.EventItem;

                        // Every event whose item is a SharePointEventItem adds one Task entry
                        // holding its task form XML, whatever its path.
                        AddWorkflowTableEntry(exportSharepointEvents, "Task", pevent.TaskForm.GetXML());
                        {
                            // The path is taken from an event only while it is still empty. With
                            // an empty association path, event A with an empty path and event B
                            // with "C:\Site", the first assignment yields "", B then fills in
                            // "C:\Site", and hasSetDefaults is already true.
                            if (path == string.Empty) {
                                path = pevent.ASPNETSinglePageGenerationProperties.WebSitePath.DesignTimeValue.ToString();
                                hasSetDefaults = true;
                            }
                        }
                    }
                }
            }
            // Written after the event scan, so WebSitePath is the last variable in the settings
            // table and reflects any path found on an event.
            AddWorkflowTableEntry(exportWorkflowIntegrationVarsTable, "WebSitePath", path);

            // Creating the deployment package web site is a side effect of building this XML, and
            // happens each time the XML is built under these conditions.
            if (hasSetDefaults) {
                ASPNETHelper.CreateDeploymentPackageWebsite(this.Process.Project, "CSWebsiteWI");
            }

            // Only the root element's markup is returned, with no XML declaration.
            return exportWorkflowIntegration.OuterXml.ToString();
        }

        /// <summary>
        /// Produces MetaDataMapping with UserMetaData and SharePointItemMetaData children, each
        /// wrapping its text in a CDATA section so markup inside stays literal text. XmlTextWriter
        /// rejects CDATA text that contains the "]]&gt;" sequence.
        /// </summary>
        private string CreateMetaDataPacket(string UserMetaData, string SharePointItemMetaData) {
            StringWriter writer = new StringWriter();

            XmlTextWriter textWriter = new XmlTextWriter(writer);
            textWriter.WriteStartElement("MetaDataMapping"); //start MetaDataMapping

            textWriter.WriteStartElement("UserMetaData");
            textWriter.WriteCData(UserMetaData);
            textWriter.WriteEndElement();

            textWriter.WriteStartElement("SharePointItemMetaData");
            textWriter.WriteCData(SharePointItemMetaData);
            textWriter.WriteEndElement();

            textWriter.WriteEndElement();

            return writer.ToString();
        }

        /// <summary>
        /// creates a packet to store the selected Site url's
        /// </summary>
        /// <returns></returns>
        private string GetSiteDefinition() {
            // Concatenates the site field's parts in order. An artifact library part becomes
            // Base64{ArtifactLibraryFieldPart:SharePointSite:name}, with the field name encoded by
            // Base64.EncodeStringToBase64, and any other part adds its design-time value. A text
            // part "srv" followed by an artifact part therefore gives "srv" plus that token.
            try {
                string result = "";

                foreach (K2FieldPart part in this.SiteURL.Parts) {
                    if (part is ArtifactLibraryFieldPart) {
                        var name = (part as ArtifactLibraryFieldPart).FieldName;
                        name = Base64.EncodeStringToBase64(name);
                        result += "Base64{ArtifactLibraryFieldPart:SharePointSite:" + name + "}";
                    }
                    else {
                        result += part.DesignTimeValue;
                    }
                }
                return result;
            }
            catch {
                // Any exception while walking the parts falls back to the field's whole
                // design-time value.
                return this.SiteURL.DesignTimeValue.ToString();
            }
        }

        /// <summary>
        /// retrieves the K2 Server definition to be used during deployment
        /// </summary>
        /// <returns></returns>
        private string GetK2ServerDefinition() {
            // Same part walk as GetSiteDefinition, tagging artifact library parts with K2Server
            // instead of SharePointSite.
            try {
                string result = "";

                foreach (K2FieldPart part in this.K2ServerName.Parts) {
                    if (part is ArtifactLibraryFieldPart) {
                        var name = (part as ArtifactLibraryFieldPart).FieldName;
                        name = Base64.EncodeStringToBase64(name);
                        result += "Base64{ArtifactLibraryFieldPart:K2Server:" + name + "}";
                    }
                    else {
                        result += part.DesignTimeValue;
                    }
                }
                return result;
            }
            catch {
                return this.K2ServerName.DesignTimeValue;
            }
        }

        /// <summary>
        /// retrieves the K2 Management Server definition to be used during deployment
        /// </summary>
        /// <returns></returns>
        private string GetK2ManagementDefinition() {
            // Same part walk, tagging artifact library parts with K2ManagementServer.
            try {
                string result = "";

                foreach (K2FieldPart part in this.K2ManagementServerName.Parts) {
                    if (part is ArtifactLibraryFieldPart) {
                        var name = (part as ArtifactLibraryFieldPart).FieldName;
                        name = Base64.EncodeStringToBase64(name);
                        result += "Base64{ArtifactLibraryFieldPart:K2ManagementServer:" + name + "}";
                    }
                    else {
                        result += part.DesignTimeValue;
                    }
                }
                return result;
            }
            catch {
                return this.K2ManagementServerName.DesignTimeValue;
            }
        }

        /// <summary>
        /// retrieves the K2 Runtime web service url definition to be used during deployment
        /// </summary>
        /// <returns></returns>
        private string GetK2RuntimeDefinition() {
            // Same part walk, tagging artifact library parts with K2RuntimeService. The field is
            // emptied at load and before validation, so this yields an empty string unless parts
            // were added since.
            try {
                string result = "";

                foreach (K2FieldPart part in this.WebServicesSiteURL.Parts) {
                    if (part is ArtifactLibraryFieldPart) {
                        var name = (part as ArtifactLibraryFieldPart).FieldName;
                        name = Base64.EncodeStringToBase64(name);
                        result += "Base64{ArtifactLibraryFieldPart:K2RuntimeService:" + name + "}";
                    }
                    else {
                        result += part.DesignTimeValue;
                    }
                }
                return result;
            }
            catch {
                return this.WebServicesSiteURL.DesignTimeValue;
            }
        }

        #region Create Deployment Package

        /// <summary>
        /// Adds the share point event table.
        /// </summary>
        /// <param name="exportWorkflowTables">The export workflow tables.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <returns></returns>
        private XmlNode AddSharePointEventTable(XmlNode exportWorkflowTables, string profileName) {
            // Identical to AddWorkflowTable; both append a BuildTask element named by profileName.
            XmlElement tableNode = CreateElement(exportWorkflowTables, "BuildTask");
            CreateAttribute(tableNode, "Name", profileName);
            return tableNode;
        }

        /// <summary>
        /// Adds the workflow table.
        /// </summary>
        /// <param name="exportWorkflowTables">The export workflow tables.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <returns></returns>
        private XmlNode AddWorkflowTable(XmlNode exportWorkflowTables, string profileName) {
            XmlElement tableNode = CreateElement(exportWorkflowTables, "BuildTask");
            CreateAttribute(tableNode, "Name", profileName);
            return tableNode;
        }

        /// <summary>
        /// Adds the workflow table entry.
        /// </summary>
        /// <param name="exportWorkflowTable">The export workflow table.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        private void AddWorkflowTableEntry(XmlNode exportWorkflowTable, string name, string value) {
            // Appends one Variable element; its value is kept as attribute text, so XML strings
            // such as the list or form XML are escaped when OuterXml is taken.
            XmlElement sharePointEvent = CreateElement(exportWorkflowTable, "Variable");
            CreateAttribute(sharePointEvent, "Name", name);
            CreateAttribute(sharePointEvent, "Value", value);
        }

        /// <summary>
        /// Creates the attribute.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="name">The name.</param>
        /// <param name="val">The value.</param>
        private void CreateAttribute(XmlNode node, string name, string val) {
            // Creating the attribute through the parent's OwnerDocument keeps it in the same
            // document as the element it is appended to.
            XmlAttribute aNode = node.OwnerDocument.CreateAttribute(name);
            node.Attributes.Append(aNode);
            aNode.Value = val;
        }


        /// <summary>
        /// Creates a new Element based on the name supplied and adds it to the parent node
        /// </summary>
        /// <returns></returns>
        private XmlElement CreateElement(XmlNode parent, string name) {
            // The element is created by the parent's document and appended as its last child, so
            // entries keep the order of the calls.
            XmlElement newTable = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(newTable);
            return newTable;
        }

        /// <summary>
        /// Builds the text by plain concatenation. A process "Leave" in project "HR" gives Process
        /// with Name "Leave", Project "HR" and FolderPath set to ServerFolderPath.
        /// </summary>
        private string GetProcessXML(Authoring.Process Process) {
            StringBuilder resultb = new StringBuilder();
            resultb.Append("<Process>");
            resultb.Append("<Name>" + Process.Name + "</Name>");
            resultb.Append("<Project>" + Process.Project.Name + "</Project>");
            resultb.Append("<FolderPath>" + Process.ServerFolderPath + "</FolderPath>");
            resultb.Append("</Process>");
            return resultb.ToString();
        }

        /// <summary>
        /// Gets the start options as xml.
        /// </summary>
        /// <returns></returns>
        private string GetStartOptionsXML() {
            // ManualPermissions and RequireManageListPermission both carry the
            // RequireManageListPermission value. The major check-in option is written under the
            // element name AllowStartOnMajorCheckIn. Each value is "True" or "False".
            StringBuilder resultb = new StringBuilder();
            resultb.Append("<StartOptions>");
            resultb.Append("<AllowStartManually>" + AllowStartManually.ToString() + "</AllowStartManually>");
            resultb.Append("<ManualPermissions>" + RequireManageListPermission.ToString() + "</ManualPermissions>");
            resultb.Append(
                "<RequireManageListPermission>" + RequireManageListPermission.ToString() +
                "</RequireManageListPermission>");
            resultb.Append(
                "<AllowStartOnItemChanged>" + AllowStartOnItemChanged.ToString() + "</AllowStartOnItemChanged>");
            resultb.Append(
                "<AllowStartOnItemCreated>" + AllowStartOnItemCreated.ToString() + "</AllowStartOnItemCreated>");
            resultb.Append(
                "<AllowStartOnMajorCheckIn>" + AllowStartOnItemMajorCheckIn.ToString() +
                "</AllowStartOnMajorCheckIn>");
            resultb.Append("</StartOptions>");
            return resultb.ToString();
        }

        /// <summary>
        /// Gets the Folio parts text.
        /// </summary>
        /// <returns></returns>
        private string GetFolioPartsText() {
            // Each part adds its text or a bracketed token, followed by "|", including after the
            // last part; a part of another type adds only the separator. Parts "Order " and data
            // field ID give "Order |[DataField:ID]|".
            string result = "";

            foreach (K2FieldPart part in Folio.Parts) {
                if (part is ValueTypePart) {
                    result += part.Text;
                }

                if (part is XmlFieldPart) {
                    XmlFieldPart xmlpart = (XmlFieldPart) part;
                    // XML field parts keep both the field name and the XPath, for example
                    // "[XmlField:Order:Items/Item]".
                    result += "[XmlField:" + xmlpart.XmlFieldName + ":" + xmlpart.XPath + "]";
                }

                if (part is DataFieldPart) {
                    result += "[DataField:" + ((DataFieldPart) part).DataFieldName + "]";
                }

                if (part is WorkflowContextFieldPart) {
                    result += "[WorkflowContext:" + ((WorkflowContextFieldPart) part).ContextXPath + "]";
                }
                result += "|";
            }
            return result;
        }

        /// <summary>
        /// GetSPItemFields returns an empty array rather than null, so the process XML field is
        /// created even when no fields were found. The metadata field returned by
        /// CreateSharePointItemXMLFields is not used here; that method also stores it in
        /// SharePointItemMetaData.
        /// </summary>
        public void BuildMetaDataXML() {
            K2SPField[] fields = GetSPItemFields(true);
            if (fields != null) {
                CreateSharePointItemXMLFields(Process, fields);
            }
        }

        /// <summary>
        /// Gets the fields from the webservice.
        /// </summary>
        /// <param name="isDocumentLibrary">if set to <c>true</c> [is document library].</param>
        /// <returns></returns>
        private K2SPField[] GetSPItemFields(bool isDocumentLibrary) {
            // Queries content type fields first and then list fields. When both names are set, the
            // list result replaces the content type result. Whatever is still null at the end
            // becomes an empty array.
            K2SPField[] fields = null;
            string siteURL = SiteURL.DesignTimeValue.ToString();
            K2Field AssociatedListField = this.AssociatedList.Title;
            K2Field AssociatedContentTypeField = this.AssociatedContentType.Name;
            var credentials = new CredentialCache();
            // Credentials are resolved for the site URL and used for both web service calls.
            credentials = new ADCredentials().GetCredentials(this.SiteURL.DesignTimeValue);

            if ((AssociatedContentTypeField != null) &&
                (AssociatedContentTypeField.DesignTimeValue != string.Empty)) {
                // The proxy is disposed when the call finishes. Exceptions from this call are not
                // caught here, unlike the list call below.
                using (K2SPContentTypes webService =
                    InitializeContentTypes(SiteURL.DesignTimeValue, credentials)) {
                    fields =
                        webService.GetContentTypeFields(AssociatedContentTypeField.DesignTimeValue, false, false);
                }
            }

            try {
                if ((AssociatedListField != null) && (AssociatedListField.DesignTimeValue != string.Empty)) {
                    using (K2SPLists webService = InitializeLists(SiteURL.DesignTimeValue, credentials)) {
                        fields = webService.GetListFields(AssociatedListField.DesignTimeValue, true);
                    }
                }
            } catch (SoapException) {
                fields = null;
            }

            if (fields == null) {
                fields = new K2SPField[0];
            }

            return fields;
        }

        /// <summary>
        /// Writes the schema into a memory stream, rewinds to the start and reads the whole stream
        /// back as text.
        /// </summary>
        private string GetSchemaString(XmlSchema schema) {
            MemoryStream mem = new MemoryStream();

            schema.Write(mem);
            mem.Flush();
            mem.Seek(0, System.IO.SeekOrigin.Begin);

            StreamReader reader = new StreamReader(mem);
            string result = reader.ReadToEnd();

            reader.Close();
            mem.Close();

            return result;
        }

        /// <summary>
        /// Generate an XSD schema for the inputed XML
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private XmlSchema InferXml(string xml) {
            // Infers a schema set from the XML, compiles it and returns the first schema it
            // yields, or null when the set holds none.
            XmlReader reader = XmlReader.Create(new StringReader(xml));
            XmlSchemaInference inference = new XmlSchemaInference();
            XmlSchemaSet schemaSet = inference.InferSchema(reader);

            schemaSet.Compile();
            XmlSchema schema = null;

            foreach (XmlSchema myschema in schemaSet.Schemas()) {
                schema = myschema;
                //first schema
                break;
            }
            return schema;
        }

        /// <summary>
        /// Infers an Xml packet and outputs the schema as a string
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private string InferXmlAsString(string xml) {
            // Passes the schema from InferXml straight to GetSchemaString.
            XmlSchema schema = InferXml(xml);
            return GetSchemaString(schema);
        }

        /// <summary>
        /// Methods complete's the sharePoint XML fields creation
        /// </summary>
        private K2Field CreateSharePointItemXMLFields(Authoring.Process process, K2SPField[] SPFields) {
            //SharepointSettings
            //Creates the XMLFields for the workflow and enters the valid XML values
            XmlField xmlfield = new XmlField();

            // The instance XML becomes both the field's value and its MetaData, while the XSD text
            // goes into SchemaURI.
            string XmlValue = BuildMetaDataXMLValue(SPFields);
            string XmlMetaData = BuildMetaDataXMLSchema(SPFields);

            xmlfield.Name = _spItemName;
            xmlfield.Value = XmlValue;
            xmlfield.MetaData = XmlValue;
            xmlfield.SchemaURI = XmlMetaData;

            // An existing field of the same name is removed first, so repeated calls replace it
            // rather than adding a duplicate.
            if (process.XmlFields.Contains(_spItemName)) {
                process.XmlFields.Remove(process.XmlFields[_spItemName]);
            }
            process.XmlFields.Add(xmlfield);

            // The metadata field is cloned twice: one copy goes into SharePointItemMetaData and
            // the other is returned, so the two are separate objects.
            K2Field MetaDataField = BuildXmlMetaDataValue(SPFields).Clone<K2Field>();

            this.SharePointItemMetaData = MetaDataField.Clone<K2Field>();

            return MetaDataField;
        }

        /// <summary>
        /// Takes in an array of SPFields and generates an XML packet to return these values
        /// </summary>
        /// <param name="SPFields"></param>
        /// <returns></returns>
        private string BuildMetaDataXMLValue(K2SPField[] SPFields) {
            // Writes MetaData/Items/Item with one empty element per field, named by its internal
            // name and carrying Title and Name attributes. Fields Title and Due titled "Due Date"
            // give an Item holding Title with Title="Title" and Name="Title", then Due with
            // Title="Due Date" and Name="Due".
            string ret = string.Empty;
            StringWriter sw = new StringWriter();

            XmlTextWriter xw = new XmlTextWriter(sw);
            xw.WriteStartElement("MetaData");
            xw.WriteStartElement("Items");
            xw.WriteStartElement("Item");
            foreach (var row in SPFields) {
                // Fields with no internal name are skipped, since an element needs a name.
                if (row.InternalName != null) {
                    xw.WriteStartElement(row.InternalName);
                    if (row.Title != null) {
                        xw.WriteAttributeString("Title", row.Title);
                    }

                    if (row.InternalName != null) {
                        xw.WriteAttributeString("Name", row.InternalName);
                    }

                    xw.WriteEndElement();
                }
            }
            // Closes Item, Items and MetaData in that order, matching the three start elements
            // above.
            xw.WriteEndElement();
            xw.WriteEndElement();
            xw.WriteEndElement();

            // The text is read from the StringWriter before the writers are closed.
            ret = sw.ToString();

            xw.Close();
            sw.Dispose();
            return ret;
        }

        /// <summary>
        /// Takes in an array of SPFields and generates an XSD Schema to be used for this XML
        /// </summary>
        /// <param name="SPFields"></param>
        /// <returns></returns>
        private string BuildMetaDataXMLSchema(K2SPField[] SPFields) {
            //Build up an XSD script representing the Metadata
            XmlSchemaElement root;
            // Mirrors the shape of BuildMetaDataXMLValue: MetaData holds Items, which holds Item,
            // with one element per field typed by MapSPtoSchemaType and carrying Title and Name
            // string attributes.
            XmlSchema schema = XMLSchemaHelper.CreateBlankSchema("MetaData", out root);
            //Add the Items node (Instance)
            XmlSchemaObject Items =
                XMLSchemaHelper.AddGroup(
                    XMLSchemaHelper.AddGroup(root, "Items", false, false, false), "Item", false, false, false);

            // Unlike the value builder, every field is added here, including those whose internal
            // name is null.
            foreach (var fieldRow in SPFields) {
                XmlSchemaObject fieldItem = XMLSchemaHelper.AddElementField(Items, fieldRow.InternalName,
                    XMLSchemaHelper.MapSPtoSchemaType(fieldRow.Type), false, false, null);
                //Add the title
                XMLSchemaHelper.AddAttributeField(fieldItem, "Title", "string", true, null);
                //Add the Display Name
                XMLSchemaHelper.AddAttributeField(fieldItem, "Name", "string", true, null);
            }

            return XMLSchemaHelper.GetSchemaString(schema);
        }

        /// <summary>
        /// Builds a field holding the metadata of every SharePoint field and the associated content type
        /// </summary>
        /// <param name="SPFields"></param>
        /// <returns></returns>
        private K2Field BuildXmlMetaDataValue(K2SPField[] SPFields) {
            // Builds an XML template as a sequence of parts: literal text for the tags, and an
            // XmlFieldPart for each value that is read from the SharePoint item field at
            // MetaData/Items/Item/InternalName. For a field Due the XPath is
            // MetaData/Items/Item/Due, and the field name is the item field name above.
            K2Field metaData = new K2Field(base.Container);
            metaData.Parts.Add(new ValueTypePart("<Fields>"));
            XmlFieldPart valuePart;

            foreach (var field in SPFields) {
                metaData.Parts.Add(new ValueTypePart("<Field>"));
                metaData.Parts.Add(new ValueTypePart("<Title>"));
                metaData.Parts.Add(new ValueTypePart(field.Title));
                metaData.Parts.Add(new ValueTypePart("</Title>"));
                metaData.Parts.Add(new ValueTypePart("<Name>"));
                metaData.Parts.Add(new ValueTypePart(field.InternalName));
                metaData.Parts.Add(new ValueTypePart("</Name>"));
                metaData.Parts.Add(new ValueTypePart("<Type>"));
                metaData.Parts.Add(new ValueTypePart(field.Type));
                metaData.Parts.Add(new ValueTypePart("</Type>"));
                metaData.Parts.Add(new ValueTypePart("<Value>"));
                valuePart = new XmlFieldPart("Process", _spItemName, "MetaData/Items/Item/" + field.InternalName);
                metaData.Parts.Add(valuePart);
                metaData.Parts.Add(new ValueTypePart("</Value>"));
                metaData.Parts.Add(new ValueTypePart("<ValueFieldType>"));
                // The enum name is written as text, so the type element reads "XmlField".
                metaData.Parts.Add(new ValueTypePart(SourceCode.Workflow.Common.K2FieldTypes.XmlField.ToString()));
                metaData.Parts.Add(new ValueTypePart("</ValueFieldType>"));
                metaData.Parts.Add(new ValueTypePart("<ValueFieldScope>"));
                // Scope, field name and XPath are copied from the part just created, so they
                // always agree with the value part above.
                metaData.Parts.Add(new ValueTypePart(valuePart.Scope));
                metaData.Parts.Add(new ValueTypePart("</ValueFieldScope>"));
                metaData.Parts.Add(new ValueTypePart("<ValueFieldName>"));
                metaData.Parts.Add(new ValueTypePart(valuePart.XmlFieldName));
                metaData.Parts.Add(new ValueTypePart("</ValueFieldName>"));
                metaData.Parts.Add(new ValueTypePart("<ValueFieldXPath>"));
                metaData.Parts.Add(new ValueTypePart(valuePart.XPath));
                metaData.Parts.Add(new ValueTypePart("</ValueFieldXPath>"));
                metaData.Parts.Add(new ValueTypePart("</Field>"));
            }

            //Add the content type
            metaData.Parts.Add(new ValueTypePart("<Field>"));
            metaData.Parts.Add(new ValueTypePart("<Title>"));
            metaData.Parts.Add(new ValueTypePart("Content Type"));
            metaData.Parts.Add(new ValueTypePart("</Title>"));
            metaData.Parts.Add(new ValueTypePart("<Name>"));
            metaData.Parts.Add(new ValueTypePart("Content Type"));
            metaData.Parts.Add(new ValueTypePart("</Name>"));
            metaData.Parts.Add(new ValueTypePart("<Type></Type>"));
            metaData.Parts.Add(new ValueTypePart("<Value>"));
            metaData.Parts.Add(AssociatedContentType.Name.DesignTimeValue);
            metaData.Parts.Add(new ValueTypePart("</Value>"));
            metaData.Parts.Add(new ValueTypePart("</Field>"));
            metaData.Parts.Add(new ValueTypePart("</Fields>"));
            return metaData;
        }

        /// <summary>
        /// Points the content type web service proxy at the site's _vti_bin folder, applies the
        /// credentials and connection settings, and returns the proxy undisposed; the caller
        /// disposes it.
        /// </summary>
        private K2SPContentTypes InitializeContentTypes(string siteUrl, CredentialCache credentials) {
            K2SPContentTypes dms = new K2SPContentTypes();

            K2Uri siteUri = new K2Uri(siteUrl);
            dms.Url = siteUri.FormatURI(true) + "_vti_bin/K2SPContentTypes.asmx";
            new SourceCode.Workflow.Common.Authentication.WebServices().SetProperties(dms, dms.Url, credentials, false,
                DesignHelper.GetSmartObjectServerConnectionString());
            // Proxy timeouts are in milliseconds, so 120000 allows two minutes per call.
            dms.Timeout = 120000;
            return dms;
        }

        /// <summary>
        /// Same setup as InitializeContentTypes, aimed at the lists web service under the site's
        /// _vti_bin folder, with the same two-minute timeout.
        /// </summary>
        private K2SPLists InitializeLists(string siteUrl, CredentialCache credentials) {
            K2SPLists dms = new K2SPLists();

            K2Uri siteUri = new K2Uri(siteUrl);
            dms.Url = siteUri.FormatURI(true) + "_vti_bin/K2SPLists.asmx";
            new SourceCode.Workflow.Common.Authentication.WebServices().SetProperties(dms, dms.Url, credentials, false,
                DesignHelper.GetSmartObjectServerConnectionString());
            dms.Timeout = 120000;
            return dms;
        }

        #endregion Generate XML fields
    }
}
