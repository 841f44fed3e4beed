/*
 * Wizard page where the user picks a form and configures its state. Activation reads the
 * definition's form field and, when no server form is loaded yet, calls InitFormAndStates. The
 * result is kept in _valid, which validation later reports. Deactivation stores the form and
 * states back into the definition and adds the chosen state under the base state if it is missing.
 * The _isActive flag keeps the form-not-found message from repeating until Activate or Refresh
 * clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.K2.DesignSupport;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.Forms.Extensions;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
namespace SourceCode.Workflow.Wizards.Forms.Pages
{
    /// <summary>
    /// Interaction logic for FormStatePage.xaml
    /// </summary>
    public partial class FormStatePage : ProcessWizardPageBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new FormStatePage instance
        /// </summary>
        public FormStatePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new FormStatePage instance
        /// </summary>
        /// <param name="processPropertyWizardDefinition">The ProcessPropertyWizardDefinition element being edited</param>
        /// <param name="formsWizard">The FormsWizard loaded for configuring this process</param>
        internal FormStatePage(ProcessPropertyWizardDefinition processPropertyWizardDefinition, IFormsWizard formsWizard) : base(processPropertyWizardDefinition, formsWizard) { InitializeComponent(); }

        #endregion
        #region Fields

        /// <summary>
        /// Indicates whether the form-not-found message has already been shown
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Indicates whether the page validated
        /// </summary>
        private bool _valid;

        /// <summary>
        /// Indicates whether this instance has been activated
        /// </summary>
        internal bool Activated { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Deactivates the current step.
        /// </summary>
        internal void Deactivate()
        {
            // When no server form is loaded, neither the form nor the states are saved.
            if (ProcessWizard.ServerForm != null)
            {
                //Save to Page
                PropertyWizardDefinition.Form = txtForm.K2Field;
                StateControl.SaveData();
                if (!ProcessWizard.ServerForm.States.Contains(FormsWizard.StateName))
                {
                    // A state named "_base" is never created. Any other missing name is added
                    // under BaseState: for example, a missing "Approve" becomes
                    // BaseState.CreateSubState("Approve").
                    if (FormsWizard.StateName != "_base")
                        ProcessWizard.ServerForm.BaseState.CreateSubState(FormsWizard.StateName);
                }
            }
        }

        /// <summary>
        /// Activates the current step.
        /// </summary>
        internal void Activate()
        {
            // Clearing the flag lets OnAfterPageDisplayed warn again on this activation.
            _isActive = false;
            var formField = PropertyWizardDefinition.Form;
            // Only a field made of exactly one FormPart counts as a form. Any other field disables
            // the state control and refresh.
            if (formField != null && formField.Parts.Count == 1 && formField.Parts[0] is FormPart)
            {
                var formPart = (FormPart)formField.Parts[0];
                txtForm.K2Field = PropertyWizardDefinition.Form;
                // When a server form is already loaded, nothing is reloaded, and _valid and the
                // controls keep their current values.
                if (FormsWizard.ServerForm == null)
                {
                    // The assignment stores the load result in _valid, which OnValidate turns into
                    // the form-not-found error.
                    if ((_valid = (FormsWizard.InitFormAndStates(formPart))))
                    {
                        StateControl.LoadData();
                        btnRefresh.IsEnabled = true;
                    }
                    else
                    {
                        StateControl.IsEnabled = false;
                        btnRefresh.IsEnabled = false;
                    }
                }
            }
            else
            {
                StateControl.IsEnabled = false;
                btnRefresh.IsEnabled = false;
            }
            // The context is set on every activation, whichever branch ran, using
            // InitializeTreePath(false).
            Wizard.Host.ServiceProvider.SetContext(FormsContextEnum.AvailableFormInstance | FormsContextEnum.AvailableStateInstance, FormsWizard.InitializeTreePath(false));
            Activated = true;
        }

        #endregion

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            txtForm.ContextBrowserButton = btnFormContext;
            txtForm.AddContextService(Wizard);
            // The state-name box accepts only value-type parts, and the form box accepts only form
            // parts.
            StateControl.txtCreateState.FieldPartFilter = new[] { typeof(ValueTypePart) };
            txtForm.FieldPartFilter = new[] { typeof(FormPart) };
        }

        protected override void OnInitialize()
        {
            // The stored form is shown before the page is first activated.
            txtForm.K2Field = PropertyWizardDefinition.Form;

            base.OnInitialize();
        }

        protected override bool OnActivate()
        {
            Activate();
            return base.OnActivate();
        }

        protected override void OnAfterPageDisplayed()
        {
            // The flag gates both the message and the base call. After the message has been shown
            // once, later calls also skip base.OnAfterPageDisplayed until the flag is reset.
            if (!_isActive)
            {
                // The message appears when a form is recorded but no server form was loaded. The
                // form field is cast to K2FieldPart to get its text.
                if (PropertyWizardDefinition.Form != null && FormsWizard.ServerForm == null)
                {
                    _isActive = true;
                    WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, Strings.strError, string.Format(Strings.errFormNotFound, ((K2FieldPart)PropertyWizardDefinition.Form).Text), SourceCode.Framework.ModalWindowButtonTypes.OK);
                }
                base.OnAfterPageDisplayed();
            }
        }

        protected override bool OnDeactivate()
        {
            Deactivate();
            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            // The checks run in order: empty box, failed load, then form no longer existing. Only
            // the first failure is reported on the form box.
            bool result = true;
            if (txtForm.IsEmpty)
            {
                Wizard.Host.ShowK2Error(txtForm, Strings.errPleaseSupplyValue);
                result = false;
            }
            else if (!_valid)
            {
                Wizard.Host.ShowK2Error(txtForm, String.Format(Strings.errFormNotFound, ((K2FieldPart)PropertyWizardDefinition.Form).Text));
                result = false;
            }
            else if (!FormsWizard.CheckFormExist())
            {
                Wizard.Host.ShowK2Error(txtForm, String.Format(Strings.errFormNotExist, ProcessWizard.ServerForm.Name));
                result = false;
            }

            // The non-short-circuit & makes StateControl.Validate run and show its own errors even
            // when the form check already failed.
            result = (StateControl.Validate() & result);
            // base.OnValidate runs first on every call, even when result is already false.
            return (base.OnValidate() && result);
        }

        private void txtForm_FieldPartAdded(object sender, K2FieldPart part)
        {
            // Dropping a form part updates the initial tree path and reloads the form and states.
            // The state control and refresh are enabled only when a server form results.
            if (part is FormPart)
            {
                var formPart = (FormPart)part;
                FormsWizard.InitialTreePath = formPart.TreePath;
                _valid = FormsWizard.InitFormAndStates(formPart);
                if (FormsWizard.ServerForm != null)
                {
                    StateControl.LoadData();
                    StateControl.IsEnabled = true;
                    btnRefresh.IsEnabled = true;
                }
            }
        }

        private void btnFormContext_Click(object sender, RoutedEventArgs e)
        {
            Wizard.Host.ServiceProvider.SetContext(FormsContextEnum.AvailableFormInstance | FormsContextEnum.AvailableStateInstance, FormsWizard.InitializeTreePath(false));
        }

        private void txtForm_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is K2TextBox)
            {
                // Emptying the box asks for confirmation. OK stores the empty field in the
                // definition, and Cancel restores the previously stored form.
                if (((K2TextBox)sender).K2Field.Parts.Count == 0)
                {
                    btnRefresh.IsEnabled = false;
                    if (WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Framework.ModalWindowIconTypes.Warning, Strings.strWarning, Strings.wrnChangeFormField,
                        Framework.ModalWindowButtonTypes.OK, Framework.ModalWindowButtonTypes.Cancel) == Framework.ModalWindowButtonTypes.OK)
                        PropertyWizardDefinition.Form = txtForm.K2Field;
                    else
                        txtForm.K2Field = PropertyWizardDefinition.Form;
                }
                else
                    btnRefresh.IsEnabled = true;
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            _isActive = false;
            // Refresh reads Parts[0] as a FormPart; the button is enabled only while the box holds
            // parts. On success the error is cleared and the states reload.
            if (_valid = FormsWizard.InitFormAndStates((FormPart)txtForm.K2Field.Parts[0]))
            {
                Wizard.Host.HideK2Error(txtForm);
                StateControl.LoadData();
            }

            // Because _isActive was cleared, the not-found message can appear again when the
            // refresh left no server form loaded.
            OnAfterPageDisplayed();
        }
    }
}
