using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.Wizards.Forms.Controls;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
    /// <summary>
    /// Interaction logic for SelectFormStatePage.xaml
    /// </summary>
    public partial class SelectFormStatePage : ClientEventWizardPageBase
    {
        /// <summary>
        /// Set once the form-not-found message has been shown so it is not repeated; cleared on
        /// activation and refresh.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Result of the last form and state load; validation rejects the form while this is false.
        /// </summary>
        private bool _valid;
        internal bool Activated { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectFormStatePage"/> class.
        /// </summary>
        public SelectFormStatePage()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectFormStatePage"/> class.
        /// </summary>
        /// <param name="clientEventItem"></param>
        /// <param name="formsWizard"></param>
        internal SelectFormStatePage(ClientEventItem clientEventItem, IFormsWizard formsWizard)
            : base(clientEventItem, formsWizard)
        {
            this.InitializeComponent();
        }

        private void txtForm_FieldPartAdded(object sender, K2FieldPart part)
        {
            if (part is FormPart)
            {
                FormPart partSelected = (FormPart)part;
                this.FormsWizard.InitialTreePath = partSelected.TreePath;
                // Loading a new form decides validity and fills the state data before the state
                // control reloads.
                this._valid = this.FormsWizard.InitFormAndStates(partSelected);
                if (this.FormsWizard.ServerForm != null)
                {
                    this.StateControl.LoadData();
                    this.StateControl.IsEnabled = true;
                    this.btnRefresh.IsEnabled = true;
                }
                // A new form invalidates the earlier item reference choice, so the next page works
                // it out again from the form's views.
                this.ClientEventItem.UseItemReference = ItemReferenceUsage.Unknown;
            }
        }

        private void btnFormContext_Click(object sender, RoutedEventArgs e)
        {
            this.Wizard.Host.ServiceProvider.SetContext(FormsContextEnum.View, this.FormsWizard.InitializeTreePath(overwrite: false));
        }

        private void radDefaultVersion_Checked(object sender, RoutedEventArgs e)
        {
            this.radProcessVersion.IsChecked = false;
        }

        private void radProcessVersion_Checked(object sender, RoutedEventArgs e)
        {
            this.radDefaultVersion.IsChecked = false;
        }

        private void txtForm_TextChanged(object sender, TextChangedEventArgs e)
        {
            K2TextBox textBox = sender as K2TextBox;
            // Only a field emptied of all parts asks for confirmation; ordinary edits pass
            // through.
            if (textBox != null && textBox.K2Field.Parts.Count == 0)
            {
                this.btnRefresh.IsEnabled = false;
                if (ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle,
                                            ModalWindowIconTypes.Warning,
                                            Strings.strWarning,
                                            Strings.wrnChangeFormField,
                                            ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.OK)
                {
                    this.ClientEventItem.Form = this.txtForm.K2Field;
                }
                else
                {
                    // Cancel puts the stored form back into the text box.
                    this.txtForm.K2Field = this.ClientEventItem.Form;
                }
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Cleared so the form-not-found message can show again if the reload fails.
            this._isActive = false;
            // Assumes the field holds a FormPart as its first part; an empty field throws here.
            this._valid = this.FormsWizard.InitFormAndStates((FormPart)this.txtForm.K2Field.Parts[0]);
            if (this._valid)
            {
                this.Wizard.Host.HideK2Error(this.txtForm);
                this.StateControl.LoadData();
            }

            this.OnAfterPageDisplayed();
        }

        /// <summary>
        /// <para>
        /// Called by the framework when the Wizard Page is no longer displayed to the user.
        /// </para>
        /// <para>
        /// By default this method does nothing, but it can be overriden by IFormsWizard providers to implement any necessary
        /// cleanup routines.
        /// </para>
        /// </summary>
        /// <returns>Return true if the page should be deactivated, otherwise return false to prevent completion.</returns>
        protected override bool OnDeactivate()
        {
            this.Deactivate();
            return base.OnDeactivate();
        }

        /// <summary>
        /// <para>OnSetPluginContext is called to set the Host of the wizard.</para>
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            // An empty filter allows no field parts in the event name box, leaving it plain text.
            this.txtEventName.FieldPartFilter = new Type[] { };
            this.txtEventName.K2Field = new K2Field(new ValueTypePart(((ClientEventItem)this.DataObject).Event.Name));
            this.StateControl.txtCreateState.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
            this.txtForm.FieldPartFilter = new Type[] { typeof(FormPart) };
            this.StateControl.txtCreateState.K2Field = new K2Field(new ValueTypePart(SourceCode.Workflow.Wizards.Forms.Resources.Strings.stateWorkflowTask));
        }

        protected override void OnInitialize()
        {
            this.txtForm.K2Field = this.ClientEventItem.Form;

            base.OnInitialize();
        }

        protected override void OnAfterPageDisplayed()
        {
            // Skips both the message and the base call once the message has been shown.
            if (!this._isActive)
            {
                // A stored form that could not be loaded from the server is reported once per
                // activation or refresh.
                if (this.ClientEventItem.Form != null && this.FormsWizard.ServerForm == null)
                {
                    this._isActive = true;
                    ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Strings.strError, string.Format(Strings.errFormNotFound, ((K2FieldPart)this.ClientEventItem.Form).Text), ModalWindowButtonTypes.OK);
                }

                base.OnAfterPageDisplayed();
            }
        }

        /// <summary>
        /// <para>
        /// Called by the framework when the Wizard Page is displayed to the user.
        /// </para>
        /// <para>
        /// By default this method does nothing, but it can be overriden by IFormsWizard providers to implement any necessary
        /// initialization routines.
        /// </para>
        /// </summary>
        /// <returns>Return true if the page should be displayed, otherwise false to skip to the next page.</returns>
        protected override bool OnActivate()
        {
            this.Activate();
            return base.OnActivate();
        }

        /// <summary>
        /// <para>
        /// Called by the framework when the page is requested to validate data.
        /// </para>
        /// <para>
        /// By default this method returns true, but it can be overriden by IFormsWizard providers to implement any necessary
        /// validation routines.
        /// </para>
        /// </summary>
        /// <returns>Return false to prevent navigation or completion.</returns>
        protected override bool OnValidate()
        {
            bool valid = true;

            // The checks run in order and only the first failing one is shown on the form box.
            if (this.txtForm.IsEmpty)
            {
                this.Wizard.Host.ShowK2Error(this.txtForm, Strings.errPleaseSupplyValue);
                valid = false;
            }
            else if (!this._valid)
            {
                this.Wizard.Host.ShowK2Error(this.txtForm, string.Format(Strings.errFormNotFound, ((K2FieldPart)this.ClientEventItem.Form).Text));
                valid = false;
            }
            else if (!this.FormsWizard.CheckFormExist())
            {
                this.Wizard.Host.ShowK2Error(this.txtForm, string.Format(Strings.errFormNotExist, this.FormsWizard.ServerForm.Name));
                valid = false;
            }

            // State validation is done first so it runs even when the form check has already
            // failed.
            valid = this.StateControl.Validate() && valid;

            return base.OnValidate() && valid;
        }

        internal void Deactivate()
        {
            // Assumes the event name field converts to a single K2FieldPart.
            this.ClientEventItem.Event.Name = ((K2FieldPart)this.txtEventName.K2Field).DesignTimeValue;
            // Form and state are saved only when a server form was loaded; otherwise the stored
            // form is left as it was.
            if (this.ClientEventWizard.ServerForm != null)
            {
                this.ClientEventItem.Form = this.txtForm.K2Field;
                this.StateControl.SaveData();

                // Creates a missing state as a sub state of the base state; "_base" names the base
                // state itself and is never created.
                if (!this.ClientEventWizard.ServerForm.States.Contains(this.FormsWizard.StateName) && this.FormsWizard.StateName != "_base")
                {
                    this.ClientEventWizard.ServerForm.BaseState.CreateSubState(this.FormsWizard.StateName);
                }
            }
        }

        internal void Activate()
        {
            this._isActive = false;
            K2Field field = this.ClientEventItem.Form;
            if (field != null && field.Parts.Count == 1 && field.Parts[0] is FormPart)
            {
                FormPart part = (FormPart)field.Parts[0];
                this.txtForm.K2Field = this.ClientEventItem.Form;
                // An already loaded server form is kept as is, so _valid keeps its earlier value.
                if (this.FormsWizard.ServerForm == null)
                {
                    // Deliberate assignment: the load result is stored in _valid and also picks
                    // the branch.
                    if (this._valid = this.FormsWizard.InitFormAndStates(part))
                    {
                        this.StateControl.LoadData();
                        this.btnRefresh.IsEnabled = true;
                    }
                    else
                    {
                        this.StateControl.IsEnabled = false;
                    }
                }
            }
            else
            {
                this.StateControl.IsEnabled = false;
            }

            this.Wizard.Host.ServiceProvider.SetContext(FormsContextEnum.View, this.FormsWizard.InitializeTreePath(overwrite: false));
            this.Activated = true;
        }
    }
}
