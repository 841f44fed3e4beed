/*
 * Keeps the settings behind the SmartObject associations property wizard: the association list,
 * creation settings for workflow and reporting SmartObjects, and the service/designer mapping
 * collection. Each of these is created lazily with defaults the first time its property is read.
 * OnSave and OnLoad persist them, and OnLoad also reads older boolean keys. OnPrepareForDeployment
 * adds one deployment target per service, and each target can be switched off through
 * configuration. The flag _hasSmartObjectServicesDesignerMappingsLoaded links OnLoad, OnSave,
 * SynchronizeSmartObjectServicesDesignerMapping and Validate: after a load that found no saved
 * mappings, Validate rebuilds them, reports what it did and tries to save the process.
 */
using System;
using System.IO;
using System.Resources;
using System.Security.Principal;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Design;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Authoring.Schema;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SmartObjectServices.Resources;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Workflow.Design.SmartObjectServices;
namespace SourceCode.Workflow.Design.Associations {
    /// <summary>
    /// The SmartObjectTypes property wizard for a XOML workflow.
    /// </summary>
    /// <seealso cref="SourceCode.Workflow.Design.Associations.AssociationsWizardDefinition"/>
    [K2Image(typeof(AssociationIcon))]
    public class AssociationsPropertyDefinition : PropertyWizardDefinition {

        /// <summary>
        /// Selects which configuration key GetDefaultInitializeValueForWFandWFRptSO reads: WF for
        /// the workflow creation default, WFRpt for the reporting one.
        /// </summary>
        private enum WFandWFRpt {

            /// <summary>
            /// Workflow Smart Objects
            /// </summary>
            WF,
            /// <summary>
            /// Workflow Reporting Smart Objects
            /// </summary>
            WFRpt
        }

        #region Fields

        /// <summary>
        /// Stays null until WorkflowSmartObjectsCreation is first read, which fills in defaults;
        /// OnSave and Clone skip it while it is still null.
        /// </summary>
        private SmartObjectCreation _workflowSmartObjectsCreation;
        /// <summary>
        /// Same lazy pattern as the workflow settings, but the reporting CreateTask falls back to
        /// true rather than false when no configuration value is found.
        /// </summary>
        private SmartObjectCreation _reportingSmartObjectsCreation;
        /// <summary>
        /// InitializeFields sets this to true. OnSave always writes it, and it is passed unchanged
        /// to deployment and synchronization.
        /// </summary>
        private bool _useSmartObjectServicesDesignerMapping;
        /// <summary>
        /// Created by the Associations getter on first read; OnSave writes it only when it holds at
        /// least one item.
        /// </summary>
        private PersistableObjectList<Association> _associations;
        private SmartObjectServicesDesignerMappingCollection _smartObjectServicesDesignerMappings;
        /// <summary>
        /// Becomes false only when OnLoad finds no saved mappings, and that state makes Validate
        /// repair them. It is set back to true when OnSave writes mappings or a synchronization
        /// completes without throwing.
        /// </summary>
        private bool _hasSmartObjectServicesDesignerMappingsLoaded;

        #endregion

        #region Constructors



