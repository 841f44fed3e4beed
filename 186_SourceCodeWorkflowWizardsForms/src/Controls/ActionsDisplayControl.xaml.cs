/*
 * Lets the user choose how workflow actions reach a form after submit: a workflow strip at a
 * chosen position, followed by a message, a rule call or navigation to a URL; an existing control
 * that receives the actions; or a rule configured later. LoadData fills the radio buttons and
 * fields once from the wizard data, overriding them with the properties or result mappings of the
 * action being edited. SaveData writes the chosen option back and clears the fields that belong to
 * the other options. Validate checks that the active choice has a value. The Checked handlers keep
 * choices exclusive, toggle the host wizard's rule pages, and may ask once for confirmation before
 * leaving a previous choice, tracked by _lastSelectedOption and _warningShown.
 */
namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    using System;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.Forms;
    using SourceCode.Workflow.Design.Forms.Enums;
    using SourceCode.Workflow.Design.Forms.FieldParts;
    using SourceCode.Workflow.Design.Forms.Interfaces;
    using SourceCode.Workflow.Plugins.Forms.Environment;
    using SourceCode.Workflow.VisualDesigners.WizardHost;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.Wizards.Forms.Interfaces;

    public partial class ActionsDisplayControl : BaseControl
    {
        /// <summary>
        /// Option that was loaded or last saved. The Checked handlers compare against it to decide
        /// whether switching needs a warning; the default branch of LoadData leaves it unchanged.
        /// </summary>
        ActionDisplayOptions _lastSelectedOption;
        /// <summary>
        /// Set once the user confirms a warning, so later switches on this visit don't ask again;
        /// LoadData and SaveData reset it.
        /// </summary>
        private bool _warningShown;
        public ActionsDisplayControl()
        {
            InitializeComponent();
        }

        internal override void LoadData()
        {
            // The base SaveData sets IsConfigured, so controls are filled from wizard data only
            // until the page is first saved; after that they keep the user's current state.
            if (!IsConfigured)
            {
                IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;
                IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;
                // Initializes the wizard's after-submit rules, given the UIDs of the load and
                // submit rules, before the combo boxes get their default first entry.
                WizardExtensions.Init(wizard.AfterSubmitRules, FormsWizard, new string[] { data.LoadRule.UID, data.SubmitRule.UID });
                cboCallRule.SelectedIndex = 0;
                cboWorkflowView.SelectedIndex = 0;
                // Start from the saved wizard data; the edited action below may override these
                // values.
                WorkflowStripPosition? pos = data.WorkflowStripLocation;
                K2Field show = data.WorkflowMessage;
                Guid id = data.WorkflowAfterSubmitID;
                K2Field navigate = data.WorkflowNavigateUrl;
                K2Field control = data.WorkflowActionsControl;
                // Only a non-latest wizard whose load action wraps a Forms eventing Action
                // re-reads its settings from that action; otherwise the wizard data values stand.
                if (wizard.IsLatest == false && wizard.LoadAction != null && wizard.LoadAction.InnerItem != null && wizard.LoadAction.InnerItem is SourceCode.Forms.Authoring.Eventing.Action)
                {
                    // We are editing so we need to load the current options.....
                    SourceCode.Forms.Authoring.Eventing.Action action = (SourceCode.Forms.Authoring.Eventing.Action)wizard.LoadAction.InnerItem;
                    // A strip location property means the strip option, so the control is dropped.
                    // Of message, after-submit ID and URL, the first one present (in that order)
                    // is kept and the other two cleared; if none is present they keep their wizard
                    // data values.
                    if (action.Properties.Contains("WorkflowStripLocation"))
                    {
                        // Enum.Parse throws if the stored text is neither a member name nor a
                        // number.
                        pos = (WorkflowStripPosition)System.Enum.Parse(typeof(WorkflowStripPosition), action.Properties["WorkflowStripLocation"]);
                        control = null;
                        if (action.Properties.Contains("WFMessage"))
                        {
                            show = new K2Field(new ValueTypePart(action.Properties["WFMessage"]));
                            id = Guid.Empty;
                            navigate = null;
                        }
                        else if (action.Properties.Contains("WFAfterSubmitEventID"))
                        {
                            id = new Guid(action.Properties["WFAfterSubmitEventID"]);
                            show = null;
                            navigate = null;
                        }
                        else if (action.Properties.Contains("WFNavigateURL"))
                        {
                            navigate = new K2Field(new ValueTypePart(action.Properties["WFNavigateURL"]));
                            show = null;
                            id = Guid.Empty;
                        }

                    }
                    else
                    {
                        // Without a strip location, the first result mapped from the
                        // "getworkflowactions" source (case-insensitive) marks the
                        // existing-control option.
                        SourceCode.Forms.Authoring.Eventing.Mapping foundMapping = null;
                        foreach (SourceCode.Forms.Authoring.Eventing.Mapping mapping in action.Results)
                        {
                            if ("getworkflowactions".Equals(mapping.SourceID, System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                foundMapping = mapping;
                                break;
                            }
                        }

                        // With no such mapping all values stay as read from the wizard data.
                        if (foundMapping != null)
                        {
                            // The mapping's target becomes the control field and every strip
                            // setting is cleared, so the control branch below is taken.
                            control = WizardExtensions.TargetToK2Field(foundMapping, wizard.ServerForm, wizard.ViewSourceLookup);
                            pos = null;
                            show = null;
                            id = Guid.Empty;
                            navigate = null;
                        }
                    }
                }

                // Now we have gotten all the current settings, Lets configure the screen
                if (pos != null)
                {
                    // Priority is strip position, then existing control, then ConfigureOwnRule,
                    // then the default. For example, a position of Top with a message checks the
                    // strip and message radios and shows that text.
                    radWorkflowView.IsChecked = true;
                    radConfigureLater.IsChecked = false;
                    radExistingControl.IsChecked = false;
                    _lastSelectedOption = ActionDisplayOptions.Workflow;
                    cboWorkflowView.SelectedValue = pos;
                    // The follow-up is the first non-empty of message, rule ID and URL; if all are
                    // empty, none of the three follow-up radios is checked here.
                    if (show != null)
                    {
                        radShowMessage.IsChecked = true;
                        txtShowMessage.K2Field = show;
                    }
                    else if (id != System.Guid.Empty)
                    {
                        radCallRule.IsChecked = true;
                        cboCallRule.SelectedValue = id;
                    }
                    else if (navigate != null)
                    {
                        radNavigateTo.IsChecked = true;
                        txtNavigateTo.K2Field = navigate;
                    }
                }
                else if (control != null)
                {
                    radExistingControl.IsChecked = true;
                    radConfigureLater.IsChecked = false;
                    radWorkflowView.IsChecked = false;
                    radShowMessage.IsChecked = false;
                    _lastSelectedOption = ActionDisplayOptions.Existing;
                    txtControl.K2Field = control;
                }
                else if (data.ConfigureOwnRule)
                {
                    radConfigureLater.IsChecked = true;
                    radExistingControl.IsChecked = false;
                    radWorkflowView.IsChecked = false;
                    radShowMessage.IsChecked = false;
                    _lastSelectedOption = ActionDisplayOptions.Later;
                }
                else
                {
                    // Nothing stored: a new configuration defaults to the strip with a message.
                    radConfigureLater.IsChecked = false;
                    radExistingControl.IsChecked = false;
                    radWorkflowView.IsChecked = true;
                    radShowMessage.IsChecked = true;
                }

                // The message box gets "Task Completed" whenever it is empty, even under another
                // option, so choosing the message later starts with text.
                if (txtShowMessage.IsEmpty)
                {
                    txtShowMessage.K2Field = new K2Field(new ValueTypePart("Task Completed"));
                }

                // Restricts the control picker to control field parts.
                txtControl.FieldPartFilter = new System.Type[] { typeof(ControlPart) };
                WizardHelper.SetContext(FormsWizard.Host.ServiceProvider, FormsContextEnum.EventActionsControl, FormsWizard.InitialTreePath);
                // A fresh load may warn again.
                _warningShown = false;
            }

            // The base call sets IsActive, which Validate relies on.
            base.LoadData();
        }

        internal override void SaveData()
        {
            IClientEventWizardData important = (IClientEventWizardData)FormsWizard.WizardData;
            // Each branch clears the fields of the other options, so the wizard data holds only
            // one display option.
            if (radWorkflowView.IsChecked.Value)
            {
                // The ConfigureOwnRule flag is dropped because the strip handles the actions
                // itself.
                important.WorkflowStripLocation = (WorkflowStripPosition)cboWorkflowView.SelectedValue;
                important.ConfigureOwnRule = false;
                if (radShowMessage.IsChecked.Value)
                {
                    important.WorkflowMessage = txtShowMessage.K2Field;
                    important.WorkflowAfterSubmitID = Guid.Empty;
                    important.WorkflowNavigateUrl = null;
                    important.WorkflowActionsControl = null;
                }
                else if (radCallRule.IsChecked.Value)
                {
                    important.WorkflowAfterSubmitID = (Guid)cboCallRule.SelectedValue;
                    important.WorkflowMessage = null;
                    important.WorkflowNavigateUrl = null;
                }
                else
                {
                    important.WorkflowNavigateUrl = txtNavigateTo.K2Field;
                    important.WorkflowMessage = null;
                    important.WorkflowAfterSubmitID = Guid.Empty;
                }

                // Clears the existing-control field for every strip choice, emptying its parts
                // before dropping the reference.
                if (important.WorkflowActionsControl != null)
                {
                    important.WorkflowActionsControl.Parts.Clear();
                    important.WorkflowActionsControl = null;
                }

                // The strip option empties the submit rule's identifiers and action ID but keeps
                // its Action object, while Configure later removes the Action entirely.
                important.SubmitRule.RuleID = System.Guid.Empty;
                important.SubmitRule.InstanceID = System.Guid.Empty;
                important.SubmitRule.SubformID = System.Guid.Empty;
                important.SubmitRule.Action.ActionID = System.Guid.Empty;
                _lastSelectedOption = ActionDisplayOptions.Workflow;
            }
            else if (radExistingControl.IsChecked.Value)
            {
                // The existing-control option leaves the submit rule untouched.
                important.WorkflowActionsControl = txtControl.K2Field;
                important.WorkflowStripLocation = null;
                important.WorkflowMessage = null;
                important.WorkflowAfterSubmitID = Guid.Empty;
                important.WorkflowNavigateUrl = null;
                important.ConfigureOwnRule = false;
                _lastSelectedOption = ActionDisplayOptions.Existing;
            }
            else if (radConfigureLater.IsChecked.Value)
            {
                // Configure later clears every display setting and sets ConfigureOwnRule, which
                // LoadData reads back as the Later option.
                important.WorkflowActionsControl = null;
                important.WorkflowStripLocation = null;
                important.WorkflowMessage = null;
                important.WorkflowAfterSubmitID = Guid.Empty;
                important.WorkflowNavigateUrl = null;
                important.SubmitRule.RuleID = System.Guid.Empty;
                important.SubmitRule.InstanceID = System.Guid.Empty;
                important.SubmitRule.SubformID = System.Guid.Empty;
                important.SubmitRule.Action = null;
                important.ConfigureOwnRule = true;
                _lastSelectedOption = ActionDisplayOptions.Later;
            }

            // If no radio is checked, the data is left unchanged, but the page is still marked
            // configured.
            _warningShown = false;
            base.SaveData();
        }

        internal override bool Validate()
        {
            bool retVal = true;

            // A page never shown has empty controls, so LoadData first fills them from the wizard
            // data and the stored configuration is the one checked.
            if (!IsActive)
            {
                LoadData();
            }

            // Only the input of the active choice is checked; Configure later always passes.
            if (radExistingControl.IsChecked.Value == true)
            {
                if (txtControl.IsEmpty == true)
                {
                    FormsWizard.Host.ShowK2Error(this.txtControl, Wizards.Forms.Resources.Strings.errPleaseSupplyValue);
                    retVal = false;
                }
            }
            else if (radWorkflowView.IsChecked.Value == true)
            {
                if (radShowMessage.IsChecked.Value == true)
                {
                    if (txtShowMessage.IsEmpty == true)
                    {
                        FormsWizard.Host.ShowK2Error(this.txtShowMessage, Wizards.Forms.Resources.Strings.errPleaseSupplyValue);
                        retVal = false;
                    }
                }
                else if (radNavigateTo.IsChecked.Value == true)
                {
                    if (txtNavigateTo.IsEmpty == true)
                    {
                        FormsWizard.Host.ShowK2Error(this.txtNavigateTo, Wizards.Forms.Resources.Strings.errPleaseSupplyValue);
                        retVal = false;
                    }
                }
                else if (radCallRule.IsChecked.Value == true)
                {
                    // An index of -1 means no rule is selected.
                    if (cboCallRule.SelectedIndex == -1)
                    {
                        FormsWizard.Host.ShowK2Error(this.cboCallRule, Wizards.Forms.Resources.Strings.errPleaseSupplyValue);
                        retVal = false;
                    }
                }
            }

            return retVal;
        }

        private void btnRefresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;
            // Reloads the server form, then recreates the wizard's state as a substate of the base
            // state if the reloaded form lacks it; "_base" names the base itself and is skipped.
            WizardExtensions.RefreshForm(FormsWizard);
            if (FormsWizard.ServerForm.States.Contains(FormsWizard.StateName) == false && FormsWizard.StateName != "_base")
            {
                FormsWizard.ServerForm.BaseState.CreateSubState(FormsWizard.StateName);
            }

            // Rebuilds the rule list after the refresh, then restores the saved after-submit rule
            // or falls back to the first entry.
            WizardExtensions.Init(wizard.AfterSubmitRules, FormsWizard, new string[] { data.LoadRule.UID, data.SubmitRule.UID });
            if (data.WorkflowAfterSubmitID == System.Guid.Empty)
            {
                cboCallRule.SelectedIndex = 0;
            }
            else
            {
                cboCallRule.SelectedValue = data.WorkflowAfterSubmitID;
            }
        }

        private void btnControlContext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sets the same tree context that LoadData sets when the page is loaded.
            WizardHelper.SetContext(FormsWizard.Host.ServiceProvider, FormsContextEnum.EventActionsControl, FormsWizard.InitialTreePath);
        }

        private void radWorkflowView_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;
            ModalWindowButtonTypes? choice = null;

            // Warns only when leaving the existing-control option and no warning has been
            // confirmed yet.
            if (_warningShown == false && _lastSelectedOption == ActionDisplayOptions.Existing)
            {
                choice = VisualDesigners.WizardHost.ModalWindow.ShowMessage(FormsWizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Wizards.Forms.Resources.Strings.strWarning, Wizards.Forms.Resources.Strings.wrnChangeActionsDisplay, new ModalWindowButtonTypes[]{ ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No});
            }

            // With no warning (choice null) or Yes, the strip is applied: the other top-level
            // radios are cleared, the message follow-up is chosen, the set-rule page is hidden and
            // the rule-parameters page is shown.
            if (choice == null || choice == ModalWindowButtonTypes.Yes)
            {
                radConfigureLater.IsChecked = false;
                radExistingControl.IsChecked = false;
                radShowMessage.IsChecked = true;
                ((IFormsClientEventWizard)FormsWizard.Host.CurrentWizard).IsSetRulePageVisible = false;
                ((IFormsClientEventWizard)FormsWizard.Host.CurrentWizard).IsSetRuleParametersPageVisible = true;
                // Only a real confirmation suppresses later warnings; switching without a warning
                // leaves the flag unset.
                if (choice != null)
                {
                    _warningShown = true;
                }
            }
            else if (choice == ModalWindowButtonTypes.No)
            {
                // On No the strip choice is reverted.
                radWorkflowView.IsChecked = false;
            }
        }

        private void radExistingControl_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;
            // Choosing a control never warns and shows both rule pages.
            radConfigureLater.IsChecked = false;
            radWorkflowView.IsChecked = false;
            ((IFormsClientEventWizard)FormsWizard.Host.CurrentWizard).IsSetRulePageVisible = true;
            ((IFormsClientEventWizard)FormsWizard.Host.CurrentWizard).IsSetRuleParametersPageVisible = true;
        }

        private void radConfigureLater_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;
            ModalWindowButtonTypes? choice = null;
            // Leaving either the existing-control or the strip option asks for confirmation unless
            // one was already given.
            if (_warningShown == false)
            {
                if (_lastSelectedOption == ActionDisplayOptions.Existing || _lastSelectedOption == ActionDisplayOptions.Workflow)
                {
                    choice = VisualDesigners.WizardHost.ModalWindow.ShowMessage(FormsWizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Wizards.Forms.Resources.Strings.strWarning, Wizards.Forms.Resources.Strings.wrnChangeActionsDisplay, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No});
                }
            }

            if (choice == null || choice == ModalWindowButtonTypes.Yes)
            {
                // Configure later hides both rule pages.
                radWorkflowView.IsChecked = false;
                radExistingControl.IsChecked = false;
                ((IFormsClientEventWizard)FormsWizard.Host.CurrentWizard).IsSetRulePageVisible = false;
                ((IFormsClientEventWizard)FormsWizard.Host.CurrentWizard).IsSetRuleParametersPageVisible = false;
                if (choice != null)
                {
                    _warningShown = true;
                }
            }
            else if (choice == ModalWindowButtonTypes.No)
            {
                // On No the Configure later choice is reverted.
                radConfigureLater.IsChecked = false;
            }
        }

        private void radShowMessage_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The three follow-up radios are kept mutually exclusive by hand in each Checked
            // handler.
            radCallRule.IsChecked = false;
            radNavigateTo.IsChecked = false;
        }

        private void radCallRule_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            radNavigateTo.IsChecked = false;
            radShowMessage.IsChecked = false;
        }

        private void radNavigateTo_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            radCallRule.IsChecked = false;
            radShowMessage.IsChecked = false;
        }

        private void radWorkflowView_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Leaving the strip option clears all three follow-ups so none stays selected.
            radCallRule.IsChecked = false;
            radShowMessage.IsChecked = false;
            radNavigateTo.IsChecked = false;
        }

        private void txtNavigateTo_FieldPartAdded(object sender, SourceCode.Workflow.Authoring.K2FieldPart part)
        {
        }

        private void txtShowMessage_FieldPartAdded(object sender, SourceCode.Workflow.Authoring.K2FieldPart part)
        {
        }

        private void btnShowMessageContext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void btnNavigateToContext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void Filter(object sender, System.Windows.Data.FilterEventArgs e)
        {
        }

        private bool txtNavigateTo_AddingFieldPart(object sender, SourceCode.Workflow.Authoring.K2FieldPart part)
        {
            // Returns true only for a FormPart, so the navigate field takes form parts and rejects
            // all other part types.
            bool retVal = false;
            if (part is FormPart)
            {
                retVal = true;
            }

            return retVal;
        }
    }
}
