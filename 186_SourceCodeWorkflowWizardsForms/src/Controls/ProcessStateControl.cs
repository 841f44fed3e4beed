/*
 * Lets the user either pick an existing form state or type the name of a new one, and choose
 * whether that state becomes the default. LoadData restores the choice by trying
 * WizardData.StateID first and then the wizard's StateName, where "_base" resolves to the state
 * flagged IsBase. Any name it cannot find is placed in the create-state field. SelectionChanged
 * keeps the make-default checkbox in line with the selected existing state. SaveData stores
 * MakeDefaultState only when that panel is enabled.
 */
using System;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.Forms.ViewModels;
using SourceCode.Workflow.Design.Forms;

using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Forms.Management;
using System.Windows;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    public class ProcessStateControl : StateControl
    {
        protected override void SelectionChanged()
        {
            // IsChecked is nullable, so both HasValue and Value are tested. Nothing changes while
            // "create state" is chosen.
            if (this.radExistingState.IsChecked.HasValue &&
                this.radExistingState.IsChecked.Value)
            {
                var state = this.cboExistingState.SelectedItem as StateModel;
                if (state != null)
                {
                    this.chkMakeDefault.IsChecked = state.IsDefault;
                    // Example: picking a state that is already the default checks the box and
                    // disables the panel. SaveData then stores false, because the panel is
                    // disabled.
                    this.pnlMakeDefault.IsEnabled = state.IsDefault == false;
                }
            }
            base.SelectionChanged();
        }

        internal override void SaveData()
        {
            var wData = FormsWizard.WizardData as Design.Forms.Interfaces.IProcessWizardData;
            // This is true only if the panel is enabled and the box is definitely checked. A null
            // IsChecked counts as false.
            wData.MakeDefaultState = this.pnlMakeDefault.IsEnabled && (this.chkMakeDefault.IsChecked == true);            
            base.SaveData();
        }

        internal override void LoadData()
        {
            var wData = FormsWizard.WizardData as Design.Forms.Interfaces.IProcessWizardData;
            var stateName = FormsWizard.StateName;
            var stateId = FormsWizard.WizardData.StateID;

            // Without a stored state ID, the state can only be found by name.
            if (FormsWizard.WizardData.StateID == Guid.Empty)
            {
                // With neither an ID nor a name there is nothing to restore, so the first existing
                // state is preselected and left unconfigured.
                if (String.IsNullOrEmpty(stateName))
                {
                    this.cboExistingState.SelectedIndex = 0;
                    this.chkMakeDefault.IsChecked = false;
                    this.pnlMakeDefault.IsEnabled = true;
                }
                else
                {
                    // "_base" does not go through the name lookup. It is resolved by searching for
                    // the state flagged IsBase.
                    if (FormsWizard.ServerForm.States.Contains(stateName) || FormsWizard.StateName == "_base")
                    {
                        State state = null;
                        if (FormsWizard.StateName == "_base")
                        {
                            foreach (State s in FormsWizard.ServerForm.States)
                            {
                                if (s.IsBase)
                                {
                                    state = s;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            state = FormsWizard.ServerForm.States[stateName];
                        }
                        this.cboExistingState.SelectedValue = state.Guid;

                        this.radExistingState.IsChecked = true;
                        this.chkMakeDefault.IsChecked = wData.MakeDefaultState;
                        this.pnlMakeDefault.IsEnabled = state.IsDefault == false;
                        IsConfigured = true;
                    }
                    else
                    {
                        this.cboExistingState.SelectedIndex = 0;

                        // An unknown name is treated as a new state, placed in the create field as
                        // a single value part.
                        this.txtCreateState.K2Field = new Authoring.K2Field(new Authoring.K2FieldPart[] { new Design.ValueTypePart(stateName) });
                        this.radCreateState.IsChecked = true;
                        this.chkMakeDefault.IsChecked = wData.MakeDefaultState;
                        this.pnlMakeDefault.IsEnabled = true;
                    }
                    IsConfigured = true;
                }
            }
            else
            {
                // The stored ID takes priority. The name is used only when the form has no state
                // with that ID.
                if (FormsWizard.ServerForm.States.Contains(stateId))
                {
                    var state = FormsWizard.ServerForm.States[stateId];
                    this.cboExistingState.SelectedValue = stateId;

                    this.radExistingState.IsChecked = true;
                    this.chkMakeDefault.IsChecked = wData.MakeDefaultState;
                    this.pnlMakeDefault.IsEnabled = state.IsDefault == false;
                    IsConfigured = true;
                }
                else
                {
                    if (String.IsNullOrEmpty(stateName))
                    {
                        this.cboExistingState.SelectedIndex = 0;
                        this.chkMakeDefault.IsChecked = false;
                        this.pnlMakeDefault.IsEnabled = true;
                    }
                    else
                    {
                        // This name fallback mirrors the branch above, except that "_base" gets no
                        // special handling here.
                        if (FormsWizard.ServerForm.States.Contains(stateName))
                        {
                            var state = FormsWizard.ServerForm.States[stateName];
                            this.cboExistingState.SelectedValue = state.Guid;

                            this.radExistingState.IsChecked = true;
                            this.chkMakeDefault.IsChecked = wData.MakeDefaultState;
                            this.pnlMakeDefault.IsEnabled = state.IsDefault == false;
                        }
                        else
                        {
                            this.cboExistingState.SelectedIndex = 0;

                            this.txtCreateState.K2Field = new Authoring.K2Field(new Authoring.K2FieldPart[] { new Design.ValueTypePart(stateName) });
                            this.radCreateState.IsChecked = true;
                            this.chkMakeDefault.IsChecked = wData.MakeDefaultState;
                            this.pnlMakeDefault.IsEnabled = true;
                        }
                        IsConfigured = true;
                    }
                }
            }
            // base.LoadData runs after the radio buttons, selection and checkbox have been set.
            base.LoadData();
        }
    }
}
