/*
 * Configures how a process is started from a form, as a property wizard over one
 * ProcessPropertyWizardDefinition. Initialize builds a fixed page sequence: welcome, form state,
 * start rule, item references, data bindings and finish. Every page in between receives the shared
 * definition and this wizard. On activation the single form part already stored in the definition
 * is loaded into FormPart and StateName, and the pages then work against the lazily created
 * collections and lookups exposed here. On finish the state and rule pages are made to run at
 * least once, then either a clone of FormPart carrying StateName is written back or the wizard
 * returns to the first page with an error. Finish and cancel both reset the forms object browser
 * to the process context.
 */
namespace SourceCode.Workflow.Wizards.Forms
{
    using System;
    using System.Collections.ObjectModel;
    using SourceCode.Configuration;
    using SourceCode.Framework;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Forms;
    using SourceCode.Workflow.Design.Forms.Interfaces;
    using SourceCode.Workflow.Design.Forms.FieldParts;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.Wizards.Forms.Pages;
    using SourceCode.Workflow.Wizards.Forms.ViewModels;
    using SourceCode.Workflow.Wizards.Forms.Interfaces;
    using SourceCode.Workflow.Plugins.Forms.Environment;

    /// <summary> ProcessPropertyWizard Class </summary>
    [ConfigurationName("Forms Process Property Wizard")]
    [DisplayName("SourceCode.Workflow.Wizards.Forms.Resources.Strings", "ProcessWizardDisplayName", typeof(ProcessPropertyWizard))]
    [Description("SourceCode.Workflow.Wizards.Forms.Resources.Strings", "ProcessWizardDisplayName", typeof(ProcessPropertyWizard))]
    public sealed class ProcessPropertyWizard : PropertyWizard, IFormsProcessWizard
    {
        #region Fields

        /// <summary>
        /// Set from Definition by an as-cast in Initialize, shared with every page and returned as
        /// WizardData; stays null when Initialize skips its setup.
        /// </summary>
        private ProcessPropertyWizardDefinition _propertyWizardDefinition;
        /// <summary>
        /// Kept so OnFinish can check whether this page and the rule page were ever activated; the
        /// other pages are added without keeping a reference.
        /// </summary>
        private FormStatePage _statePage;
        private StartProcessRulePage _rulePage;
        private ObservableCollection<StateModel> _states;
        private ObservableCollection<RuleModel> _rules;
        private HandlerItemCollection _actions;
        private ObservableCollection<MappingModel> _startParameters;
        private ViewSourceLookup _viewSourceLookup;
        /// <summary>
        /// Null means the tree path has not been computed yet; see InitialTreePath.
        /// </summary>
        private string[] _initialTreePath;
        /// <summary>
        /// Built from FormPart on the first read of FormsServerField and not rebuilt, so a FormPart
        /// assigned later does not change it.
        /// </summary>
        private FormsServerField _formsServerField;

        #endregion Fields

        /// <summary>
        /// ProcessPropertyWizard constructor.
        /// </summary>
        public ProcessPropertyWizard()
        {
            // Initialize reads this back with an as-cast, so the stored type must be
            // ProcessPropertyWizardDefinition for the pages to receive a definition.
            Definition = new ProcessPropertyWizardDefinition();
        }

        #region Interface IFormsProcessWizard

        /// <summary> Gets the Wizard data. </summary>
        public IWizardData WizardData { get { return _propertyWizardDefinition; } }

        /// <summary> Gets or Sets FormPart </summary>
        public FormPart FormPart { get; set; }

        /// <summary> Gets or Sets the StateName </summary>
        public string StateName { get; set; }

        /// <summary> Gets or sets a value indicating whether the versioning is latest. </summary>
        public bool IsLatest { get; set; }

        /// <summary> Gets or Sets the serverForm. </summary>
        public Form ServerForm { get; set; }

        /// <summary> Gets the States </summary>
        public ObservableCollection<StateModel> States
        {
            get
            {
                // Created on first read and the same instance is returned afterwards; with no
                // setter, every page that binds to it shares one collection.
                if (_states == null)
                {
                    _states = new ObservableCollection<StateModel>();
                }

                return _states;
            }
        }

        /// <summary> Gets the Rules </summary>
        public ObservableCollection<RuleModel> Rules
        {
            get
            {
                // Same lazy single-instance pattern as States.
                if (_rules == null)
                {
                    _rules = new ObservableCollection<RuleModel>();
                }

                return _rules;
            }
        }
        
        /// <summary> Gets the Actions </summary>
        public HandlerItemCollection Actions 
        {
            get
            {
                if (_actions == null)
                {
                    // The collection is given this wizard as its owner when first created.
                    _actions = new HandlerItemCollection(this);
                }

                return _actions;
            }
        }

        /// <summary> Gets or Sets of Action </summary>
        public ActionModel Action { get; set; }
        
        /// <summary> Gets the ActionParameters </summary>
        public ObservableCollection<MappingModel> ActionParameters 
        {
            get
            {
                if (_startParameters == null)
                {
                    // Lazily created single instance backing ActionParameters, same pattern as
                    // States.
                    _startParameters = new ObservableCollection<MappingModel>();
                }

                return _startParameters;
            }
        }

        /// <summary> Gets or Sets Folio </summary>
        public Mapping Folio { get; set; }