        /// <summary>
        /// Initializes a new instance of the <see cref="AssociationsPropertyDefinition"/> class.
        /// </summary>
        public AssociationsPropertyDefinition() {
            // Both constructors apply the same defaults through InitializeFields, so the loaded
            // flag starts out true until OnLoad says otherwise.
            InitializeFields();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociationsPropertyDefinition"/> class.
        /// </summary>
        /// <param name="registeredPropertyWizard">The registered property wizard.</param>
        public AssociationsPropertyDefinition(PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard) {
            InitializeFields();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the associations.
        /// </summary>
        /// <value>The associations.</value>
        public PersistableObjectList<Association> Associations {
            get {
                if( _associations == null ) {
                    // Assigning through the setter passes the field by ref to
                    // OnNotifyPropertyChanged, so creating the list takes the same path as any
                    // other assignment.
                    Associations = new PersistableObjectList<Association>(this);
                }

                return _associations;
            }
            internal set { OnNotifyPropertyChanged("Associations", ref _associations, value); }
        }

        /// <summary>
        /// Determines whether the workflow smart objects should be autmatically created.
        /// </summary>
        public bool CreateWorkflowSmartObjects {
            // Reading or writing this flag goes through WorkflowSmartObjectsCreation, so the first
            // access may create default settings.
            get { return WorkflowSmartObjectsCreation.CreateTask; }
            set { WorkflowSmartObjectsCreation.CreateTask = value; }
        }

        /// <summary>
        /// Get the Workflow SmartObjects Creation Settings.
        /// </summary>
        public SmartObjectCreation WorkflowSmartObjectsCreation {
            get {
                if( _workflowSmartObjectsCreation == null ) {
                    // Assigning through the setter first means the later reads in this block find
                    // a non-null field and do not re-enter this branch. With no configuration
                    // value, the defaults are CreateTask false and CreateProcessSmartObjects true.
                    WorkflowSmartObjectsCreation = new SmartObjectCreation();

                    // Initialize to default settings.
                    WorkflowSmartObjectsCreation.CreateTask = GetDefaultInitializeValueForWFandWFRptSO(WFandWFRpt.WF, false);
                    WorkflowSmartObjectsCreation.CreateProcessSmartObjects = true;
                }

                return _workflowSmartObjectsCreation;
            }
            internal set { OnNotifyPropertyChanged("WorkflowSmartObjectsCreation", ref _workflowSmartObjectsCreation, value); }
        }

        /// <summary>
        /// Determines whether the reporting smart objects should be autmatically created.
        /// </summary>
        public bool CreateReportingSmartObjects {
            get { return ReportingSmartObjectsCreation.CreateTask; }
            set { ReportingSmartObjectsCreation.CreateTask = value; }
        }

        /// <summary>
        /// Get the Reporting SmartObjects Creation Settings.
        /// </summary>
        public SmartObjectCreation ReportingSmartObjectsCreation {
            get {
                if( _reportingSmartObjectsCreation == null ) {
                    // With no configuration value, CreateTask falls back to true here, so
                    // reporting SmartObjects are created by default while workflow ones are not.
                    ReportingSmartObjectsCreation = new SmartObjectCreation();
                    // Initialize to default settings.
                    ReportingSmartObjectsCreation.CreateTask = GetDefaultInitializeValueForWFandWFRptSO(WFandWFRpt.WFRpt, true);
                    ReportingSmartObjectsCreation.CreateProcessSmartObjects = true;
                }

                return _reportingSmartObjectsCreation;
            }
            internal set { OnNotifyPropertyChanged("ReportingSmartObjectsCreation", ref _reportingSmartObjectsCreation, value); }
        }

        /// <summary>
        /// Determines whether to use the <see cref="SmartObjectServicesDesignerMapping"/> or not. If not the default values are used.
        /// </summary>
        public bool UseSmartObjectServicesDesignerMapping {
            get { return _useSmartObjectServicesDesignerMapping; }
            set { OnNotifyPropertyChanged("UseSmartObjectServicesDesignerMapping", ref _useSmartObjectServicesDesignerMapping, value); }
        }

        /// <summary>
        /// Returns the process.
        /// </summary>
        public Process Process {
            get {
                // Returns non-null only when the container is a WizardDefinition whose Parent is a
                // Process. OnPrepareForDeployment returns early on null, and OnSave passes the
                // value straight to Refresh.
                if( Container != null && Container is WizardDefinition ) {
                    return ((WizardDefinition)Container).Parent as Process;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="SourceCode.Workflow.Design.SmartObjectServices.SmartObjectServicesDesignerMappingCollection"/>.
        /// </summary>
        /// <value>The smart object services designer mappings.</value>
        internal SmartObjectServicesDesignerMappingCollection SmartObjectServicesDesignerMappings {
            get {
                if( _smartObjectServicesDesignerMappings == null ) {
                    // Created with this definition as its constructor argument. OnLoad relies on
                    // this getter to supply a collection before it clears and refills it.
                    SmartObjectServicesDesignerMappings = new SmartObjectServicesDesignerMappingCollection(this);
                }

                return _smartObjectServicesDesignerMappings;
            }
            set { OnNotifyPropertyChanged("SmartObjectServicesDesignerMappings", ref _smartObjectServicesDesignerMappings, value); }
        }

        #endregion

        #region IPersistable Members

        /// <summary>
        /// Called by Save() to allow the object to add any required information to the serialization chain.
        /// </summary>
        /// <param name="content">The interface used when setting properties onto the object.</param>
        protected override void OnSave(ISerializationInfo content) {
            // The creation settings are written only once they exist, the mapping flag is always
            // written, and associations are written only when the list is non-empty.
            base.OnSave(content);

            if( _workflowSmartObjectsCreation != null ) {
                content.SetProperty("WorkflowSmartObjectsCreation", _workflowSmartObjectsCreation);
            }
            if( _reportingSmartObjectsCreation != null ) {
                content.SetProperty("ReportingSmartObjectsCreation", _reportingSmartObjectsCreation);
            }

            content.SetProperty("UseSmartObjectServicesDesignerMapping", _useSmartObjectServicesDesignerMapping);

            if( _associations != null && _associations.Count > 0 ) {
                content.SetListProperty("Associations", _associations);
            }


            // Reading the property creates the collection if it was never built, and Refresh runs
            // with the current Process on every save before the count check decides whether
            // mappings are written.
            SmartObjectServicesDesignerMappings.Refresh(this.Process);
            if( _smartObjectServicesDesignerMappings != null && _smartObjectServicesDesignerMappings.Count > 0 ) {
                content.SetListProperty("SmartObjectServicesDesignerMappings", _smartObjectServicesDesignerMappings);
                // Once mappings have been written, Validate no longer treats them as missing.
                _hasSmartObjectServicesDesignerMappingsLoaded = true;
            }
        }

        /// <summary>
        /// Called by Load() to allow the object to retrieve any required information from the serialization chain.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content) {
            base.OnLoad(content);

            if( content.HasProperty( "Associations" ) ) {
                // The getter supplies the target list, and the loaded items are added to it. Each
                // non-deleted or deleted item then gets its ParentDefinition set to this
                // definition.
                content.GetListProperty( "Associations", Associations );

                foreach( Association association in _associations )
                    association.ParentDefinition = this;
            }

            if( content.HasProperty( "WorkflowSmartObjectsCreation" ) ) {
                // A saved settings object replaces any defaults the getter may already have
                // created.
                WorkflowSmartObjectsCreation = (SmartObjectCreation)content.GetPropertyAsPersistableObject("WorkflowSmartObjectsCreation");
            }

            if( content.HasProperty( "ReportingSmartObjectsCreation" ) ) {
                ReportingSmartObjectsCreation = (SmartObjectCreation)content.GetPropertyAsPersistableObject("ReportingSmartObjectsCreation");
            }

            // OBSOLETE
            if( content.HasProperty( "CreateWorkflowSmartObjects" ) ) {
                // Older saves stored only a boolean. It is read after the newer key, so when both
                // are present its CreateTask value wins. When it is true, process and event
                // creation are also switched on. Example: a file holding only
                // CreateWorkflowSmartObjects=true gets the default settings first, then
                // CreateTask, CreateProcessSmartObjects and CreateEventSmartObjects all set to
                // true.
                WorkflowSmartObjectsCreation.CreateTask = content.GetPropertyAsBoolean("CreateWorkflowSmartObjects");

                if( WorkflowSmartObjectsCreation.CreateTask ) {
                    WorkflowSmartObjectsCreation.CreateProcessSmartObjects = true;
                    WorkflowSmartObjectsCreation.CreateEventSmartObjects = true;
                }
            }

            // OBSOLETE
            if( content.HasProperty( "CreateReportingSmartObjects" ) ) {
                // Reporting mirrors the workflow case, and a true value here also switches on
                // activity SmartObject creation.
                ReportingSmartObjectsCreation.CreateTask = content.GetPropertyAsBoolean("CreateReportingSmartObjects");

                if( ReportingSmartObjectsCreation.CreateTask ) {
                    ReportingSmartObjectsCreation.CreateProcessSmartObjects = true;
                    ReportingSmartObjectsCreation.CreateActivitySmartObjects = true;
                    ReportingSmartObjectsCreation.CreateEventSmartObjects = true;
                }
            }


            if( content.HasProperty("UseSmartObjectServicesDesignerMapping") ) {
                // If the key is absent, the value set by InitializeFields (true) stays.
                _useSmartObjectServicesDesignerMapping = content.GetPropertyAsBoolean("UseSmartObjectServicesDesignerMapping");
            }

            if( content.HasProperty("SmartObjectServicesDesignerMappings") ) {
                // Clearing first keeps loaded mappings from being appended to ones created
                // earlier, such as by a Refresh during a previous save.
                SmartObjectServicesDesignerMappings.Clear();
                content.GetListProperty("SmartObjectServicesDesignerMappings", SmartObjectServicesDesignerMappings);
                _hasSmartObjectServicesDesignerMappingsLoaded = true;
            } else {
                // No saved mappings means the next Validate will synchronize or refresh them and
                // try to save the process.
                _hasSmartObjectServicesDesignerMappingsLoaded = false;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns a copy of the object.
        /// </summary>
        public override T Clone<T>() {
            // Creation settings and each mapping are cloned one by one, but associations are added
            // as the same instances, so the clone and the source share Association objects. The
            // getters on newObject create its collections as needed.
            AssociationsPropertyDefinition newObject = base.Clone<AssociationsPropertyDefinition>();
            if( _workflowSmartObjectsCreation != null ) {
                newObject.WorkflowSmartObjectsCreation = _workflowSmartObjectsCreation.Clone<SmartObjectCreation>();
            }
            if( _reportingSmartObjectsCreation != null ) {
                newObject.ReportingSmartObjectsCreation = _reportingSmartObjectsCreation.Clone<SmartObjectCreation>();
            }

            newObject._useSmartObjectServicesDesignerMapping = _useSmartObjectServicesDesignerMapping;

            if( _associations != null && _associations.Count > 0 ) {
                foreach( Association association in _associations ) {
                    newObject.Associations.Add(association);    // Copy by reference; design not suppoosed to change.
                }
            }

            if( _smartObjectServicesDesignerMappings != null && _smartObjectServicesDesignerMappings.Count > 0 ) {
                foreach( SmartObjectServicesDesignerMapping mapping in _smartObjectServicesDesignerMappings ) {
                    newObject.SmartObjectServicesDesignerMappings.Add(mapping.Clone<SmartObjectServicesDesignerMapping>());
                }
            }

            return newObject as T;
        }

        /// <summary>
        /// Builds the task and resource collections (if not already created) and adds the current object with it's information to the resource collection for deployment.
        /// </summary>
        /// <param name="package">The <see cref="DeploymentPackage"/> onto which the deployment information must be added.</param>
        protected override void OnPrepareForDeployment(DeploymentPackage package) {
            base.OnPrepareForDeployment(package);

            // Without an owning Process, only the base preparation runs and no service targets are
            // added.
            if( Process == null ) {
                return;
            }

            // The workflow target is prepared before the reporting one. Their ExecutionOrder
            // values are 110 and 120.
            CreateWorkflowServiceTask(package);
            CreateWorkflowReportingServiceTask(package);
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            // Owned collections and settings are disposed only when disposing is true. The fields
            // are nulled in either case, so a later read through the lazy getters would build
            // fresh defaults.
            if( disposing ) {
                if( _associations != null ) {
                    _associations.Dispose();
                }
                if( _smartObjectServicesDesignerMappings != null ) {
                    _smartObjectServicesDesignerMappings.Dispose();
                }

                if( _workflowSmartObjectsCreation != null ) {
                    _workflowSmartObjectsCreation.Dispose();
                }
                if( _reportingSmartObjectsCreation != null ) {
                    _reportingSmartObjectsCreation.Dispose();
                }
            }

            _associations = null;
            _smartObjectServicesDesignerMappings = null;

            _workflowSmartObjectsCreation = null;
            _reportingSmartObjectsCreation = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// A method with no arguments that must indicate whether the object is valid, by returning either null, or a <see cref="ValidationErrorCollection"/> containing the errors.
        /// </summary>
        protected override ValidationErrorCollection Validate() {
            // Errors come back in the collection from base.Validate, with any entries added here
            // appended to it.
            ValidationErrorCollection errors = base.Validate();

            // Repair runs only after a load without saved mappings. It first tries to synchronize
            // with the default server, and if that throws it falls back to Refresh with the
            // current Process. Either way an entry naming the path taken is added.
            if( !_hasSmartObjectServicesDesignerMappingsLoaded ) {
                string message = "SmartObject Services and Designer Mappings were not found on loading the process and have automatically {0}. Please save the process to ensure the mappings are kept.";
                try {
                    SynchronizeSmartObjectServicesDesignerMapping();
                    errors.Add(new ValidationError(string.Format(message, "been synchronized with the default server"), true,this));
                } catch {
                    SmartObjectServicesDesignerMappings.Refresh(Process);
                    errors.Add(new ValidationError(string.Format(message, "created new mappings"), true, this));
                }

                //Only save process if it is not checkedOut, will get caught on siode save for checkedout processes.
                try {
                    // Automatic saving is attempted only when the project file is not open, and
                    // any exception from it becomes an error entry instead of escaping Validate.
                    if( !Process.ProjectFile.IsOpen ) {
                        Process.Save();
                    }
                } catch {
                    errors.Add(new ValidationError(string.Format("Unable to automatically save changes to process '{0}' after creating SmartObject Services and Designer Mappings.", Process.Name), true, this));
                }
            }

            // This check runs whether or not a repair happened, so a collection that is still
            // missing or empty adds the configuration error.
            if( _smartObjectServicesDesignerMappings == null ) {
                errors.Add(new ValidationError("SmartObject Services and Designer Mappings not Configured. Use the 'Synchronize' in the 'SmartObject Associations Properties Wizard' to resolve this conflict.", this) );
            } else if( _smartObjectServicesDesignerMappings.Count == 0 ) {
                errors.Add(new ValidationError("SmartObject Services and Designer Mappings not Configured. Use the 'Synchronize' in the 'SmartObject Associations Properties Wizard' to resolve this conflict.", this) );
            }

            return errors;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Find an association by <see cref="Association.AliasName"/>.
        /// </summary>
        /// <param name="aliasName">The alias name to find.</param>
        /// <returns>The association</returns>
        public Association FindAssociation(string aliasName) {
            // Returns the first association that is not Deleted and whose AliasName equals
            // aliasName, ignoring case under the invariant culture. For example, "orders" finds an
            // alias "Orders". It returns null when the list was never created or nothing matches.
            try {
                Association returnValue = null;

                if( _associations != null ) {
                    // Find association.
                    foreach( Association association in _associations ) {
                        if( !association.Deleted && association.AliasName.Equals(aliasName, StringComparison.InvariantCultureIgnoreCase) ) {
                            returnValue = association;
                            break;
                        }
                    }
                }

                return returnValue;
            } catch( Exception ex ) {
                throw ex;
            }
        }

        #endregion

        #region Private Methods

        private void InitializeFields() {
            // UseSmartObjectServicesDesignerMapping defaults to true. OnLoad overrides it only
            // when the saved key is present.
            _useSmartObjectServicesDesignerMapping = true;
            _hasSmartObjectServicesDesignerMappingsLoaded = true; //Set to true by defalt, when this property is loaded it is set to false.
        }

        /// <summary>
        /// When the "Workflow Service Enabled" setting is present, it is read with bool.Parse. That
        /// accepts only "true" or "false" in any case, and any other text throws FormatException
        /// out of deployment preparation. A missing setting leaves the service enabled.
        /// </summary>
        private void CreateWorkflowServiceTask(DeploymentPackage package) {
            bool enabled = true;
            if( ConfigurationManager.Settings["Workflow Service Enabled"] != null ) {
                enabled = bool.Parse(ConfigurationManager.Settings["Workflow Service Enabled"].Value);
            }

            if( !enabled ) {
                return;
            }

            DeploymentTarget target = null;
            string targetText = Resource.Package_Text_WorkflowService;


            // An existing target is looked up by its text and reused, so preparing more than once
            // shares one target instead of adding a duplicate.
            if( !package.Targets.Contains(targetText) ) {
                target = new DeploymentTarget(this);

                target.Text = targetText;
                target.Description = Resource.Package_Description_WorkflowService;
                target.ExecutionOrder = 110;
                target.Enabled = true;

                package.Targets.Add(target);
            } else {
                target = package.Targets[targetText];
            }

            // The deployment task and package resource are added only when CreateTask is true. The
            // target is still added, and the four assembly dependencies below are added on every
            // call.
            if( WorkflowSmartObjectsCreation.CreateTask ) {
                Deployment deployment = new Deployment();
                deployment.GetDeploymentTask(Deployment.ServiceInstanceType.WorkflowService, this.Process, target);
                deployment.SetPackageResource(Deployment.ServiceInstanceType.WorkflowService, this.Process, this.Associations, this.SmartObjectServicesDesignerMappings, this.UseSmartObjectServicesDesignerMapping, this.WorkflowSmartObjectsCreation, package);
            }

            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Common.dll")));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.SmartObjects.Authoring.dll")));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.SmartObjects.Management.dll")));
        }

        /// <summary>
        /// Mirrors CreateWorkflowServiceTask, using the "Workflow Reporting Service Enabled"
        /// setting, the reporting resource texts, ExecutionOrder 120 and
        /// ReportingSmartObjectsCreation.
        /// </summary>
        private void CreateWorkflowReportingServiceTask(DeploymentPackage package) {
            bool enabled = true;
            if( ConfigurationManager.Settings["Workflow Reporting Service Enabled"] != null ) {
                enabled = bool.Parse(ConfigurationManager.Settings["Workflow Reporting Service Enabled"].Value);
            }

            if( !enabled ) {
                return;
            }

            DeploymentTarget target = null;
            string targetText = Resource.Package_Text_WorkflowReportingService;

            if( !package.Targets.Contains(targetText) ) {
                target = new DeploymentTarget(this);

                target.Text = targetText;
                target.Description = Resource.Package_Description_WorkflowReportingService;
                target.ExecutionOrder = 120;
                target.Enabled = true;

                package.Targets.Add(target);
            } else {
                target = package.Targets[targetText];
            }

            // As in the workflow case, the task and resource depend on CreateTask, but the target
            // and dependencies do not.
            if( ReportingSmartObjectsCreation.CreateTask ) {
                Deployment deployment = new Deployment();
                deployment.GetDeploymentTask(Deployment.ServiceInstanceType.WorkflowReportingService, this.Process, target);
                deployment.SetPackageResource(Deployment.ServiceInstanceType.WorkflowReportingService, this.Process, this.Associations, this.SmartObjectServicesDesignerMappings, this.UseSmartObjectServicesDesignerMapping, this.ReportingSmartObjectsCreation, package);
            }

            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Common.dll")));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.SmartObjects.Authoring.dll")));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.SmartObjects.Management.dll")));
        }

        /// <summary>
        /// Update the <see cref="SmartObjectServicesDesignerMapping"/> for each association to present existing <see cref="SmartObject"/> value. 
        /// This will be lost on deployment.
        /// <param name="serverConnectionString">Bridge server connectionstring</param>
        /// </summary>
        public string SynchronizeSmartObjectServicesDesignerMapping( string serverConnectionString )
        {
            // A non-empty connection string selects that server, and null or empty selects the
            // default server. The returned message comes from the Synchronization call, and stays
            // empty only if that call returns it so.
            string message = string.Empty;

            try {
                // The using block disposes the Synchronization object even when the update throws.
                using( Synchronization synchronization = new Synchronization() ) {
                    if( !string.IsNullOrEmpty( serverConnectionString ) ) {
                        message = synchronization.UpdateSmartObjectServicesDesignerMappingGUIDwithServer( Process, Associations, SmartObjectServicesDesignerMappings, UseSmartObjectServicesDesignerMapping, serverConnectionString );
                    }
                    else {
                        message = synchronization.UpdateSmartObjectServicesDesignerMappingGUIDwithDefaultServer( Process, Associations, SmartObjectServicesDesignerMappings, UseSmartObjectServicesDesignerMapping );
                    }
                }

                // Reached only when the update returned without throwing. The catch rethrows, so a
                // failed synchronization leaves the flag unchanged.
                this._hasSmartObjectServicesDesignerMappingsLoaded = true;
            }
            catch( Exception ex ) {
                throw ex; 
            }

            return message;
        }

        /// <summary>
        /// Update using the default server connectionstring.  See <see cref="SynchronizeSmartObjectServicesDesignerMapping(string)"/>
        /// </summary>
        public string SynchronizeSmartObjectServicesDesignerMapping()
        {
            // Passing string.Empty sends the call down the default-server branch of the overload.
            return this.SynchronizeSmartObjectServicesDesignerMapping( string.Empty );
        }

        /// <summary>
        /// Gets the default initialize value for checkbox in SmartObjectCreation for Workflow and Reporting StringTable.
        /// </summary>
        /// <param name="settingfor">Gets the default settings for Workflow,WorkflowReporting Services.</param>
        /// <param name="defaultIfNoSettingsFound">DefaultIfNoSettingsFound.</param>
        /// <returns>True if to enable, False if to disable.</returns>
        private bool GetDefaultInitializeValueForWFandWFRptSO(WFandWFRpt settingfor, bool defaultIfNoSettingsFound) {
            // Starts from the caller's fallback and replaces it only with a non-empty setting that
            // Convert.ToBoolean can parse. Convert.ToBoolean accepts only "true" or "false" in any
            // case. For example, "True" gives true, while "yes" throws, the exception is
            // swallowed, and the fallback stays. A failing configuration lookup also keeps the
            // fallback.
            bool localresult = defaultIfNoSettingsFound;
            string key = string.Empty;

            switch( settingfor ) {
                case WFandWFRpt.WF:
                key = "Default Initialize Value For CreateWorkflowSmartObjects";
                break;
                case WFandWFRpt.WFRpt:
                key = "Default Initialize Value For CreateWorkflowReportingSmartObjects";
                break;
            }
            try {
                // The settings come from the property wizard entry registered under this fixed key
                // in ConfigurationManager.PropertyWizards.
                PropertyWizardElement smartObjectSettings = ConfigurationManager.PropertyWizards["2124FC5B-E0CF-49D9-8331-DF2B47F2A93E"];
                if( smartObjectSettings != null && smartObjectSettings.Settings[key] != null && !string.IsNullOrEmpty(smartObjectSettings.Settings[key].Value) ) {
                    try {
                        localresult = Convert.ToBoolean(smartObjectSettings.Settings[key].Value);
                    } catch {
                        //Do Nothing
                    }
                }
            } catch {
                //Do Nothing
            }
            return localresult;
        }
        #endregion
    }
}
