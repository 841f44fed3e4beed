/*
 * Adds a form-based start configuration to a process from the toolbox, using the same page
 * sequence as ProcessPropertyWizard. Each of the four initialization entry points runs its base
 * method and then InitializeWizard. InitializeWizard, when the parent is an authoring Process,
 * attaches a ProcessPropertyWizardDefinition to that process and builds the pages around it.
 * OnCanConfigureInstance refuses a process that already has one of a fixed list of items
 * registered. Activation loads the single stored form part. Finish either writes a clone of it
 * carrying the chosen state or returns to the first error page, and finish and cancel reset the
 * forms object browser to the process context.
 */
namespace SourceCode.Workflow.Wizards.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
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

    /// <summary> ProcessWizard Class </summary>
    [ConfigurationName("Forms Process Wizard")]
    [DisplayName("SourceCode.Workflow.Wizards.Forms.Resources.Strings", "ProcessWizardDisplayName", typeof(ProcessWizard))]
    [Description("SourceCode.Workflow.Wizards.Forms.Resources.Strings", "ProcessWizardDescription", typeof(ProcessWizard))]
    [ToolboxBitmap(typeof(ProcessWizard), "Resources.ProcessWizard.ico")]
    public sealed class ProcessWizard : Wizard, IFormsProcessWizard
    {
        #region Fields

        /// <summary>
        /// Set only by InitializeWizard from ProcessPropertyWizardDefinition.Add, not from the
        /// Definition assigned in the constructor; stays null when the parent is not an authoring
        /// Process.
        /// </summary>
        private ProcessPropertyWizardDefinition _propertyWizardDefinition;
        private StartProcessRulePage _rulePage;
        private ObservableCollection<StateModel> _states;
        private ObservableCollection<RuleModel> _rules;
        private HandlerItemCollection _actions;
        private ObservableCollection<MappingModel> _startParameters;

        private ViewSourceLookup _viewSourceLookup;
        private string[] _initialTreePath;
        /// <summary>
        /// Built from FormPart on the first read of FormsServerField and not rebuilt, so a FormPart
        /// assigned later does not change it.
        /// </summary>
        private FormsServerField _formsServerField;
        #endregion

        #region Properties
        /// <summary> Wizard Generic IWizardData </summary>
        public IWizardData WizardData
        {
            get
            {
                return _propertyWizardDefinition;
            }
        }

        /// <summary> Active FormPart for current Wizard Execution </summary>
        public FormPart FormPart { get; set; }

        /// <summary> Active state for current FormPart </summary>
        public string StateName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the versioning is latest.
        /// </summary>
        public bool IsLatest { get; set; }

        /// <summary>
        /// Gets or sets the server form.
        /// </summary>
        public Form ServerForm { get; set; }

        /// <summary>
        /// Gets the wizard States ObservableCollection
        /// </summary>
        public ObservableCollection<StateModel> States
        {
            get
            {
                if (_states == null)
                {
                    // Created on first read and returned as the same instance afterwards, so all
                    // pages bound to it share one collection.
                    _states = new ObservableCollection<StateModel>();
                }

                return _states;
            }
        }

        /// <summary>
        /// Gets the wizard Rules ObservableCollection
        /// </summary>
        public ObservableCollection<RuleModel> Rules
        {
            get
            {
                if (_rules == null)
                {
                    // Same lazy single-instance pattern as States.
                    _rules = new ObservableCollection<RuleModel>();
                }

                return _rules;
            }
        }

        /// <summary> Wizard Actions ObservableCollection </summary>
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

        /// <summary> Currently Selected Action </summary>
        public ActionModel Action { get; set; }

        /// <summary>
        /// Gets the rule parameters.
        /// </summary>
        /// <value>
        /// The rule parameters.
        /// </value>
        public ObservableCollection<MappingModel> ActionParameters
        {
            get
            {
                if (_startParameters == null)
                {
                    // Lazily created single instance backing ActionParameters.
                    _startParameters = new ObservableCollection<MappingModel>();
                }

                return _startParameters;
            }
        }

        /// <summary> Wizard Forms Mapping object </summary>
        public Mapping Folio { get; set; }

        /// <summary> Wizard ViewSourceLookup </summary>
        public ViewSourceLookup ViewSourceLookup
        {
            get
            {
                if (_viewSourceLookup == null)
                {
                    // Created with this wizard on first read and cached for the wizard's lifetime.
                    _viewSourceLookup = new ViewSourceLookup(this);
                }

                return _viewSourceLookup;
            }
        }
        #endregion

        /// <summary> ProcessWizard </summary>
        public ProcessWizard()
        {
            // The base Definition is a ProcessWizardDefinition; the pages instead work on the
            // definition that InitializeWizard adds to the process.
            Definition = new ProcessWizardDefinition();
        }

        /// <summary>
        /// Initializes for delayed execution.
        /// </summary>
        /// <param name="e">The <see cref="WizardInitializeArgs"/> instance containing the event data.</param>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            // Every initialization path runs its base step first and then the shared
            // InitializeWizard, so the page list is built the same way however the wizard is
            // started.
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializes for new execution.
        /// </summary>
        /// <param name="e">The <see cref="WizardInitializeArgs"/> instance containing the event data.</param>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            // Same base-then-pages order as the delayed-execution path.
            base.InitializeForNewExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializes for new delayed execution.
        /// </summary>
        /// <param name="e">The <see cref="WizardInitializeArgs"/> instance containing the event data.</param>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            // Same base-then-pages order as the delayed-execution path.
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializes for re-execution.
        /// </summary>
        /// <param name="e">The <see cref="WizardInitializeArgs"/> instance containing the event data.</param>
        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            // Same base-then-pages order as the delayed-execution path.
            base.InitializeForReExecution(e);
            InitializeWizard(e);
        }

        /// <summary> Wizards With OnCanConfigureInstance Check </summary>
        protected override bool OnCanConfigureInstance(object parent)
        {
            // Comma-separated list of entries that block this wizard; the first entry matches the
            // ConfigurationName of ProcessPropertyWizard. Splitting on commas gives four entries,
            // with no trimming.
            const string processWizardsDenied = "Forms Process Property Wizard,InfoPath Process Property Wizard,B8826726-A777-4272-B3F2-7DCBD461B693,BBEB0643-3CEF-4f3b-BF99-AB6FCE83343F";
            Process process = null;
            // A Process parent is used directly and an Activity parent is mapped to its Process; a
            // null or any other parent skips the check and the method returns true.
            if (parent is Process)
            {
                process = parent as Process;
            }

            if (parent is Activity)
            {
                process = (parent as Activity).Process;
            }

            if (process != null)
            {
                // The list is filled from the constant only on the first call that reaches a
                // process; later calls on this instance reuse it.
                if (wizardsDenied.Count.Equals(0))
                {
                    wizardsDenied.AddRange(processWizardsDenied.Split(new char[] { ',' }));
                }

                // When any of the listed items is already registered on the process, the wizard
                // cannot be configured on it.
                if (SourceCode.Workflow.Wizards.WizardHelper.RegisteredItemExists(process, wizardsDenied))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Per-instance cache of the split list, filled lazily by OnCanConfigureInstance.
        /// </summary>
        private List<string> wizardsDenied = new List<string>();

        /// <summary>
        /// Wizard OnCancel Handler
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns>System.Boolean.</returns>
        protected override bool OnCancel(IWizardHostService host)
        {
            // Resets the forms tree to the process context with no path, so SetContext keeps the
            // current selection and re-selects it only when the context differed.
            WizardHelper.SetContext(host.ServiceProvider, FormsContextEnum.Process, null);

            return base.OnCancel(host);
        }

        /// <summary>
        /// Wizard OnActivated Handler
        /// </summary>
        protected override void OnActivated()
        {
            // FormPart and StateName are loaded only when the stored form has exactly one part and
            // that part is a FormPart; otherwise they keep their previous values.
            if (_propertyWizardDefinition.Form != null &&
                _propertyWizardDefinition.Form.Parts.Count == 1 &&
                _propertyWizardDefinition.Form.Parts[0] is FormPart)
            {
                FormPart = (FormPart)_propertyWizardDefinition.Form.Parts[0];
                StateName = FormPart.StateName;
            }

            base.OnActivated();
        }

        /// <summary>
        /// Wizard OnFinish Handler
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns>System.Boolean.</returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            // When the base finish step refuses, nothing is written to the definition.
            if (!base.OnFinish(host))
            {
                return false;
            }

            // A null result means no page reported an error; otherwise the wizard navigates back
            // to the returned page.
            WizardPage errorPage = SourceCode.Workflow.Wizards.WizardHelper.GetErrorPage(Host, Pages);
            if (errorPage == null)
            {
                WizardData.ModifiedDate = DateTime.Now;
                // StateName goes onto a Clone of FormPart rather than onto FormPart itself, and
                // the clone becomes the only part of the new Form field.
                var formPart = (FormPart)FormPart.Clone<FormPart>();
                formPart.StateName = StateName;
                WizardData.Form = new K2Field(new K2FieldPart[] { formPart });

                WizardHelper.SetContext(host.ServiceProvider, FormsContextEnum.Process, null);

                return true;
            }

            // Returns the user to the page with the error and keeps the wizard open by returning
            // false.
            OnNavigateToPage(errorPage, Direction.Backward);
            return false;
        }

        /// <summary>Initializes the wizard.</summary>
        /// <param name="e">The e.</param>
        private void InitializeWizard(WizardInitializeArgs e)
        {
            // Only an authoring Process parent gets a definition and pages; Add is called directly
            // here, not the Get-or-Add helper in WizardHelper.
            if (e.Parent != null && e.Parent is Authoring.Process)
            {
                var process = e.Parent as Authoring.Process;
                _propertyWizardDefinition = ProcessPropertyWizardDefinition.Add(process);

                // The welcome page gets a help index; the rest of the sequence matches
                // ProcessPropertyWizard.
                Pages.Add(new Pages.WelcomePage() { PageHelpIndex = "01006" });
                Pages.Add(new FormStatePage(_propertyWizardDefinition, this));
                Pages.Add(_rulePage = new StartProcessRulePage(_propertyWizardDefinition, this));
                Pages.Add(new Pages.ProcessItemReferencesPage(_propertyWizardDefinition, this));
                Pages.Add(new Pages.DataBindingsPage(_propertyWizardDefinition, this));
                Pages.Add(new Pages.FinishPage());
            }
        }

        #region Interface IFormsWizard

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

        /// <summary>Gets the host for wizard.</summary>
        SourceCode.Framework.IWizardHostService SourceCode.Workflow.Wizards.Forms.Interfaces.IFormsWizard.Host
        {
            get
            {
                return this.Host;
            }
        }

        #endregion
    }
}
