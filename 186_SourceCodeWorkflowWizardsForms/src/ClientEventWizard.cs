namespace SourceCode.Workflow.Wizards.Forms
{
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Forms;
    using SourceCode.Workflow.Wizards.Forms.Interfaces;
    using SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent;
    using System.Collections.ObjectModel;
    using SourceCode.Workflow.Wizards.Forms.ViewModels;
    using SourceCode.Workflow.Design.Forms.Interfaces;
    using SourceCode.Forms.Authoring;
    using SourceCode.Workflow.Design.Forms.FieldParts;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Plugins.Forms.Environment;
    using SourceCode.Framework;
    using SourceCode.Configuration;
    using System.Drawing;
    using System;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.Wizards.Outcome;
    using SourceCode.Workflow.Wizards.Notification;
    using SourceCode.Workflow.Wizards.Forms.Resources;

    [ConfigurationNameAttribute("Forms Client Event Wizard")]
    [Framework.DisplayName("SourceCode.Workflow.Wizards.Forms.Resources.Strings", "ClientEventDisplayName", typeof(ClientEventWizard))]
    [Framework.Description("SourceCode.Workflow.Wizards.Forms.Resources.Strings", "ClientEventDescription", typeof(ClientEventWizard))]
    [ToolboxBitmap(typeof(ClientEventWizard), "Resources.ClientEvent.ico")]
    public sealed class ClientEventWizard : Wizard, IFormsClientEventWizard, IFormsWizard
    {
        #region declarations
        ClientEvent _clientEvent;
        ConfigureWorkflowLoadRulePage _loadRulePage;
        SetRuleWorkflowActionPage _setRulePage;
        AdvancedSettingsPage _advancedPage;
        TransferFormDataToProcessPage _setRuleParametersPage;
        ConfigureActionsDisplayPage _configureActionsPage;
        SelectFormStatePage _formStatePage;
        ObservableCollection<StateModel> _states;
        ObservableCollection<FormParameterModel> _formParameters;
        ObservableCollection<RuleModel> _loadRules;
        ObservableCollection<RuleModel> _submitRules;
        ObservableCollection<RuleModel> _afterSubmitRules;
        HandlerItemCollection _loadActions;
        ObservableCollection<MappingModel> _loadResults;
        HandlerItemCollection _submitActions;
        ObservableCollection<MappingModel> _submitParameters;
        ViewSourceLookup _viewSourceLookup;
        ObservableCollection<ItemReferenceModel> _itemReferences;
        ObservableCollection<ViewInstanceModel> _viewInstances;
        string[] _initialTreePath;
        FormsServerField _formsServerField;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientEventWizard"/> class.
        /// </summary>
        public ClientEventWizard()
        {
            Definition = new ClientEventWizardDefinition();
        }

        /// <summary>
        /// Gets the wizard data.
        /// </summary>
        /// <value>The wizard data.</value>
        public IWizardData WizardData
        {
            // This needs _clientEvent to be set, which InitializeWizard does.
            get { return _clientEvent.ClientEventItem; }
        }

        /// <summary>
        /// Gets or sets the runtime URL.
        /// </summary>
        /// <value>The runtime URL.</value>
        public ArtifactLibraryFieldPart RuntimeUrl { get; set; }

        /// <summary>
        /// Gets or sets the form part.
        /// </summary>
        /// <value>The form part.</value>
        public FormPart FormPart { get; set; }

        /// <summary>
        /// Gets or sets the name of the state.
        /// </summary>
        /// <value>The name of the state.</value>
        public string StateName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is latest.
        /// </summary>
        /// <value><c>true</c> if this instance is latest; otherwise, <c>false</c>.</value>
        public bool IsLatest { get; set; }

        /// <summary>
        /// Gets or sets the form from the server.
        /// </summary>
        /// <value>The server form.</value>
        public Form ServerForm { get; set; }

        /// <summary>
        /// Gets the states on the form.
        /// </summary>
        /// <value>The states.</value>
        public ObservableCollection<StateModel> States
        {
            get
            {
                if (_states == null)
                {
                    _states = new ObservableCollection<StateModel>();
                }
                return _states;
            }
        }

        /// <summary>
        /// Gets the parameters for the rule on this event.
        /// </summary>
        /// <value>The form parameters.</value>
        public ObservableCollection<FormParameterModel> FormParameters
        {
            get
            {
                if (_formParameters == null)
                {
                    _formParameters = new ObservableCollection<FormParameterModel>();
                }
                return _formParameters;
            }
        }

        /// <summary>
        /// Gets the rules for this event.
        /// </summary>
        /// <value>The load rules.</value>
        public ObservableCollection<RuleModel> LoadRules
        {
            get
            {
                if (_loadRules == null)
                {
                    _loadRules = new ObservableCollection<RuleModel>();
                }
                return _loadRules;
            }
        }

        /// <summary>
        /// Gets the submit rules.
        /// </summary>
        /// <value>The submit rules.</value>
        public ObservableCollection<RuleModel> SubmitRules
        {
            get
            {
                if (_submitRules == null)
                {
                    _submitRules = new ObservableCollection<RuleModel>();
                }
                return _submitRules;
            }
        }

        /// <summary>
        /// Gets the after submit rules.
        /// </summary>
        /// <value>The after submit rules.</value>
        public ObservableCollection<RuleModel> AfterSubmitRules
        {
            get
            {
                if (_afterSubmitRules == null)
                {
                    _afterSubmitRules = new ObservableCollection<RuleModel>();
                }
                return _afterSubmitRules;
            }
        }

        /// <summary>
        /// Gets the load actions.
        /// </summary>
        /// <value>The load actions.</value>
        public HandlerItemCollection LoadActions
        {
            get
            {
                if (_loadActions == null)
                {
                    // The collection is tied to this wizard, which it is given as its owner.
                    _loadActions = new HandlerItemCollection(this);
                }
                return _loadActions;
            }
        }

        /// <summary>
        /// Gets or sets the load action.
        /// </summary>
        /// <value>The load action.</value>
        public ActionModel LoadAction{ get; set; }

        /// <summary>
        /// Gets the load action results.
        /// </summary>
        /// <value>The load action results.</value>
        public ObservableCollection<MappingModel> LoadActionResults
        {
            get
            {
                if (_loadResults == null)
                {
                    _loadResults = new ObservableCollection<MappingModel>();
                }
                return _loadResults;
            }
        }

        /// <summary>
        /// Gets the submit actions.
        /// </summary>
        /// <value>The submit actions.</value>
        public HandlerItemCollection SubmitActions
        {
            get
            {
                if (_submitActions == null)
                {
                    _submitActions = new HandlerItemCollection(this);
                }
                return _submitActions;
            }
        }

        /// <summary>
        /// Gets or sets the submit action.
        /// </summary>
        /// <value>The submit action.</value>
        public ActionModel SubmitAction { get; set; }

        /// <summary>
        /// Gets the submit action parameters.
        /// </summary>
        /// <value>The submit action parameters.</value>
        public ObservableCollection<MappingModel> SubmitActionParameters
        {
            get
            {
                if (_submitParameters == null)
                {
                    _submitParameters = new ObservableCollection<MappingModel>();
                }
                return _submitParameters;
            }
        }

        /// <summary>
        /// Gets the view source lookup.
        /// </summary>
        /// <value>The view source lookup.</value>
        public ViewSourceLookup ViewSourceLookup
        {
            get
            {
                if (_viewSourceLookup == null)
                {
                    _viewSourceLookup = new ViewSourceLookup(this);
                }
                return _viewSourceLookup;
            }
        }

        /// <summary>
        /// Gets the item references.
        /// </summary>
        /// <value>The item references.</value>
        public ObservableCollection<ItemReferenceModel> ItemReferences
        {
            get
            {
                if (_itemReferences == null)
                {
                    _itemReferences = new ObservableCollection<ItemReferenceModel>();
                }
                return _itemReferences;
            }
        }

        /// <summary>
        /// Gets the view instances.
        /// </summary>
        /// <value>The view instances.</value>
        public ObservableCollection<ViewInstanceModel> ViewInstances
        {
            get
            {
                if(_viewInstances == null)
                {
                    _viewInstances = new ObservableCollection<ViewInstanceModel>();
                }
                return _viewInstances;
            }
        }

        /// <summary>
        /// Called when [can configure instance].
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        protected override bool OnCanConfigureInstance(object parent)
        {
            // This wizard cannot be configured on an activity that already has a client event, so
            // an activity holds at most one. Other parents go to the base check.
            if (parent is Activity)
            {
                foreach (Event e in (parent as Activity).Events)
                {
                    if (e.Type == EventTypes.Client)
                    {
                        return false;
                    }
                }
            }
            return base.OnCanConfigureInstance(parent);
        }

        /// <summary>
        /// Initializes the wizard for delayed execution in a development environment.
        /// </summary>
        /// <param name="e">A <see cref="T:SourceCode.Framework.WizardInitializeArgs"></see> that contains information used to initialize the wizard.</param>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializes the wizard for a new execution when the instance is executed the first time or is re-executed.
        /// </summary>
        /// <param name="e">A <see cref="T:SourceCode.Framework.WizardInitializeArgs"></see> that contains information used to initialize the wizard.</param>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializes the wizard for a new execution when the instance is executed the first time or is re-executed.
        /// </summary>
        /// <param name="e">A <see cref="T:SourceCode.Framework.WizardInitializeArgs"></see> that contains information used to initialize the wizard.</param>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializes the wizard for reexecution.
        /// </summary>
        /// <param name="e">A <see cref="T:SourceCode.Framework.WizardInitializeArgs"></see> that contains information used to initialize the wizard.</param>
        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Called when [cancel].
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns></returns>
        protected override bool OnCancel(IWizardHostService host)
        {
            WizardHelper.SetContext(host.ServiceProvider, FormsContextEnum.ClientEvent);

            return base.OnCancel(host);
        }

        /// <summary>
        /// Called when [activated].
        /// </summary>
        protected override void OnActivated()
        {
            // State and parameters are loaded only when the form field holds exactly one form
            // part. With any other shape, FormPart and StateName keep their earlier values.
            if (_clientEvent.ClientEventItem.Form != null && _clientEvent.ClientEventItem.Form.Parts.Count == 1 && _clientEvent.ClientEventItem.Form.Parts[0] is FormPart)
            {
                FormPart = _clientEvent.ClientEventItem.Form.Parts[0] as FormPart;

                if (FormPart.RuntimeUrl != null && FormPart.RuntimeUrl.Parts.Count == 1 && FormPart.RuntimeUrl.Parts[0] is ArtifactLibraryFieldPart)
                {
                    RuntimeUrl = FormPart.RuntimeUrl.Parts[0] as ArtifactLibraryFieldPart;
                }

                StateName = FormPart.StateName;
                // Parameters are loaded from the current wizard after FormPart and StateName are
                // set.
                FormParameters.Init(this);
            }

            base.OnActivated();
        }

        /// <summary>
        /// Called when [finish].
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns></returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            if (!base.OnFinish(host))
            {
                return false;
            }

            // Pages the user never opened are activated and deactivated once so their checks run
            // and their values reach the event item before the error page is looked up. Without
            // this, a page that was skipped could let Finish pass with stale or unchecked
            // settings.
            if (!_formStatePage.Activated)
            {
                _formStatePage.Activate();
                _formStatePage.Deactivate();
            }

            if (!_loadRulePage.Activated)
            {
                _loadRulePage.Activate();
                _loadRulePage.Deactivate();
            }

            if (!_configureActionsPage.Activated)
            {
                _configureActionsPage.Activate();
                _configureActionsPage.Deactivate();
            }

            // The set rule page is only forced through while it is visible. A hidden page is not
            // part of the result, so its checks should not block Finish.
            if (IsSetRulePageVisible && !_setRulePage.Activated)
            {
                _setRulePage.Activate();
                _setRulePage.Deactivate();
            }

            // This runs after every forced activation so that errors raised by pages the user
            // skipped are counted too. A null result means no page reported an error.
            WizardPage errorPage = Wizards.WizardHelper.GetErrorPage(Host, Pages);

            if (errorPage == null)
            {
                WizardData.ModifiedDate = DateTime.Now;

                // With no runtime URL from the loaded form part, the default field from the
                // advanced page is used. That field must hold exactly one artifact library part.
                // Otherwise Finish shows an error and stays open.
                if (RuntimeUrl == null)
                {
                    _advancedPage.txtRuntimeUrl.GetDefaultField();
                    if (_advancedPage.txtRuntimeUrl.K2Field.Parts.Count == 1 && _advancedPage.txtRuntimeUrl.K2Field.Parts[0] is ArtifactLibraryFieldPart)
                    {
                        RuntimeUrl = (ArtifactLibraryFieldPart)_advancedPage.txtRuntimeUrl.K2Field.Parts[0];
                    }
                    else
                    {
                        VisualDesigners.WizardHost.ModalWindow.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Error, Strings.strError, Strings.errNoRuntimeUrl, ModalWindowButtonTypes.OK);
                        return false;
                    }
                }

                // This works on a clone so the form part the pages are bound to is not changed
                // before the new field is set. State, runtime URL and parameters are then written
                // onto the copy.
                FormPart formPart = FormPart.Clone<FormPart>();
                formPart.StateName = StateName;
                formPart.RuntimeUrl = new K2Field(RuntimeUrl);
                // Parameters are rebuilt from scratch on each Finish. A parameter whose value
                // field has no parts is left out, so a parameter the user cleared disappears
                // instead of being saved empty.
                formPart.FormParameters.Clear();
                foreach (FormParameterModel param in FormParameters)
                {
                    if (param.Value.K2Field.Parts.Count > 0)
                    {
                        formPart.FormParameters.Add(param.Name, param.Value.K2Field);
                    }
                }

                WizardData.Form = new K2Field(formPart);

                // The forms context is set back to client event on both Finish and Cancel.
                WizardHelper.SetContext(host.ServiceProvider, FormsContextEnum.ClientEvent);

                return true;
            }

            // On a page error, Finish returns false and the wizard moves backward to the first
            // page that reported it.
            OnNavigateToPage(errorPage, Direction.Backward);

            return false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in advanced mode.
        /// </summary>
        /// <value><c>true</c> if this instance is in advanced mode; otherwise, <c>false</c>.</value>
        public bool IsAdvancedMode
        {
            // This needs InitializeWizard to have created the advanced page first.
            get { return _advancedPage.Visible; }
            // Advanced mode and the advanced page's visibility are always the same value. Turning
            // it on puts the wizard in developer mode, and turning it off puts it back in user
            // mode.
            set
            {
                _advancedPage.Visible = value;
                if (value)
                {
                    SetWizardMode(WizardModes.Developer);
                }
                else
                {
                    SetWizardMode(WizardModes.User);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is set rule page visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is set rule page visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsSetRulePageVisible
        {
            get
            {
                // This reads the page built in InitializeWizard, so it cannot be used before that
                // runs.
                return _setRulePage.Visible;
            }
            set
            {
                _setRulePage.Visible = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the set rule parameters page is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the set rule parameters page is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsSetRuleParametersPageVisible
        {
            get
            {
                return _setRuleParametersPage.Visible;
            }
            set
            {
                _setRuleParametersPage.Visible = value;
            }
        }

        /// <summary>
        /// Initializes the wizard.
        /// </summary>
        /// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
        void InitializeWizard(WizardInitializeArgs e)
        {
            // The same routine runs for every kind of initialization. Status decides whether a new
            // client event is created and inserted, or an existing one is edited.
            switch (Status)
            {
                case WizardStatus.New:
                case WizardStatus.NewExecution:
                    _clientEvent = new ClientEvent { WizardDefinition = Definition };
                    // A new event is inserted into the parent's activity at the host's insert
                    // index before any page is built, so pages and helpers can reach its activity.
                    Wizards.WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, _clientEvent);

                    // A new execution stops here. In that case no pages, advanced page or property
                    // wizard values are set up, so the page fields stay null for this path.
                    if (Status == WizardStatus.NewExecution)
                    {
                        return;
                    }
                    break;
                case WizardStatus.Modify:
                case WizardStatus.ModifyExecution:
                    // For modify, the parent must itself be the client event. If it is not,
                    // _clientEvent keeps whatever it held before, and the page setup below needs
                    // it to be non-null.
                    if (e.Parent is ClientEvent)
                    {
                        _clientEvent = e.Parent as ClientEvent;
                    }
                    break;
            }

            //set _clientEvent bhaviors to normal (takes out disable behavior when created by property wizard)
            if (_clientEvent != null && _clientEvent.ClientEventItem != null && _clientEvent.ClientEventItem.IsBeta)
            {
                ClientEventPropertyWizardDefinition propertyDefinition = null;

                if (_clientEvent.WizardDefinition != null && _clientEvent.WizardDefinition.PropertyWizardDefinitions != null)
                {
                    foreach (PropertyWizardDefinition wizardDefinition in _clientEvent.WizardDefinition.PropertyWizardDefinitions)
                    {
                        if (wizardDefinition is ClientEventPropertyWizardDefinition)
                        {
                            propertyDefinition = (ClientEventPropertyWizardDefinition)wizardDefinition;
                            break;
                        }
                    }
                }

                if (propertyDefinition != null)
                {
                    _clientEvent.ClientEventItem.StateID = propertyDefinition.StateID;

                    if (propertyDefinition.FormPart != null)
                    {
                        // If the item already holds a single form part, it is updated in place
                        // with the ID, name and state from the definition, so its other settings
                        // are kept. If not, a clone of the definition's form part replaces the
                        // field.
                        if (_clientEvent.ClientEventItem.Form != null && _clientEvent.ClientEventItem.Form.Parts.Count == 1 && _clientEvent.ClientEventItem.Form.Parts[0] is FormPart)
                        {
                            FormPart formPart = _clientEvent.ClientEventItem.Form.Parts[0] as FormPart;
                            formPart.ID = propertyDefinition.FormPart.Guid;
                            formPart.Name = propertyDefinition.FormPart.Name;
                            formPart.StateName = propertyDefinition.FormPart.StateName;

                            _clientEvent.ClientEventItem.Form = new K2Field(formPart);
                        }
                        else
                        {
                            _clientEvent.ClientEventItem.Form = new K2Field(propertyDefinition.FormPart.Clone<FormPart>());
                        }
                    }

                    if (propertyDefinition.LoadRule != null)
                    {
                        // The rules are cloned so that later edits in the wizard do not change the
                        // rules held by the property definition.
                        _clientEvent.ClientEventItem.LoadRule = propertyDefinition.LoadRule.Clone<WorkflowRule>();
                    }
                    if (propertyDefinition.SubmitRule != null)
                    {
                        _clientEvent.ClientEventItem.SubmitRule = propertyDefinition.SubmitRule.Clone<WorkflowRule>();
                    }

                    // Only one after-submit choice is copied, in this order: message first, then
                    // the after-submit ID, then the navigate URL. Any others are ignored even if
                    // they are set.
                    if (propertyDefinition.WorkflowStripLocation != null)
                    {
                        _clientEvent.ClientEventItem.WorkflowStripLocation = propertyDefinition.WorkflowStripLocation;
                        if (!String.IsNullOrEmpty(propertyDefinition.WorkflowMessage))
                        {
                            _clientEvent.ClientEventItem.WorkflowMessage = new K2Field(new ValueTypePart(propertyDefinition.WorkflowMessage));
                        }
                        else if (propertyDefinition.WorkflowAfterSubmitID != Guid.Empty)
                        {
                            _clientEvent.ClientEventItem.WorkflowAfterSubmitID = propertyDefinition.WorkflowAfterSubmitID;
                        }
                        else if (!String.IsNullOrEmpty(propertyDefinition.WorkflowNavigateUrl))
                        {
                            _clientEvent.ClientEventItem.WorkflowNavigateUrl = new K2Field(new ValueTypePart(propertyDefinition.WorkflowNavigateUrl));
                        }
                    }

                    // The definition's form part is dropped once it has been copied, so it is not
                    // reapplied or kept next to the item's own copy.
                    propertyDefinition.FormPart = null;
                    _clientEvent.ClientEventItem.IsBeta = false;
                }
            }

            // The advanced page is created before IsAdvancedMode is set, because that setter
            // changes this page's visibility.
            _advancedPage = new AdvancedSettingsPage(_clientEvent.ClientEventItem, this);

            // turn on Advanced Settings if Advanced Event
            IsAdvancedMode = _clientEvent.ClientEventItem.IsAdvanced;

            // Page order sets the order of navigation. The form state, load rule, configure
            // actions and set rule pages are kept in fields because Finish forces them through and
            // the visibility properties reach them.
            Pages.Add(new WelcomePage(_clientEvent.ClientEventItem, this));
            Pages.Add(_formStatePage = new SelectFormStatePage(_clientEvent.ClientEventItem, this));
            Pages.Add(new ClientEventItemReferencePage(_clientEvent.ClientEventItem, this));
            Pages.Add(new ConfigureFormParametersPage(_clientEvent.ClientEventItem, this));
            Pages.Add(_loadRulePage = new ConfigureWorkflowLoadRulePage(_clientEvent.ClientEventItem, this));
            Pages.Add(new TransferProcessDataToFormPage(_clientEvent.ClientEventItem, this));
            Pages.Add(new ActionPropertyPage(_clientEvent));
            Pages.Add(_configureActionsPage = new ConfigureActionsDisplayPage(_clientEvent.ClientEventItem, this));
            Pages.Add(_setRulePage = new SetRuleWorkflowActionPage(_clientEvent.ClientEventItem, this));
            Pages.Add(_setRuleParametersPage = new TransferFormDataToProcessPage(_clientEvent.ClientEventItem, this));
            Pages.Add(new OutcomePropertyPage(_clientEvent));
            // A destination page is added here only when the activity needs one. It goes after
            // outcomes and before the event header.
            Wizards.WizardHelper.AddDestinationPageInWizardIfNeeded(_clientEvent.Activity, Pages);
            Pages.Add(new EventHeaderPage(_clientEvent.EventItem));
            Pages.Add(new EventNotificationPage463(_clientEvent));
            // Advanced
            Pages.Add(_advancedPage);

            Pages.Add(new Forms.Pages.ClientEvent.FinishPage());
        }

        /// <summary>
        /// Gets the initial tree path.
        /// </summary>
        /// <value>The initial tree path.</value>
        public string[] InitialTreePath
        {
            get
            {
                if (_initialTreePath == null)
                {
                    _initialTreePath = WizardExtensions.InitializeTreePath(this);
                }
                return _initialTreePath;
            }
            set
            {
                _initialTreePath = value;
            }
        }

        /// <summary>
        /// Gets the forms server field.
        /// </summary>
        /// <value>The forms server field.</value>
        public FormsServerField FormsServerField
        {
            get
            {
                if (_formsServerField == null)
                {
                    _formsServerField = WizardExtensions.InitializeFormsServerField(FormPart);
                }
                return _formsServerField;
            }
        }

        /// <summary>
        /// Clears the state configuration.
        /// </summary>
        public void ClearStateConfiguration()
        {
            _clientEvent.ClientEventItem.LoadRule = null;
            _clientEvent.ClientEventItem.SerialNumberParameter = null;
            _clientEvent.ClientEventItem.SubmitRule = null;
            _clientEvent.ClientEventItem.WorkflowActionsControl = null;
            _clientEvent.ClientEventItem.WorkflowAfterSubmitID = Guid.Empty;
            _clientEvent.ClientEventItem.WorkflowMessage = null;
            _clientEvent.ClientEventItem.WorkflowNavigateUrl = null;
            _clientEvent.ClientEventItem.WorkflowStripLocation = null;
        }

        IWizardHostService IFormsWizard.Host
        {
            get { return Host; }
        }
    }
}
