/*
 * Picks the form state that a client event uses when the wizard page loads. It either ticks the
 * existing-state option and selects that state in the combo, or ticks the create-state option,
 * sometimes with the name already filled in. A stored state Guid wins when the server form still
 * has that state. Failing that, the wizard's state name is looked up by name, and with no name
 * either, the default workflow task state from resources is preferred. The page is marked
 * configured when a stored Guid or a given name settles the choice, but not in the all-empty case.
 * The base LoadData runs after these controls are set.
 */
using System;

using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    public class ClientStateControl : StateControl
    {
        public ClientStateControl()
            : base()
        {
            // The make-default option is disabled and its panel collapsed, so this page never
            // offers it.
            chkMakeDefault.IsEnabled = false;
            pnlMakeDefault.Visibility = System.Windows.Visibility.Collapsed;
        }

        #region overrides

        internal override void LoadData()
        {
            IWizardData data = FormsWizard.WizardData;

            String stateName = FormsWizard.StateName;
            Guid stateID = data.StateID;

            // No saved state Guid, so the wizard's state name decides, and with no name either,
            // the default task state does.
            if (data.StateID == Guid.Empty)
            {
                if (String.IsNullOrEmpty(stateName))
                {
                    // With nothing to go on, the existing-state option is chosen only if the form
                    // already has a state with the default task resource name; the page stays
                    // unconfigured either way.
                    if (FormsWizard.ServerForm.States.Contains(Resources.Strings.stateWorkflowTask))
                    {
                        State state = FormsWizard.ServerForm.States[Resources.Strings.stateWorkflowTask];
                        cboExistingState.SelectedValue = state.Guid;
                        radExistingState.IsChecked = true;
                    }
                    else
                    {
                        // Index 0 keeps the combo showing a value even though the create option is
                        // the one ticked.
                        cboExistingState.SelectedIndex = 0;
                        radCreateState.IsChecked = true;
                    }
                }
                else
                {
                    if (FormsWizard.ServerForm.States.Contains(stateName))
                    {
                        State state = FormsWizard.ServerForm.States[stateName];
                        cboExistingState.SelectedValue = state.Guid;
                        radExistingState.IsChecked = true;
                    }
                    else
                    {
                        cboExistingState.SelectedIndex = 0;
                        txtCreateState.K2Field = new K2Field(new ValueTypePart(stateName));
                        radCreateState.IsChecked = true;
                    }
                    // A given name counts as a complete choice, whether it matched an existing
                    // state or will be used to create one.
                    IsConfigured = true;
                }
            }
            else if (FormsWizard.ServerForm.States.Contains(stateID))
            {
                State existingState = FormsWizard.ServerForm.States[stateID];
                cboExistingState.SelectedValue = stateID;
                radExistingState.IsChecked = true;
                IsConfigured = true;
            }
            else if (String.IsNullOrEmpty(stateName))
            {
                cboExistingState.SelectedIndex = 0;
                radCreateState.IsChecked = true;
            }
            else
            {
                // The saved Guid is no longer on the form, so the name decides, the same way as in
                // the Guid-less branch above.
                if (FormsWizard.ServerForm.States.Contains(stateName))
                {
                    State state = FormsWizard.ServerForm.States[stateName];
                    cboExistingState.SelectedValue = state.Guid;
                    radExistingState.IsChecked = true;
                }
                else
                {
                    cboExistingState.SelectedIndex = 0;
                    txtCreateState.K2Field = new K2Field(new ValueTypePart(stateName));
                    radCreateState.IsChecked = true;
                }
                IsConfigured = true;
            }

            base.LoadData();
        }

        #endregion

    }
}