        /// <summary> Gets the ViewSourceLookup </summary>
        public ViewSourceLookup ViewSourceLookup
        {
            get
            {
                if (_viewSourceLookup == null)
                {
                    // The lookup receives this wizard when created and is then cached for the
                    // wizard's lifetime.
                    _viewSourceLookup = new ViewSourceLookup(this);
                }

                return _viewSourceLookup;
            }
        }

        /// <summary>Initializes the instance.</summary>
        /// <param name="e">The <see cref="WizardInitializeArgs"/> instance containing the event data.</param>
        public override void Initialize(WizardInitializeArgs e)
        {
            // Setup runs only for a non-null parent that is not a System.Diagnostics.Process, a
            // type distinct from the authoring Process; otherwise base.Initialize is skipped, no
            // pages are added and the definition field stays null.
            if (e.Parent != null && !(e.Parent is System.Diagnostics.Process))
            {
                base.Initialize(e);
                _propertyWizardDefinition = Definition as ProcessPropertyWizardDefinition;

                // Pages are added in the order the user moves through them.
                Pages.Add(new Pages.WelcomePage());
                Pages.Add(_statePage = new FormStatePage(_propertyWizardDefinition, this));
                Pages.Add(_rulePage = new StartProcessRulePage(_propertyWizardDefinition, this));
                Pages.Add(new Pages.ProcessItemReferencesPage(_propertyWizardDefinition, this));
                Pages.Add(new Pages.DataBindingsPage(_propertyWizardDefinition, this));
                Pages.Add(new Pages.FinishPage());
            }
        }

        #endregion

        #region IFormsWizard members

        SourceCode.Framework.IWizardHostService IFormsWizard.Host
        {
            get
            {
                // Explicit interface member that hands IFormsWizard callers the base wizard's
                // Host.
                return this.Host;
            }
        }

        #endregion

        /// <summary>Called when [cancel].</summary>
        /// <param name="host">The host.</param>
        /// <returns>System.Boolean.</returns>
        protected override bool OnCancel(IWizardHostService host)
        {
            // Resets the forms tree to the process context with no path, so SetContext keeps the
            // current selection and only re-selects it when the context was different.
            WizardHelper.SetContext(host.ServiceProvider, FormsContextEnum.Process, null);

            return base.OnCancel(host);
        }

        /// <summary>Called when [activated].</summary>
        protected override void OnActivated()
        {
            // FormPart and StateName are loaded only when the stored form has exactly one part and
            // that part is a FormPart; with no form, several parts or another part type they keep
            // their previous values.
            if (_propertyWizardDefinition.Form != null &&
                _propertyWizardDefinition.Form.Parts.Count == 1 &&
                _propertyWizardDefinition.Form.Parts[0] is FormPart)
            {
                FormPart = (FormPart)_propertyWizardDefinition.Form.Parts[0];
                StateName = FormPart.StateName;
            }

            base.OnActivated();
        }

        /// <summary>Called when [finish].</summary>
        /// <param name="host">The host.</param>
        /// <returns>System.Boolean.</returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            // When the base finish step refuses, nothing is written to the definition.
            if (!base.OnFinish(host))
            {
                return false;
            }

            // Runs one activate/deactivate cycle on each of the state and rule pages if the user
            // never opened it, so both have gone through that cycle before GetErrorPage inspects
            // the pages.
            if (!_statePage.Activated)
            {
                _statePage.Activate();
                _statePage.Deactivate();
            }

            if (!_rulePage.Activated)
            {
                _rulePage.Activate();
                _rulePage.Deactivate();
            }

            // A null result means no page reported an error; otherwise the wizard navigates back
            // to the returned page.
            WizardPage errorPage = SourceCode.Workflow.Wizards.WizardHelper.GetErrorPage(Host, Pages);
            if (errorPage == null)
            {
                WizardData.ModifiedDate = DateTime.Now;
                // StateName is applied to a Clone of FormPart rather than to FormPart itself, and
                // that clone becomes the only part of the new Form field.
                var formPart = (FormPart)FormPart.Clone<FormPart>();
                formPart.StateName = StateName;
                WizardData.Form = new K2Field(new K2FieldPart[] { formPart });

                WizardHelper.SetContext(host.ServiceProvider, FormsContextEnum.Process, null);

                return true;
            }

            // Sends the user back to the page with the error and keeps the wizard open by
            // returning false.
            OnNavigateToPage(errorPage, Direction.Backward);
            return false;
        }

        /// <summary> Wizard InitializeTreePath Null or Count=0 </summary>
        public string[] InitialTreePath
        {
            get
            {
                if (_initialTreePath == null)
                {
                    // Computed on the first read through IFormsWizard.InitializeTreePath;
                    // assigning null through the setter makes the next read compute it again.
                    _initialTreePath = (this as IFormsWizard).InitializeTreePath();
                }

                return _initialTreePath;
            }

            set
            {
                _initialTreePath = value;
            }
        }

        /// <summary> Server Field from Wizard FormPart </summary>
        public FormsServerField FormsServerField
        {
            get
            {
                if (_formsServerField == null)
                {
                    // Reading this while FormPart is still unset calls InitializeFormsServerField
                    // on null, so FormPart must be assigned first.
                    _formsServerField = FormPart.InitializeFormsServerField();
                }

                return _formsServerField;
            }
        }

        /// <summary> Clear all State Config</summary>
        public void ClearStateConfiguration()
        {
            // Clears Folio and StartRule on the definition, not the wizard's own Folio property.
            _propertyWizardDefinition.Folio = null;
            _propertyWizardDefinition.StartRule = null;
        }
    }
}
