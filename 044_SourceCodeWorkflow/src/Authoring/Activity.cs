using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// A Activity component
    /// </summary>
    public abstract class Activity : K2Object, IActivity
    {
        #region Fields

        int _expectedDuration;
        int _priority;
        int _slots;
        bool _transaction;
        ActivityTypes _type;

        DataFieldCollection _dataFields;
        XmlFieldCollection _xmlFields;
        EscalationCollection _escalations;
        EventCollection _events;
        WorkingHours _workingHours;
        CustomConfigurationSettings _customConfigurationSettings;
        K2Image _image;
        WizardDefinition _definition;
        OutcomeCollection _outcomes;

        Guid _destinationRuleGuid;
        Guid _exceptionGuid;
        Guid _precedingRuleGuid;
        Guid _startRuleGuid;
        Guid _succeedingRuleGuid;
        Guid _finishRuleGuid;

        DestinationRule _destinationRule;
        ExceptionRule _exceptionRule;
        PrecedingRule _precedingRule;
        StartRule _startRule;
        SucceedingRule _succeedingRule;
        ActivityFinishRule _finishRule;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Activity class
        /// </summary>
        protected internal Activity()
        {
            // The priority default must match the check in OnSave, which omits a priority of 1
            // when saving.
            _priority = 1;
            _type = ActivityTypes.SingleInstance;
            DestinationRuleGuid = Guid.Empty;
            ExceptionGuid = Guid.Empty;
            PrecedingRuleGuid = Guid.Empty;
            StartRuleGuid = Guid.Empty;
            SucceedingRuleGuid = Guid.Empty;
            FinishRuleGuid = Guid.Empty;

            // Setting the rule Guids above goes through plain properties and raises no change
            // notifications. The object is marked unmodified so that a new activity does not start
            // out dirty.
            SetModified(false);
        }
        #endregion Constructors

        public bool EnableSystemNameSync { get; set; }

        public CustomConfigurationSettings CustomConfigurationSettings
        {
            get
            {
                // This is created on first read with this activity as owner. OnSave writes it only
                // when it holds entries.
                if (_customConfigurationSettings == null)
                    _customConfigurationSettings = new CustomConfigurationSettings(this);

                return _customConfigurationSettings;
            }
        }

        #region Methods

        /// <summary>
        /// Only events and escalations are collected as workflow objects.
        /// </summary>
        internal override void CollectWorkflowObjects(ArrayList list)
        {
            list.AddRange(Events);
            list.AddRange(Escalations);
        }

        /// <summary>
        /// A name is generated only when the item has none. It is made unique within the collection
        /// that matches the item's type. An item of any other type keeps its empty name.
        /// </summary>
        internal void EnsureName(K2Object item)
        {
            if (string.IsNullOrEmpty(item.Name))
            {
                if (item is Escalation)
                    item.Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(Escalations, item);
                else if (item is Event)
                    item.Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(Events, item);
                else if (item is DataField)
                    item.Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(DataFields, item);
                else if (item is XmlField)
                    item.Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(XmlFields, item);
                else if (item is Outcome)
                    item.Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(this.Outcomes, item);
            }
        }
        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets the name used for this object when it is serialized to or deserialized from an XML document.
        /// </summary>
        /// <value>The serialization name of the activity.</value>
        protected override string SerializationName
        {
            get { return "Activity"; }
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the activity.
        /// </summary>
        /// <value>The name of the activity.</value>
        [SourceCode.Framework.DisplayName("SourceCode.Workflow.Properties.Resources", "ActivityName", typeof(Activity))]
        [SourceCode.Framework.Description("SourceCode.Workflow.Properties.Resources", "ActivityName_Description", typeof(Activity))]
        public override string Name
        {
            get { return base.Name; }
            // Sync is switched off once Name is set to something other than a non-empty
            // DisplayName. After that, DisplayName edits no longer overwrite Name. An empty
            // DisplayName keeps sync on.
            set
            {
                base.Name = value;
                if (EnableSystemNameSync)
                {
                    if (!string.IsNullOrEmpty(this.DisplayName) && this.DisplayName != value)
                        this.EnableSystemNameSync = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the display text of the activity.
        /// </summary>
        /// <value>The display text of the activity.</value>
        [SourceCode.Framework.DisplayName("SourceCode.Workflow.Properties.Resources", "ActivityDisplayName", typeof(Activity))]
        [SourceCode.Framework.Description("SourceCode.Workflow.Properties.Resources", "ActivityDisplayName_Description", typeof(Activity))]
        public override string DisplayName
        {
            get { return base.DisplayName; }
            // While sync is on, the value is validated as a name before anything is assigned, so
            // an invalid value changes neither property. Base.Name is set directly so that the
            // Name override does not run its sync check again.
            set
            {
                if (EnableSystemNameSync)
                {
                    ValidateName(value);
                }
                base.DisplayName = value;
                if (EnableSystemNameSync)
                {
                    base.Name = value;
                }
            }
        }

        /// <summary>
        /// Gets the designer verbs for viewing the code of the rules and for overriding or resetting the rules in the current execution layer.
        /// </summary>
        public override WorkflowDesignerVerbCollection Verbs
        {
            get
            {
                WorkflowDesignerVerbCollection verbs = base.Verbs;
                // Verbs are offered only when the activity belongs to a process that provides a
                // document service. Otherwise only the base verbs are returned.
                if (Process != null && Process.GetService(typeof(IDocumentService)) != null)
                {
                    // Override and Reset verbs appear only outside the default execution layer. A
                    // rule already held by the current layer's executable items gets Reset, and
                    // any other rule gets Override.
                    bool isDefaultExecutionLayer = Process.DefaultExecutionLayer == Process.CurrentExecutionLayer;
                    // The license feature controls only the "view code" verbs. Override and Reset
                    // do not depend on it.
                    bool isEditingCodeEnabled = K2LicenseProvider.IsFeatureEnabled("Allow Code Editing");

                    // A rule without an Extender gets no verbs at all, not even Override or Reset.
                    if (PrecedingRule != null && PrecedingRule.Extender != null)
                    {
                        if (PrecedingRule.Extender.CodeFiles.Count > 0 && isEditingCodeEnabled)
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewPrecedingRuleCodeDesignerVerb, ShowCodeForPrecedingRule, WorkflowDesignerVerbGroups.ShowCodeGroup));

                        if (!isDefaultExecutionLayer)
                        {
                            if (Process.CurrentExecutionLayer.ExecutableItems.Contains(PrecedingRule))
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetPrecedingRuleDesignerVerb, ResetPrecedingRule));
                            else
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverridePrecedingRuleDesignerVerb, OverridePrecedingRule));
                        }
                    }
                    if (StartRule != null && StartRule.Extender != null)
                    {
                        if (StartRule.Extender.CodeFiles.Count > 0 && isEditingCodeEnabled)
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewStartRuleCodeDesignerVerb, ShowCodeForStartRule, WorkflowDesignerVerbGroups.ShowCodeGroup));

                        if (!isDefaultExecutionLayer)
                        {
                            if (Process.CurrentExecutionLayer.ExecutableItems.Contains(StartRule))
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetStartRuleDesignerVerb, ResetStartRule));
                            else
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverrideStartRuleDesignerVerb, OverrideStartRule));
                        }
                    }
                    if (DestinationRule != null && DestinationRule.Extender != null)
                    {
                        if (DestinationRule.Extender.CodeFiles.Count > 0 && isEditingCodeEnabled)
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewDestinationRuleCodeDesignerVerb, ShowCodeForDestination, WorkflowDesignerVerbGroups.ShowCodeGroup));

                        if (!isDefaultExecutionLayer)
                        {
                            if (Process.CurrentExecutionLayer.ExecutableItems.Contains(DestinationRule))
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetDestinationRuleDesignerVerb, ResetDestinationRule));
                            else
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverrideDestinationRuleDesignerVerb, OverrideDestinationRule));
                        }
                    }
                    if (SucceedingRule != null && SucceedingRule.Extender != null)
                    {
                        if (SucceedingRule.Extender.CodeFiles.Count > 0 && isEditingCodeEnabled)
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewSucceedingRuleCodeDesignerVerb, ShowCodeForSucceedingRule, WorkflowDesignerVerbGroups.ShowCodeGroup));

                        if (!isDefaultExecutionLayer)
                        {
                            if (Process.CurrentExecutionLayer.ExecutableItems.Contains(SucceedingRule))
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetSucceedingRuleDesignerVerb, ResetSucceedingRule));
                            else
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverrideSucceedingRuleDesignerVerb, OverrideSucceedingRule));
                        }
                    }
                    if (Exception != null && Exception.Extender != null)
                    {
                        if (Exception.Extender.CodeFiles.Count > 0 && isEditingCodeEnabled)
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewExceptionCodeDesignerVerb, ShowCodeForException, WorkflowDesignerVerbGroups.ShowCodeGroup));

                        if (!isDefaultExecutionLayer)
                        {
                            if (Process.CurrentExecutionLayer.ExecutableItems.Contains(Exception))
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetExceptionDesignerVerb, ResetException));
                            else
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverrideExceptionDesignerVerb, OverrideException));
                        }
                    }
                }

                return verbs;
            }
        }

        void ShowCodeForDestination(object sender, EventArgs e)
        {
            if (this.DestinationRule != null && this.DestinationRule.Extender != null)
                this.DestinationRule.Extender.OpenWindow();
        }

        void ShowCodeForException(object sender, EventArgs e)
        {
            if (Exception != null && Exception.Extender != null)
                Exception.Extender.OpenWindow();
        }

        void ShowCodeForSucceedingRule(object sender, EventArgs e)
        {
            if (this.SucceedingRule != null && this.SucceedingRule.Extender != null)
                this.SucceedingRule.Extender.OpenWindow();
        }

        void ShowCodeForStartRule(object sender, EventArgs e)
        {
            if (this.StartRule != null && this.StartRule.Extender != null)
                this.StartRule.Extender.OpenWindow();
        }

        void ShowCodeForPrecedingRule(object sender, EventArgs e)
        {
            if (this.PrecedingRule != null && this.PrecedingRule.Extender != null)
                this.PrecedingRule.Extender.OpenWindow();
        }

        /// <summary>
        /// Reset removes the rule from the current layer's executable items, and Override adds it.
        /// Both do nothing when the activity has no process.
        /// </summary>
        void ResetPrecedingRule(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Remove(this.PrecedingRule);
        }

        void ResetException(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Remove(this.Exception);
        }

        void ResetSucceedingRule(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Remove(this.SucceedingRule);
        }

        void ResetDestinationRule(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Remove(this.DestinationRule);
        }

        void ResetStartRule(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Remove(this.StartRule);
        }

        void OverridePrecedingRule(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Add(this.PrecedingRule);
        }

        void OverrideException(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Add(this.Exception);
        }

        void OverrideSucceedingRule(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Add(this.SucceedingRule);
        }

        void OverrideDestinationRule(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Add(this.DestinationRule);
        }

        void OverrideStartRule(object sender, EventArgs e)
        {
            if (this.Process != null)
                this.Process.CurrentExecutionLayer.ExecutableItems.Add(this.StartRule);
        }

        /// <summary>
        /// Gets or sets the WizardDefinition of the Activity.
        /// </summary>
        public WizardDefinition WizardDefinition
        {
            get { return _definition; }
            set { this.OnNotifyPropertyChanged(nameof(WizardDefinition), ref _definition, value); }
        }

        /// <summary>
        /// Gets the list that contains this activity.
        /// </summary>
        /// <value>The list that contains this activity.</value>
        protected sealed override IEnumerable ContainedList { get { return Process == null ? null : Process.Activities; } }

        /// <summary>
        /// Gets the lines that start from this activity.
        /// </summary>
        /// <value>The lines that start from this activity.</value>
        public ActivityLineCollection FinishLines
        {
            // This list is built fresh on every read by scanning all process lines. With no
            // process it is empty, and adding to it has no effect on the process.
            get
            {
                ActivityLineCollection lines = new ActivityLineCollection();
                if (Process != null)
                {
                    foreach (Line line in Process.Lines)
                    {
                        if (line.StartActivity == this)
                            lines.Add(line);
                    }
                }
                return lines;
            }
        }

        /// <summary>
        /// Gets or sets a reference to the <see cref="Process"/> this Activity is associated with.
        /// </summary>
        public Process Process
        {
            // The process is the container itself. The cast fails if the container is set to
            // anything other than a Process.
            get { return (Process)Container; }
            internal set { Container = value; }
        }

        /// <summary>
        /// Gets the project of the process that contains this activity.
        /// </summary>
        public IProject Project
        {
            get
            {
                if (this.Process == null)
                    return null;
                return this.Process.Project;
            }
        }

        /// <summary>
        /// Gets the lines that finish in this activity.
        /// </summary>
        /// <value>The lines that finish in this activity.</value>
        public ActivityLineCollection StartLines
        {
            get
            {
                ActivityLineCollection lines = new ActivityLineCollection();
                if (Process != null)
                {
                    foreach (Line line in Process.Lines)
                    {
                        if (line.FinishActivity == this)
                            lines.Add(line);
                    }
                }
                return lines;
            }
        }

        /// <summary>
        /// Gets the data fields associated with this activity.
        /// </summary>
        /// <value>A <see cref="DataFieldCollection"/> containing all of the data fields associated with this activity.</value>
        public DataFieldCollection DataFields
        {
            get
            {
                // The collections are created on first read with this activity as owner. OnSave
                // and Dispose test the fields, not the properties, so that untouched collections
                // are not created just to be checked.
                if (_dataFields == null)
                    _dataFields = new DataFieldCollection(this);

                return _dataFields;
            }
            internal set { _dataFields = value; }
        }

        Guid SucceedingRuleGuid
        {
            get { return _succeedingRuleGuid; }
            set { _succeedingRuleGuid = value; }
        }

        Guid FinishRuleGuid
        {
            get { return _finishRuleGuid; }
            set { _finishRuleGuid = value; }
        }

        Guid StartRuleGuid
        {
            get { return _startRuleGuid; }
            set { _startRuleGuid = value; }
        }

        Guid PrecedingRuleGuid
        {
            get { return _precedingRuleGuid; }
            set { _precedingRuleGuid = value; }
        }

        Guid DestinationRuleGuid
        {
            get { return _destinationRuleGuid; }
            set { _destinationRuleGuid = value; }
        }

        Guid ExceptionGuid
        {
            get { return _exceptionGuid; }
            set { _exceptionGuid = value; }
        }

        /// <summary>
        /// Gets or sets the destination rule associated with this activity.
        /// </summary>
        /// <value>A <see cref="DestinationRule"/> object containing the destination rule associated with this activity.</value>
        public DestinationRule DestinationRule
        {
            get
            {
                // The getter asks the execution layers for the item stored under the Guid and
                // caches any hit in the field. When no layer holds the Guid, including an Empty
                // Guid, the last cached rule is returned, so the field is a fallback and not the
                // source of truth.
                DestinationRule rule = (DestinationRule)ExecutableItem.GetLayeredExecutableItem(this, DestinationRuleGuid);
                if (rule != null && !ReferenceEquals(_destinationRule, rule))
                    _destinationRule = rule;

                return _destinationRule;
            }

            set
            {
                // The order matters. The begin notification runs first, then the value is stored
                // in the layers with the current rule passed as the one it replaces, then the end
                // notification runs. The Guid is recorded last, so the getter reads the old Guid
                // until the layer store has finished.
                OnNotifyBeginPropertyChanged(nameof(DestinationRule), ref _destinationRule, value, true);
                Guid itemGuid = ExecutableItem.SetLayeredExecutableItem(this, value, DestinationRule);
                OnNotifyEndPropertyChanged(nameof(DestinationRule), ref _destinationRule, value, true);
                DestinationRuleGuid = itemGuid;
            }
        }

        /// <summary>
        /// Gets the escalations associated with this activity.
        /// </summary>
        /// <value>An <see cref="EscalationCollection"/> containing all escalations associated with this activity.</value>
        public EscalationCollection Escalations
        {
            get
            {
                if (_escalations == null)
                    _escalations = new EscalationCollection(this);

                return _escalations;
            }

            internal set { OnNotifyPropertyChanged(nameof(Escalations), ref _escalations, value); }
        }

        /// <summary>
        /// Gets the events associated with this activity.
        /// </summary>
        /// <value>An <see cref="EventCollection"/> containing all events associated with this activity.</value>
        public EventCollection Events
        {
            get
            {
                if (_events == null)
                    _events = new EventCollection(this);

                return _events;
            }

            internal set { OnNotifyPropertyChanged(nameof(Events), ref _events, value); }
        }

        /// <summary>
        /// Gets or sets the exception associated with this activity.
        /// </summary>
        /// <value>An <see cref="ExceptionRule"/> containing the exceptions associated with this activity.</value>
        public ExceptionRule Exception
        {
            get
            {
                ExceptionRule rule = (ExceptionRule)ExecutableItem.GetLayeredExecutableItem(this, ExceptionGuid);
                if (rule != null && rule != _exceptionRule)
                    _exceptionRule = rule;

                return _exceptionRule;
            }
            set
            {
                OnNotifyBeginPropertyChanged(nameof(Exception), ref _exceptionRule, value, true);
                Guid itemGuid = ExecutableItem.SetLayeredExecutableItem(this, value, Exception);
                OnNotifyEndPropertyChanged(nameof(Exception), ref _exceptionRule, value, true);
                ExceptionGuid = itemGuid;
            }
        }

        /// <summary>
        /// Gets or sets the estimated execution duration of this activity.
        /// </summary>
        /// <value>An estimation of the time the activity will take to complete, this value is expressed in minutes.</value>
        public int ExpectedDuration
        {
            get { return _expectedDuration; }
            set { this.OnNotifyPropertyChanged(nameof(ExpectedDuration), ref _expectedDuration, value); }
        }

        /// <summary>
        /// Gets or sets the preceding rule associated with this activity.
        /// </summary>
        /// <value>An <see cref="PrecedingRule"/> containing the preceding rule associated with this activity.</value>
        public PrecedingRule PrecedingRule
        {
            get
            {
                PrecedingRule rule = (PrecedingRule)ExecutableItem.GetLayeredExecutableItem(this, PrecedingRuleGuid);
                if (rule != null && !ReferenceEquals(_precedingRule, rule))
                    _precedingRule = rule;

                return _precedingRule;
            }

            set
            {
                OnNotifyBeginPropertyChanged(nameof(PrecedingRule), ref _precedingRule, value, true);
                Guid itemGuid = ExecutableItem.SetLayeredExecutableItem(this, value, PrecedingRule);
                OnNotifyEndPropertyChanged(nameof(PrecedingRule), ref _precedingRule, value, true);
                PrecedingRuleGuid = itemGuid;
            }
        }

        /// <summary>
        /// Gets or sets the type of this activity.
        /// </summary>
        /// <value>An <see cref="ActivityTypes"/> value that represents the type of this activity.</value>
        public ActivityTypes Type
        {
            get { return _type; }
            set { this.OnNotifyPropertyChanged(nameof(Type), ref _type, value); }
        }

        /// <summary>
        /// Gets of sets the Priority of this activity.
        /// </summary>
        /// <value>An integer that represents the priority of the activity.</value>
        public int Priority
        {
            get { return _priority; }
            set { this.OnNotifyPropertyChanged(nameof(Priority), ref _priority, value); }
        }

        /// <summary>
        /// Gets or sets the slots value for this activity.
        /// </summary>
        public int Slots
        {
            get { return _slots; }
            set { this.OnNotifyPropertyChanged(nameof(Slots), ref _slots, value); }
        }

        /// <summary>
        /// Gets or sets the start rule associated with this activity.
        /// </summary>
        /// <value>An <see cref="StartRule"/> containing the start rule associated with this activity.</value>
        public StartRule StartRule
        {
            get
            {
                StartRule rule = (StartRule)ExecutableItem.GetLayeredExecutableItem(this, StartRuleGuid);
                if (rule != null && rule != _startRule)
                    _startRule = rule;

                return _startRule;
            }

            set
            {
                OnNotifyBeginPropertyChanged(nameof(StartRule), ref _startRule, value, true);
                Guid itemGuid = ExecutableItem.SetLayeredExecutableItem(this, value, StartRule);
                OnNotifyEndPropertyChanged(nameof(StartRule), ref _startRule, value, true);
                StartRuleGuid = itemGuid;
            }
        }

        /// <summary>
        /// Gets or sets the succeeding rule associated with this activity.
        /// </summary>
        /// <value>An <see cref="SucceedingRule"/> containing the succeeding actions that should take place.</value>
        public SucceedingRule SucceedingRule
        {
            get
            {
                SucceedingRule rule = (SucceedingRule)ExecutableItem.GetLayeredExecutableItem(this, SucceedingRuleGuid);
                if (rule != null && rule != _succeedingRule)
                    _succeedingRule = rule;

                return _succeedingRule;
            }

            set
            {
                OnNotifyBeginPropertyChanged(nameof(SucceedingRule), ref _succeedingRule, value, true);
                Guid itemGuid = ExecutableItem.SetLayeredExecutableItem(this, value, SucceedingRule);
                OnNotifyEndPropertyChanged(nameof(SucceedingRule), ref _succeedingRule, value, true);
                SucceedingRuleGuid = itemGuid;
            }
        }

        /// <summary>
        /// Gets or sets the finish rule associated with this activity.
        /// </summary>
        /// <value>An <see cref="ActivityFinishRule"/> containing the finish rule associated with this activity.</value>
        public ActivityFinishRule FinishRule
        {
            get
            {
                ActivityFinishRule rule = (ActivityFinishRule)ExecutableItem.GetLayeredExecutableItem(this, FinishRuleGuid);
                if (rule != null && rule != _finishRule)
                    _finishRule = rule;

                return _finishRule;
            }

            set
            {
                OnNotifyBeginPropertyChanged(nameof(FinishRule), ref _finishRule, value, true);
                Guid itemGuid = ExecutableItem.SetLayeredExecutableItem(this, value, FinishRule);
                OnNotifyEndPropertyChanged(nameof(FinishRule), ref _finishRule, value, true);
                FinishRuleGuid = itemGuid;
            }
        }

        /// <summary>
        /// Gets or sets whether this activity is a transaction activity.
        /// </summary>
        public bool Transaction
        {
            get { return _transaction; }

            set { this.OnNotifyPropertyChanged(nameof(Transaction), ref _transaction, value); }
        }

        /// <summary>
        /// Gets or sets the working hour associated with this activity (used for reporting).
        /// </summary>
        /// <value>A <see cref="WorkingHours"/> object containing the working hours associated with this activity.</value>
        public WorkingHours WorkingHours
        {
            get
            {
                // The first read creates WorkingHours through the notifying setter, so that read
                // raises a property change. From then on OnSave writes WorkingHours, even when the
                // value was only read.
                if (_workingHours == null) this.WorkingHours = new WorkingHours();
                return _workingHours;
            }

            internal set { OnNotifyPropertyChanged(nameof(WorkingHours), ref _workingHours, value); }
        }

        /// <summary>
        /// Gets the Xml fields associated with this activity.
        /// </summary>
        /// <value>A <see cref="XmlFieldCollection"/> containing all of the Xml fields associated with this activity.</value>
        public XmlFieldCollection XmlFields
        {
            get
            {
                if (_xmlFields == null)
                    _xmlFields = new XmlFieldCollection(this);

                return _xmlFields;
            }
            internal set { OnNotifyPropertyChanged(nameof(XmlFields), ref _xmlFields, value); }
        }

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// Creates the CALRELIO image object (currently from text/icon resource file) to display in the designer palette.
        /// Override this method to support small icons in the visual designers
        /// </summary>
        /// <returns>
        /// A <see cref="K2Image"/> object containing the small icon to display in the palette.
        /// </returns>
        protected virtual K2Image CreateImage()
        {
            // Provide a template as the default small icon
            return new K2Image(Resources.DefaultActivityIcon);
        }

        /// <summary>
        /// Gets or sets the icon to display in the designer palette associate with the type of activity.
        /// Override this method to support small icons in the visual designers
        /// </summary>
        public virtual K2Image Image
        {
            get
            {
                // Lazy loaders
                if (_image == null) _image = CreateImage();

                return _image;
            }
            protected set { this.OnNotifyPropertyChanged(nameof(Image), ref _image, value); }
        }

        #endregion Protected Properties

        #region Serialization

        /// <summary>
        /// When overridden by a derived class, this method is called when the object is being saved to storage.  Calls this method when it is being saved to storage.
        /// </summary>
        /// <param name="content">A <see cref="ISerializationInfo"/> object that can be used to save properties of this component object.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            #region Properties

            // Each value is written only when it differs from the default set in the constructor
            // or field: 0 for ExpectedDuration and Slots, 1 for Priority, false for Transaction.
            // OnLoad skips absent properties, so the defaults come back on reload. If a default
            // here changes, the constructor has to change with it.
            if (_expectedDuration != 0)
                content.SetProperty(nameof(ExpectedDuration), _expectedDuration);

            if (_priority != 1)
                content.SetProperty(nameof(Priority), _priority);

            if (_slots != 0)
                content.SetProperty(nameof(Slots), _slots);

            if (_transaction)
                content.SetProperty(nameof(Transaction), _transaction);

            content.SetProperty(nameof(Type), _type);

            // Empty collections are not written. On load, a missing list leaves the lazily created
            // collection empty, which gives the same result.
            if (_dataFields != null && _dataFields.Count > 0)
                content.SetListProperty(nameof(DataFields), _dataFields);

            if (_xmlFields != null && _xmlFields.Count > 0)
                content.SetListProperty(nameof(XmlFields), _xmlFields);

            if (_escalations != null && _escalations.Count > 0)
                content.SetListProperty(nameof(Escalations), _escalations);

            if (_events != null && _events.Count > 0)
                content.SetListProperty(nameof(Events), _events);

            if (_customConfigurationSettings != null && _customConfigurationSettings.Count > 0)
                content.SetListProperty(nameof(CustomConfigurationSettings), _customConfigurationSettings);

            if (_workingHours != null)
                content.SetProperty(nameof(WorkingHours), _workingHours);

            // A rule whose Container is null belongs to this activity alone and is written inline
            // as a full object. A rule held by a container is written only as its Guid, so the
            // file refers to it and does not copy it. An Empty Guid writes nothing, and OnLoad
            // then leaves that rule unset.
            if (DestinationRule != null && DestinationRule.Container == null)
                content.SetProperty(nameof(DestinationRule), DestinationRule);
            //Try and save they guid, otherwise take their serialized form.
            else if (!DestinationRuleGuid.Equals(Guid.Empty))
                content.SetProperty(nameof(DestinationRuleGuid), DestinationRuleGuid.ToString());

            if (Exception != null && Exception.Container == null)
                content.SetProperty(nameof(Exception), Exception);
            //Try and save they guid, otherwise take their serialized form.
            else if (!ExceptionGuid.Equals(Guid.Empty))
                content.SetProperty(nameof(ExceptionGuid), ExceptionGuid.ToString());

            if (PrecedingRule != null && PrecedingRule.Container == null)
                content.SetProperty(nameof(PrecedingRule), PrecedingRule);
            //Try and save they guid, otherwise take their serialized form.
            else if (!PrecedingRuleGuid.Equals(Guid.Empty))
                content.SetProperty(nameof(PrecedingRuleGuid), PrecedingRuleGuid.ToString());

            if (StartRule != null && StartRule.Container == null)
                content.SetProperty(nameof(StartRule), StartRule);
            //Try and save they guid, otherwise take their serialized form.
            else if (!StartRuleGuid.Equals(Guid.Empty))
                content.SetProperty(nameof(StartRuleGuid), StartRuleGuid.ToString());

            if (SucceedingRule != null && SucceedingRule.Container == null)
                content.SetProperty(nameof(SucceedingRule), SucceedingRule);
            //Try and save they guid, otherwise take their serialized form.
            else if (!SucceedingRuleGuid.Equals(Guid.Empty))
                content.SetProperty(nameof(SucceedingRuleGuid), SucceedingRuleGuid.ToString());

            if (FinishRule != null && FinishRule.Container == null)
                content.SetProperty("FinishRule", FinishRule);
            //Try and save they guid, otherwise take their serialized form.
            else if (!FinishRuleGuid.Equals(Guid.Empty))
                content.SetProperty("FinishRuleGuid", FinishRuleGuid.ToString());

            if (_definition != null)
                content.SetProperty(nameof(WizardDefinition), WizardDefinition);
            if (Outcomes != null && Outcomes.Count > 0)
                content.SetListProperty(nameof(Outcomes), Outcomes);

            #endregion Properties

            // A save leaves the activity unmodified, matching the state after OnLoad.
            SetModified(false);
        }

        /// <summary>
        /// Creates an instance of the non-public type.
        /// </summary>
        /// <param name="name">The name of the non-public type property.</param>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            // WorkingHours is a non-public type, so the loader asks this override to create it
            // when reading the WorkingHours property.
            if (name == "WorkingHours")
                return new WorkingHours();
            return base.CreateNonPublicInstance(name);
        }

        /// <summary>
        /// Creates a clone instance of this object.
        /// </summary>
        /// <returns>A clone instance of this object.</returns>
        public override T Clone<T>()
        {
            // The base clone supplies the new instance. Value fields are copied, and each child
            // collection is rebuilt from clones of its items. A null source collection skips that
            // block, so the clone keeps whatever collection the base clone gave it.
            Activity activity = base.Clone<Activity>();

            activity._expectedDuration = _expectedDuration;
            activity._priority = _priority;
            activity._slots = _slots;
            activity._transaction = _transaction;
            activity._type = _type;

            if (_dataFields != null)
            {
                activity.DataFields.Clear();
                foreach (DataField dataField in _dataFields)
                    activity.DataFields.Add(dataField.Clone<DataField>());
            }

            if (_xmlFields != null)
            {
                activity.XmlFields.Clear();
                foreach (XmlField xmlField in _xmlFields)
                    activity.XmlFields.Add(xmlField.Clone<XmlField>());
            }

            if (_escalations != null)
            {
                activity.Escalations.Clear();
                foreach (Escalation escalation in _escalations)
                    activity.Escalations.Add(escalation.Clone<Escalation>());
            }

            if (_events != null)
            {
                activity.Events.Clear();
                foreach (Event @event in _events)
                    activity.Events.Add(@event.Clone<Event>());
            }

            if (_outcomes != null)
            {
                activity.Outcomes.Clear();
                foreach (Outcome outcome in _outcomes)
                    activity.Outcomes.Add(outcome.Clone<Outcome>());
            }

            // WorkingHours is cloned only when it has been created. The getter would otherwise
            // create it on first read.
            if (_workingHours != null)
                activity.WorkingHours = _workingHours.Clone<WorkingHours>();

            // Rules are read through the layered getters, so the clone receives the rules resolved
            // for the current layer. Assigning them through the setters stores them in the clone's
            // own layers and gives the clone its own Guids.
            if (DestinationRule != null)
                activity.DestinationRule = EnsureClonedInstance<DestinationRule>(DestinationRule);
            if (Exception != null)
                activity.Exception = EnsureClonedInstance<ExceptionRule>(Exception);
            if (PrecedingRule != null)
                activity.PrecedingRule = EnsureClonedInstance<PrecedingRule>(PrecedingRule);
            if (StartRule != null)
                activity.StartRule = EnsureClonedInstance<StartRule>(StartRule);
            if (SucceedingRule != null)
                activity.SucceedingRule = EnsureClonedInstance<SucceedingRule>(SucceedingRule);
            if (FinishRule != null)
                activity.FinishRule = EnsureClonedInstance<ActivityFinishRule>(FinishRule);

            if (_definition != null)
                activity.WizardDefinition = EnsureClonedInstance<WizardDefinition>(WizardDefinition);


            return activity as T;
        }

        /// <summary>
        /// Verifies whether the object is valid.
        /// Checks for an activity without incoming lines, a missing destination rule with multiple client events,
        /// and validates the preceding, start, destination, succeeding, finish and exception rules.
        /// </summary>
        /// <returns>ValidationErrorCollection containing any errors found with this object</returns>
        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection errors = base.Validate();
            int clientCount = 0;

            foreach (Event eventItem in Events)
                if (eventItem.Type == EventTypes.Client) clientCount++;

            // Every activity except a StartActivity needs at least one incoming line. The
            // StartLines check here counts the lines that finish at this activity.
            if (!(this is StartActivity) && StartLines.Count == 0)
                errors.Add(new ValidationError(String.Format(Resources.ValidationErrorActivityHasNoLines, DisplayName), this));
            //Check For no destination rule, with multiple client events
            if (clientCount > 1 && DestinationRule == null)
                errors.Add(new ValidationError(String.Format(Resources.ValidationErrorNoDestinationsAdded, DisplayName), this));

            // Each rule that is set adds its own errors. The rules are read through the layered
            // getters, so the rules checked are those of the current layer.
            if (PrecedingRule != null)
                errors.AddRange(((IValidationContainer)PrecedingRule).Validate());

            if (StartRule != null)
                errors.AddRange(((IValidationContainer)StartRule).Validate());

            if (DestinationRule != null)
                errors.AddRange(((IValidationContainer)DestinationRule).Validate());

            if (SucceedingRule != null)
                errors.AddRange(((IValidationContainer)SucceedingRule).Validate());

            if (FinishRule != null)
                errors.AddRange(((IValidationContainer)FinishRule).Validate());

            if (Exception != null)
                errors.AddRange(((IValidationContainer)Exception).Validate());

            return errors;
        }

        /// <summary>
        /// When overridden by a derived class, this method is called when the object is being loaded from storage.
        /// </summary>
        /// <param name="content">A <see cref="ISerializationInfo"/> object that can be used to read properties of this component object.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty(nameof(ExpectedDuration)))
                ExpectedDuration = content.GetPropertyAsInteger(nameof(ExpectedDuration));
            if (content.HasProperty(nameof(Priority)))
                Priority = content.GetPropertyAsInteger(nameof(Priority));
            if (content.HasProperty(nameof(Slots)))
                Slots = content.GetPropertyAsInteger(nameof(Slots));
            if (content.HasProperty(nameof(Transaction)))
                Transaction = content.GetPropertyAsBoolean(nameof(Transaction));

            // OnSave always writes Type, so this branch is reached only by stored data that has no
            // Type property. Such an activity loads as DestinationInstanceParralel, while a new
            // activity starts as SingleInstance.
            if (content.HasProperty(nameof(Type)))
                Type = (ActivityTypes)content.GetPropertyAsEnum(nameof(Type), typeof(ActivityTypes));
            else
                Type = ActivityTypes.DestinationInstanceParralel; //Default activity type to what it use to be

            if (content.HasProperty(nameof(DataFields)))
                content.GetListProperty(nameof(DataFields), DataFields);

            if (content.HasProperty(nameof(XmlFields)))
                content.GetListProperty(nameof(XmlFields), XmlFields);

            if (content.HasProperty(nameof(Escalations)))
                content.GetListProperty(nameof(Escalations), Escalations);

            if (content.HasProperty(nameof(Events)))
                content.GetListProperty(nameof(Events), Events);

            // Custom settings are read as non-public persistable objects through the dictionary's
            // instance handler. They are not read like the public lists above.
            if (content.HasProperty(nameof(CustomConfigurationSettings)))
                content.GetListOfNonPublicPersitableObject(nameof(CustomConfigurationSettings), CustomConfigurationSettings, PersistableObjectDictionary<K2Field>.GetInstanceHandler);

            if (content.HasProperty(nameof(WorkingHours)))
                WorkingHours = content.GetPropertyAsPersistableObject(nameof(WorkingHours)) as WorkingHours;

            // This mirrors OnSave. An inline rule is rebuilt as an object and assigned through the
            // setter, which stores it in the layers and records its Guid. With only a Guid, the
            // Guid is kept and the item's parent is resolved through the container stack that is
            // being loaded.
            if (content.HasProperty(nameof(DestinationRule)))
                DestinationRule = content.GetPropertyAsPersistableObject(nameof(DestinationRule)) as DestinationRule;
            else if (content.HasProperty(nameof(DestinationRuleGuid)))
            {
                DestinationRuleGuid = content.GetPropertyAsGuid(nameof(DestinationRuleGuid));
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, DestinationRuleGuid);
            }

            if (content.HasProperty(nameof(Exception)))
                Exception = content.GetPropertyAsPersistableObject(nameof(Exception)) as ExceptionRule;
            else if (content.HasProperty(nameof(ExceptionGuid)))
            {
                ExceptionGuid = content.GetPropertyAsGuid(nameof(ExceptionGuid));
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, ExceptionGuid);
            }

            if (content.HasProperty(nameof(PrecedingRule)))
                PrecedingRule = content.GetPropertyAsPersistableObject(nameof(PrecedingRule)) as PrecedingRule;
            else if (content.HasProperty(nameof(PrecedingRuleGuid)))
            {
                PrecedingRuleGuid = content.GetPropertyAsGuid(nameof(PrecedingRuleGuid));
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, PrecedingRuleGuid);
            }

            if (content.HasProperty(nameof(StartRule)))
                StartRule = content.GetPropertyAsPersistableObject(nameof(StartRule)) as StartRule;
            else if (content.HasProperty(nameof(StartRuleGuid)))
            {
                StartRuleGuid = content.GetPropertyAsGuid(nameof(StartRuleGuid));
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, StartRuleGuid);
            }

            if (content.HasProperty(nameof(SucceedingRule)))
                SucceedingRule = content.GetPropertyAsPersistableObject(nameof(SucceedingRule)) as SucceedingRule;
            else if (content.HasProperty(nameof(SucceedingRuleGuid)))
            {
                SucceedingRuleGuid = content.GetPropertyAsGuid(nameof(SucceedingRuleGuid));
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, SucceedingRuleGuid);
            }
            if (content.HasProperty(nameof(FinishRule)))
                FinishRule = content.GetPropertyAsPersistableObject(nameof(FinishRule)) as ActivityFinishRule;
            else if (content.HasProperty(nameof(FinishRuleGuid)))
            {
                FinishRuleGuid = content.GetPropertyAsGuid(nameof(FinishRuleGuid));
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, FinishRuleGuid);
            }

            if (content.HasProperty(nameof(WizardDefinition)))
                WizardDefinition = (WizardDefinition)content.GetPropertyAsPersistableObject(nameof(WizardDefinition));

            if (content.HasProperty(nameof(Outcomes)))
                content.GetListProperty(nameof(Outcomes), this.Outcomes);

            // Loading assigns through the notifying setters, which may mark the object as
            // modified. Resetting the flag here means a freshly loaded activity is not treated as
            // having unsaved edits.
            SetModified(false);
        }

        #endregion Serialization

        /// <summary>
        /// Gets the events of this activity as sited child components.
        /// </summary>
        public override ComponentCollection SitedChildren
        {
            get
            {
                ArrayList components = new ArrayList();
                components.AddRange(Events);

                // Only events are returned as sited children. Escalations, fields and rules are
                // not sited here.
                return new ComponentCollection((IComponent[])components.ToArray(typeof(IComponent)));
            }
        }

        #region Disposal

        /// <summary>
        /// Releases all resources used by this object
        /// </summary>
        /// <param name="disposing">True to release both unmanaged and managed resources; False to release only unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose call returns at once.
            if (IsDisposed) return;

            if (disposing)
            {
                if (_image != null) _image.Dispose();
                if (_dataFields != null) _dataFields.Dispose();
                if (_xmlFields != null) _xmlFields.Dispose();
                if (_escalations != null) _escalations.Dispose();
                if (_events != null) _events.Dispose();
                if (_customConfigurationSettings != null) _customConfigurationSettings.Dispose();
                if (_definition != null) _definition.Dispose();
                if (_workingHours != null) _workingHours.Dispose();
                if (_outcomes != null) _outcomes.Dispose();
            }

            // The fields are cleared even when disposing is false, so the lazy getters would
            // create new empty objects after disposal. The cached rules are only dereferenced here
            // and are not disposed.
            _dataFields = null;
            _xmlFields = null;
            _escalations = null;
            _events = null;
            _image = null;

            _succeedingRule = null;
            _finishRule = null;
            _startRule = null;
            _precedingRule = null;
            _exceptionRule = null;
            _destinationRule = null;

            _definition = null;
            _customConfigurationSettings = null;
            _workingHours = null;
            _outcomes = null;

            base.Dispose(disposing);
        }

        #endregion Disposal

        /// <summary>
        /// Gets the executable items associated with this container.
        /// </summary>
        /// <value>
        /// The executable items.
        /// </value>
        public ExecutableItem[] ExecutableItems
        {
            // The rules come first, in the fixed order preceding, start, destination, succeeding,
            // finish, exception. Then come the items of each event, then those of each escalation.
            // Reading the property builds a new array each time.
            get
            {
                List<ExecutableItem> items = new List<ExecutableItem>();

                if (PrecedingRule != null)
                    items.Add(PrecedingRule);
                if (StartRule != null)
                    items.Add(StartRule);
                if (DestinationRule != null)
                    items.Add(DestinationRule);
                if (SucceedingRule != null)
                    items.Add(SucceedingRule);
                if (FinishRule != null)
                    items.Add(FinishRule);
                if (Exception != null)
                    items.Add(Exception);

                foreach (Event @event in Events)
                    items.AddRange(@event.ExecutableItems);
                foreach (Escalation escalation in Escalations)
                    items.AddRange(escalation.ExecutableItems);

                return items.ToArray();
            }
        }

        /// <summary>
        /// Outcomes is created on first read, so the null check in OnSave always passes, and only
        /// the count decides whether outcomes are written.
        /// </summary>
        public OutcomeCollection Outcomes
        {
            get
            {
                if (_outcomes == null)
                    _outcomes = new OutcomeCollection(this);

                return _outcomes;
            }
        }

        #endregion Properties
    }
}
