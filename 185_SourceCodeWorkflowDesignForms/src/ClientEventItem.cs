/*
 * Holds the design-time settings of a workflow client event bound to a form: the form and its
 * state, load and submit rules, workflow strip placement, message, navigation URL, item reference
 * and allocation flags. Properties report changes through OnNotifyPropertyChanged. OnSave writes
 * mostly non-default values under string keys, and OnLoad reads the same keys back; OnLoad also
 * converts an older page-based layout. Clone copies the scalar settings and deep-clones the
 * reference members. At deployment, each item finds or creates one shared target and task in the
 * package and appends a dictionary describing itself to a list resource that all client event
 * items share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.Configuration;
using SourceCode.Framework;

using SourceCode.Framework.Design;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Workflow.UI.Component;
using SourceCode.Hosting.Server.Interfaces;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.Forms
{
    /// <summary>
    /// Client Event Item
    /// </summary>
    public class ClientEventItem : EventItem, IClientEventWizardData
    {
        #region SmartObject Auto-Generated Implementation

        #region Private Variables

        private const string FieldName_selectedState = "_selectedState";
        private const string FieldName_modifiedDate = "_modifiedDate";
        private const string FieldName_randomFlag = "_randomFlag";
        private const string FieldName_isCreatedState = "_isCreatedState";
        private const string FieldName_loadRuleID = "_loadRuleID";
        private const string FieldName_loadActionID = "_loadActionID";
        private const string FieldName_submitRuleID = "_submitRuleID";
        private const string FieldName_submitActionID = "_submitActionID";
        private const string FieldName_formParameters = "_formParameters";
        private const string FieldName_runtimeUrl = "_runtimeUrl";
        private const string FieldName_formName = "_formName";
        private const string FieldName_stateName = "_stateName";

        /// <summary>
        /// Serves as both the change-notification name and the serialization key for IsAdvanced, so
        /// renaming it changes the saved key and breaks loading of existing definitions.
        /// </summary>
        private const string FieldName_isAdvanced = "_isAdvanced";
        private bool _isAdvanced = false;

        private const string FieldName_allocate = "_allocate";
        /// <summary>
        /// Defaults to true; OnSave writes it only when false, and OnLoad leaves it true when the
        /// key is absent, so the default must stay in step with both.
        /// </summary>
        private bool _allocate = true;

        private const string FieldName_skipFormUpdate = "_skipFormUpdate";
        /// <summary>
        /// Written by OnSave only when true, so a missing key on load keeps this false default.
        /// </summary>
        private bool _skipFormUpdate = false;

        private const string FieldName_moveAction = "_moveAction";
        /// <summary>
        /// Written by OnSave only when true, like the skip-form-update flag.
        /// </summary>
        private bool _moveAction = false;

        /// <summary>
        /// The information on the form client event item
        /// </summary>
        private K2Field _form;

        /// <summary>
        /// precompiled client rule to load the form.
        /// </summary>
        private WorkflowRule _loadRule;

        /// <summary>
        /// precompiled client rule to submit the form.
        /// </summary>
        private WorkflowRule _submitRule;

        /// <summary>
        /// Null means no strip position was chosen: OnSave skips it and deployment writes an empty
        /// string instead of the enum name.
        /// </summary>
        private WorkflowStripPosition? _wfStripLocation;

        private K2Field _wfMessage;

        /// <summary>
        /// Guid.Empty means no after-submit target; OnSave writes the value only when it is not
        /// empty.
        /// </summary>
        private Guid _wfAfterSubmitID;

        private K2Field _wfNavigateUrl;

        private K2Field _outcomesControl;

        private Guid _stateID;

        /// <summary>
        /// Kept in local time; OnSave writes it as UTC and OnLoad converts it back to local.
        /// DateTime.MinValue counts as unset and is not saved.
        /// </summary>
        private DateTime _modifiedDate;

        /// <summary>
        /// Saved only when not null or empty; deployment passes it on as it is, including null.
        /// </summary>
        private string _serialNoParam;

        private WorkflowMapping _itemRef;

        /// <summary>
        /// OnSave writes it unconditionally; a definition without the key loads as
        /// WizardVersion.Pre_102.
        /// </summary>
        private WizardVersion _version;

        /// <summary>
        /// ItemReferenceUsage.NotSet is the unsaved default; any other value is written by OnSave.
        /// </summary>
        private ItemReferenceUsage _useItemReference;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientEventItem"/> class.
        /// </summary>
        public ClientEventItem() : base()
        {
            // PrepareCodeFiles and PrepareConfigurationForBuild both work through this extender,
            // and they skip their work when it is null.
            this.Extender = new CodeExtender();
        }

        #endregion

        #region Public Properties

        #region IClientEventData Members
        bool _isBeta;
        /// <summary>
        /// Set by OnLoad when the content has the legacy "_pageName" key or a saved "IsBeta" key.
        /// OnSave writes it only when true, so once set it survives a save and reload.
        /// </summary>
        public bool IsBeta
        {
            get { return _isBeta; }
            set { OnNotifyPropertyChanged("IsBeta", ref _isBeta, value); }
        }

        /// <summary>
        /// Gets or sets the version of this item.
        /// </summary>
        /// <value>The version.</value>
        public WizardVersion Version
        {
            get { return _version; }
            set { OnNotifyPropertyChanged("Version", ref _version, value); }
        }


        /// <summary>
        /// Unlike the other properties, the change notification uses the field-name constant rather
        /// than the property name.
        /// </summary>
        public bool IsAdvanced
        {
            get { return _isAdvanced; }
            set { OnNotifyPropertyChanged(FieldName_isAdvanced, ref _isAdvanced, value); }
        }

        /// <summary>
        /// Deployment reads form ID, name and state name from the first part cast to FormPart, but
        /// only when this field holds exactly one part.
        /// </summary>
        public K2Field Form
        {
            get { return _form; }
            set { OnNotifyPropertyChanged("Form", ref _form, value); }
        }

        public WorkflowStripPosition? WorkflowStripLocation
        {
            get { return _wfStripLocation; }
            set { OnNotifyPropertyChanged("WorkflowStripLocation", ref _wfStripLocation, value); }
        }

        public K2Field WorkflowMessage
        {
            get { return _wfMessage; }
            set { OnNotifyPropertyChanged("WorkflowMessage", ref _wfMessage, value); }
        }

        public Guid WorkflowAfterSubmitID
        {
            get { return _wfAfterSubmitID; }
            set { OnNotifyPropertyChanged("WorkflowAfterSubmitID", ref _wfAfterSubmitID, value); }
        }

        public K2Field WorkflowNavigateUrl
        {
            get { return _wfNavigateUrl; }
            set { OnNotifyPropertyChanged("WorkflowNavigateUrl", ref _wfNavigateUrl, value); }
        }

        /// <summary>
        /// Notifies and serializes under "OutcomesControl", so listeners and saved content use that
        /// name rather than the property name.
        /// </summary>
        public K2Field WorkflowActionsControl
        {
            get { return _outcomesControl; }
            set { OnNotifyPropertyChanged("OutcomesControl", ref _outcomesControl, value); }
        }

        /// <summary>
        /// Never returns null: a missing rule is replaced by a new empty WorkflowRule, and that
        /// replacement goes through the change notification. Reading it therefore creates state,
        /// which is why OnSave and Clone test the backing field instead.
        /// </summary>
        public WorkflowRule LoadRule
        {
            get
            {
                if (_loadRule == null)
                    OnNotifyPropertyChanged("LoadRule", ref _loadRule, new WorkflowRule());

                return _loadRule;
            }
            set { OnNotifyPropertyChanged("LoadRule", ref _loadRule, value); }
        }

        /// <summary>
        /// Lazily creates an empty rule in the same way as LoadRule, so deployment can always read
        /// its IDs and action.
        /// </summary>
        public WorkflowRule SubmitRule
        {
            get
            {
                if (_submitRule == null)
                    OnNotifyPropertyChanged("SubmitRule", ref _submitRule, new WorkflowRule());

                return _submitRule;
            }
            set { OnNotifyPropertyChanged("SubmitRule", ref _submitRule, value); }
        }

        public Guid StateID
        {
            get { return _stateID; }
            set { OnNotifyPropertyChanged("StateID", ref _stateID, value); }
        }

        public DateTime ModifiedDate
        {
            get { return _modifiedDate; }
            set { OnNotifyPropertyChanged(FieldName_modifiedDate, ref _modifiedDate, value); }
        }

        /// <summary>
        /// Joins the process's fully qualified name and the activity name with a backslash. For
        /// example, a process "Proj\Proc" and activity "Review" give "Proj\Proc\Review". This needs
        /// both a containing process and an activity on Event.
        /// </summary>
        public string ActivityName
        {
            get { return string.Format("{0}\\{1}", CurrentProcess.GetFqn(), Event.Activity.Name); }
        }

        public string ActivityDisplayName
        {
            get { return Event.Activity.DisplayName; }
        }

        public string SerialNumberParameter
        {
            get { return _serialNoParam; }
            set { OnNotifyPropertyChanged("SerialNumberParameter", ref _serialNoParam, value); }
        }

        /// <summary>
        /// Looked up on each read rather than cached, so the result follows wherever the item
        /// currently sits.
        /// </summary>
        public Process CurrentProcess
        {
            get { return this.FindContainerOfType<Process>(); }
        }

        /// <summary>
        /// Gets or sets the ItemReferenceUsage.
        /// </summary>
        /// <value>The ItemReferenceUsage.</value>
        public ItemReferenceUsage UseItemReference
        {
            get { return _useItemReference; }
            set { OnNotifyPropertyChanged("UseItemReference", ref _useItemReference, value); }
        }

        /// <summary>
        /// Gets or sets the item reference.
        /// </summary>
        /// <value>The item reference.</value>
        public WorkflowMapping ItemReferenceMapping
        {
            get { return _itemRef; }
            set { OnNotifyPropertyChanged("ItemReferenceMapping", ref _itemRef, value); }
        }

        // <summary>
        // Gets or sets a value indicating whether to configure own rule.
        // </summary>
        // <value><c>true</c> if [configure own rule]; otherwise, <c>false</c>.</value>
        private bool _configureOwnRule;
        /// <summary>
        /// Saved only when true; absent content loads as false.
        /// </summary>
        public bool ConfigureOwnRule
        {
            get { return _configureOwnRule; }
            set { OnNotifyPropertyChanged("ConfigureOwnRule", ref _configureOwnRule, value); }
        }

        public bool AllocateWorkflow
        {
            get { return _allocate; }
            set { OnNotifyPropertyChanged(FieldName_allocate, ref _allocate, value); }
        }

        public bool SkipFormUpdate
        {
            get { return _skipFormUpdate; }
            set { OnNotifyPropertyChanged(FieldName_skipFormUpdate, ref _skipFormUpdate, value); }
        }

        public bool MoveAction
        {
            get { return _moveAction; }
            set { OnNotifyPropertyChanged(FieldName_moveAction, ref _moveAction, value); }
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Called when [prepare for deployment].
        /// </summary>
        /// <param name="package">The package.</param>
        protected override void OnPrepareForDeployment(DeploymentPackage package)
        {
            // All client event items in a package share one target, matched by its display text.
            // The first item creates it and registers the assembly dependencies once; later items
            // reuse it.
            bool targetExists = false;
            DeploymentTarget target = null;
            foreach (DeploymentTarget t in package.Targets)
            {
                if (t.Text == String.Format("{0} DeploymentTask", "Forms ClientEvent"))
                {
                    targetExists = true;
                    target = t;
                    break;
                }
            }

            if (targetExists == false)
            {
                target = new DeploymentTarget(this);
                target.Text = String.Format("{0} DeploymentTask", "Forms ClientEvent");
                target.Description = String.Empty;
                // Fixes where this target runs relative to the package's other targets.
                target.ExecutionOrder = 2;
                package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
                package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Management.dll")));
                package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Deployment.dll")));
                package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Deployment.Publish.dll")));
                // When running inside a host server, the security web assembly is taken from the
                // host's own assembly folder; otherwise it comes from the configuration folder
                // like the other dependencies.
                IServerContext ctx = Hosting.Server.Interfaces.HostServerContext.Current;
                if (ctx != null)
                {
                    var dir = Path.GetDirectoryName(ctx.GetType().Assembly.Location);
                    package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(dir, "SourceCode.Security.Web.dll")));
                }
                else
                {
                    package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Security.Web.dll")));
                }
                package.Targets.Add(target);
            }

            // The task is found by its Type string and not by Text, because Text carries a fresh
            // GUID on each creation and can never match.
            bool taskExists = false;
            DeploymentTask task = null;
            foreach (DeploymentTask t in target.Tasks)
            {
                if (t.Type == "SourceCode.Forms.Deployment.ClientEventDeployTask")
                {
                    taskExists = true;
                    task = t;
                    break;
                }
            }

            if (taskExists == false)
            {
                task = new DeploymentTask();
                task.Text = String.Format("{0}-{1}", "Forms ClientEvent DeploymentTask", Guid.NewGuid().ToString());
                task.Description = String.Empty;
                task.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Deployment.dll");
                task.Type = "SourceCode.Forms.Deployment.ClientEventDeployTask";
                target.Tasks.Add(task);
            }

            // The list resource accumulates one dictionary per client event item in the package.
            // The existing list is reused, or a new one is stored when the key is missing or its
            // value is null.
            List<Dictionary<string, object>> formsClientEventsList = new List<Dictionary<string, object>>();
            if (task.Resources.Contains("ClientEventsResourceList"))
            {
                if (task.Resources["ClientEventsResourceList"].Value != null)
                {
                    formsClientEventsList = (List<Dictionary<string, object>>)task.Resources["ClientEventsResourceList"].Value;
                }
                else
                {
                    task.Resources["ClientEventsResourceList"].Value = formsClientEventsList;
                }
            }
            else
            {
                task.AddResource("ClientEventsResourceList", formsClientEventsList);
            }

            // Flat snapshot of this item, keyed by name, for the deployment task to read. Nullable
            // and optional members become empty strings or Guid.Empty instead of null where the
            // code checks them.
            Dictionary<string, object> currentItem = new Dictionary<string, object>();
            currentItem.Add("Version", this._version.ToString());
            currentItem.Add("ModifiedDate", this._modifiedDate);
            // Guid.Empty and empty strings stand in when there is no form or it has zero or
            // several parts. With one part, that part must be a FormPart or the cast throws.
            currentItem.Add("FormID", (_form != null && _form.Parts.Count == 1 ? ((FormPart)_form.Parts[0]).ID : Guid.Empty));
            currentItem.Add("FormName", (_form != null && _form.Parts.Count == 1 ? ((FormPart)_form.Parts[0]).Name : String.Empty));
            currentItem.Add("StateID", this._stateID);
            currentItem.Add("StateName", (_form != null && _form.Parts.Count == 1 ? ((FormPart)_form.Parts[0]).StateName : String.Empty));
            // Reading through the LoadRule and SubmitRule properties creates empty rules if none
            // exist, so these lookups do not fail on a null rule; the empty rule's IDs are sent
            // instead.
            currentItem.Add("LoadRuleID", this.LoadRule.RuleID);
            currentItem.Add("LoadRuleInstanceID", this.LoadRule.InstanceID);
            currentItem.Add("LoadRuleSubformID", this.LoadRule.SubformID);
            currentItem.Add("SubmitRuleID", this.SubmitRule.RuleID);
            currentItem.Add("SubmitRuleInstanceID", this.SubmitRule.InstanceID);
            currentItem.Add("SubmitRuleSubformID", this.SubmitRule.SubformID);
            currentItem.Add("SubmitActionID", this.SubmitRule.Action.ActionID);
            currentItem.Add("LoadActionID", this.LoadRule.Action.ActionID);
            currentItem.Add("LoadConditionID", this.LoadRule.Action.ConditionID);
            // Sent as the enum name, for example "Top" for a value named Top, or an empty string
            // when no position was set.
            currentItem.Add("WorkflowStripLocation", (this._wfStripLocation.HasValue ? this._wfStripLocation.Value.ToString() : string.Empty));
            // The design-time value is sent, or an empty string when no message field exists.
            currentItem.Add("WorkflowMessage", (this._wfMessage == null ? string.Empty : this._wfMessage.DesignTimeValue));
            currentItem.Add("WorkflowAfterSubmitID", this._wfAfterSubmitID);
            currentItem.Add("WorkflowNavigateUrl", (this._wfNavigateUrl == null ? string.Empty : this._wfNavigateUrl.DesignTimeValue));
            currentItem.Add("OutcomesControl", this._outcomesControl.WriteOutcomesControlMapping());
            currentItem.Add("SerialNumberParameter", this._serialNoParam);
            currentItem.Add("LoadHandlerID", this.LoadRule.Action.HandlerID);
            currentItem.Add("PreviousHandlerID", this.LoadRule.Action.PreviousHandlerID);
            currentItem.Add("LoadPrecedingActionID", this.LoadRule.Action.PrecedingActionID);
            currentItem.Add("LoadFollowingActionID", this.LoadRule.Action.FollowingActionID);
            currentItem.Add("SubmitHandlerID", this.SubmitRule.Action.HandlerID);
            currentItem.Add("SubmitPreviousHandlerID", this.SubmitRule.Action.PreviousHandlerID);
            currentItem.Add("SubmitConditionID", this.SubmitRule.Action.ConditionID);
            currentItem.Add("SubmitPrecedingActionID", this.SubmitRule.Action.PrecedingActionID);
            // Mappings, overrides, parameters and results are flattened through their Write
            // methods, so the dictionary holds their written forms rather than the live objects.
            currentItem.Add("LoadActionResults", this.LoadRule.Action.Mappings.Write());
            currentItem.Add("SubmitActionParameters", this.SubmitRule.Action.Mappings.Write());
            currentItem.Add("LoadItemOverrides", this.LoadRule.EventingItemOverrides.WriteHandlerItems());
            currentItem.Add("SubmitItemOverrides", this.SubmitRule.EventingItemOverrides.WriteHandlerItems());
            currentItem.Add("LoadViewActionHandlerID", this.LoadRule.ViewAction.HandlerID);
            currentItem.Add("LoadViewActionPrecedingActionID", this.LoadRule.ViewAction.PrecedingActionID);
            currentItem.Add("LoadViewActionFollowingActionID", this.LoadRule.ViewAction.FollowingActionID);
            currentItem.Add("LoadViewActionViewGuid", this.LoadRule.ViewAction.ViewGuid);
            currentItem.Add("LoadViewActionViewMethod", this.LoadRule.ViewAction.ViewMethod);
            currentItem.Add("LoadViewActionInstanceID", this.LoadRule.ViewAction.InstanceGuid);
            currentItem.Add("LoadViewActionParameters", this.LoadRule.ViewAction.Parameters.Write());
            currentItem.Add("LoadViewActionResults", this.LoadRule.ViewAction.Results.Write());
            // ActivityName needs a containing process, so deployment requires the item to be
            // attached to a process and activity.
            currentItem.Add("ActivityName", ActivityName);
            currentItem.Add("ActivityDisplayName", ActivityDisplayName);
            currentItem.Add("AllocateWorkflow", AllocateWorkflow);
            currentItem.Add("SkipFormUpdate", SkipFormUpdate);
            currentItem.Add("MoveAction", MoveAction);
            formsClientEventsList.Add(currentItem);

            // The base preparation runs after this item's entry has been added to the shared list.
            base.OnPrepareForDeployment(package);
        }

        /// <summary>
        /// When deriving from a class, used to save extended data.
        /// </summary>
        /// <param name="content">The content for this object.</param>
        /// <since>0.9.50</since>
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            // Keys written here must match those read in OnLoad. Most members are written only
            // when they differ from their defaults, so OnLoad must treat a missing key as that
            // default.
            if (this._isBeta)
                content.SetProperty("IsBeta", this._isBeta);

            // Always written, so that reload does not fall back to WizardVersion.Pre_102.
            content.SetProperty("Version", this._version);

            if (this._stateID != Guid.Empty)
                content.SetProperty("StateID", this.StateID);

            if (this._isAdvanced)
                content.SetProperty(FieldName_isAdvanced, this.IsAdvanced);

            if (this._form != null)
                content.SetProperty("Form", this._form);

            // Tests the backing field, not the property, so saving does not create and persist an
            // empty rule that was never used.
            if (this._loadRule != null)
                content.SetProperty("LoadRule", this.LoadRule);

            if (this._submitRule != null)
                content.SetProperty("SubmitRule", this.SubmitRule);

            if (this._wfStripLocation.HasValue)
                content.SetProperty("WorkflowStripLocation", this.WorkflowStripLocation);

            if (this._wfMessage != null)
                content.SetProperty("WorkflowMessage", this.WorkflowMessage);

            if (this._wfNavigateUrl != null)
                content.SetProperty("WorkflowNavigateUrl", this.WorkflowNavigateUrl);

            if (this._wfAfterSubmitID != Guid.Empty)
                content.SetProperty("WorkflowAfterSubmitID", this.WorkflowAfterSubmitID);

            if (this._outcomesControl != null)
                content.SetProperty("OutcomesControl", this.WorkflowActionsControl);

            // Stored as UTC. For example, 10:00 local at UTC+2 is saved as 08:00 UTC, and OnLoad's
            // ToLocalTime turns it back into 10:00 on a machine in the same zone.
            if (this._modifiedDate != DateTime.MinValue)
                content.SetProperty("ModifiedDate", this.ModifiedDate.ToUniversalTime());

            if (!string.IsNullOrEmpty(this._serialNoParam))
                content.SetProperty("SerialNumberParameter", this.SerialNumberParameter);

            if (this._itemRef != null)
                content.SetProperty("ItemReferenceMapping", this.ItemReferenceMapping);

            if (this._configureOwnRule)
                content.SetProperty("ConfigureOwnRule", this._configureOwnRule);

            if (this._useItemReference != ItemReferenceUsage.NotSet)
                content.SetProperty("UseItemReference", this._useItemReference);

            // Allocate defaults to true, so only false is written.
            if (!this._allocate)
                content.SetProperty(FieldName_allocate, this.AllocateWorkflow);

            // Written only when true; false is the default that OnLoad assumes when the key is
            // absent.
            if (this._skipFormUpdate)
                content.SetProperty(FieldName_skipFormUpdate, this.SkipFormUpdate);

            if (this._moveAction)
                content.SetProperty(FieldName_moveAction, this.MoveAction);

            // Base data is saved after this item's own properties.
            base.OnSave(content);
        }

        /// <summary>
        /// When deriving from a class, used to load extended data.
        /// </summary>
        /// <param name="content">The content for this object.</param>
        /// <since>0.9.50</since>
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            // Older page-based content is recognised by "_pageName". Its "_pageParameters" list
            // becomes the parameters of a new FormPart wrapped as the Form.
            IsBeta = content.HasProperty("_pageName") || content.HasProperty("IsBeta");
            if (IsBeta && content.HasProperty("_pageParameters"))
            {
                PersistableObjectDictionary<K2Field> fields = new PersistableObjectDictionary<K2Field>();
                content.GetListProperty("_pageParameters", fields);
                FormPart fgFormPart = new FormPart();
                fgFormPart.FormParameters = fields;
                Form = new K2Field(fgFormPart);
            }

            // Content saved without a version is treated as pre-1.0.2 wizard data.
            if (content.HasProperty("Version"))
                this.Version = (WizardVersion)content.GetPropertyAsEnum("Version", typeof(WizardVersion));
            else
                this.Version = WizardVersion.Pre_102;

            if (content.HasProperty("StateID"))
                this.StateID = (Guid)content.GetPropertyAsGuid("StateID");

            if (content.HasProperty(FieldName_isAdvanced))
                this.IsAdvanced = content.GetPropertyAsBoolean(FieldName_isAdvanced);

            // A saved "Form" replaces any form built from legacy page parameters above, because it
            // is assigned afterwards.
            if (content.HasProperty("Form"))
                this.Form = (K2Field)content.GetPropertyAsPersistableObject("Form");

            if (content.HasProperty("LoadRule"))
                this.LoadRule = (WorkflowRule)content.GetPropertyAsPersistableObject("LoadRule");

            if (content.HasProperty("SubmitRule"))
                this.SubmitRule = (WorkflowRule)content.GetPropertyAsPersistableObject("SubmitRule");

            if (content.HasProperty("WorkflowStripLocation"))
                this.WorkflowStripLocation = (WorkflowStripPosition?)content.GetPropertyAsEnum("WorkflowStripLocation", typeof(WorkflowStripPosition));

            if (content.HasProperty("WorkflowMessage"))
                this.WorkflowMessage = (K2Field)content.GetPropertyAsPersistableObject("WorkflowMessage");

            if (content.HasProperty("WorkflowNavigateUrl"))
                this.WorkflowNavigateUrl = (K2Field)content.GetPropertyAsPersistableObject("WorkflowNavigateUrl");

            if (content.HasProperty("OutcomesControl"))
                this.WorkflowActionsControl = (K2Field)content.GetPropertyAsPersistableObject("OutcomesControl");

            if (content.HasProperty("WorkflowAfterSubmitID"))
                this.WorkflowAfterSubmitID = content.GetPropertyAsGuid("WorkflowAfterSubmitID");

            // Undoes OnSave's conversion to UTC, so the property keeps holding local time.
            if (content.HasProperty("ModifiedDate"))
                this.ModifiedDate = content.GetPropertyAsDateTime("ModifiedDate").ToLocalTime();

            if (content.HasProperty("SerialNumberParameter"))
                this.SerialNumberParameter = content.GetPropertyAsString("SerialNumberParameter");

            if (content.HasProperty("ItemReferenceMapping"))
                this.ItemReferenceMapping = (WorkflowMapping)content.GetPropertyAsPersistableObject("ItemReferenceMapping");

            if (content.HasProperty("ConfigureOwnRule"))
                this.ConfigureOwnRule = content.GetPropertyAsBoolean("ConfigureOwnRule");

            if (content.HasProperty("UseItemReference"))
                this.UseItemReference = (ItemReferenceUsage)content.GetPropertyAsEnum("UseItemReference", typeof(ItemReferenceUsage));

            // When the key is absent, AllocateWorkflow keeps its default of true, matching
            // OnSave's habit of writing only false.
            if (content.HasProperty(FieldName_allocate))
                this.AllocateWorkflow = content.GetPropertyAsBoolean(FieldName_allocate);

            if (content.HasProperty(FieldName_skipFormUpdate))
                this.SkipFormUpdate = content.GetPropertyAsBoolean(FieldName_skipFormUpdate);

            if (content.HasProperty(FieldName_moveAction))
                this.MoveAction = content.GetPropertyAsBoolean(FieldName_moveAction);

            // Base data is loaded after this item's own properties are restored.
            base.OnLoad(content);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <since>0.9.70</since>
        public override T Clone<T>()
        {
            // The base clone is taken first; the scalar settings are then copied and the reference
            // members deep-cloned, so the clone shares no field, rule or mapping objects with the
            // source.
            ClientEventItem clone = base.Clone<ClientEventItem>();
            clone.IsBeta = this._isBeta;
            clone.Version = this._version;
            clone.ModifiedDate = this._modifiedDate;
            clone.StateID = this._stateID;
            clone.IsAdvanced = this._isAdvanced;
            clone.SerialNumberParameter = this._serialNoParam;
            clone.WorkflowStripLocation = this._wfStripLocation;
            clone.WorkflowAfterSubmitID = this._wfAfterSubmitID;
            clone.UseItemReference = this._useItemReference;
            clone.ConfigureOwnRule = ConfigureOwnRule;
            clone.AllocateWorkflow = _allocate;
            clone.SkipFormUpdate = _skipFormUpdate;
            clone.MoveAction = _moveAction;

            // Null members are not assigned here, so whatever the base clone produced for them
            // stays.
            if (this._form != null)
                clone.Form = this._form.Clone<K2Field>();

            if (this._wfMessage != null)
                clone.WorkflowMessage = this._wfMessage.Clone<K2Field>();

            if (this._wfNavigateUrl != null)
                clone.WorkflowNavigateUrl = this._wfNavigateUrl.Clone<K2Field>();

            if (this._outcomesControl != null)
                clone.WorkflowActionsControl = this._outcomesControl.Clone<K2Field>();

            // Tests the backing fields so cloning does not trigger the lazy creation of empty
            // rules on the source.
            if ((this._loadRule) != null)
                clone.LoadRule = this._loadRule.Clone<WorkflowRule>();

            if ((this._submitRule) != null)
                clone.SubmitRule = this._submitRule.Clone<WorkflowRule>();

            if (this._itemRef != null)
                clone.ItemReferenceMapping = this._itemRef.Clone<WorkflowMapping>();

            return clone as T;
        }


        /// <summary>
        /// Prepares compilation code files.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            // Code files are loaded only when the extender has a process and no files yet, so
            // repeated calls do not add duplicates.
            if (Extender != null && Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                // The resolver is keyed by "Forms.ClientEventItem" and reads the matching code
                // files from disk for the extender.
                foreach (CodeFile codeFile in new SourceCode.Workflow.Design.CodeFileResolver(Extender, "Forms.ClientEventItem").GetCodeFilesFromDisk())
                {
                    Extender.CodeFiles.Add(codeFile);
                }
            }
        }

        /// <summary>
        /// Prepares compilation configuration.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            // The base configuration is prepared first; then "InternetUrl" is set, using an empty
            // field when Form is null so the entry always holds a value.
            base.PrepareConfigurationForBuild();

            if (Extender != null)
            {
                Extender.Configuration["InternetUrl"] = this.Form == null ? new K2Field() : this.Form;
            }
        }

        #endregion

        #endregion
    }
}
