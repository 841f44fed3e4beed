/*
 * Chooses the form rule that starts the process and records where the start action sits among that
 * rule's actions, reading from and writing to the wizard's IProcessWizardData.StartRule. On a
 * first load, LoadData restores a saved rule. If none is saved, it picks the first non-"Init" rule
 * that has a "Save" action, or index 0. SaveData writes the rule's IDs back and calls
 * SaveStartActionPosition to store the action overrides and the preceding action. IsConfigured
 * links the methods: it gates this initialization, the warning in Validate and the confirmation in
 * SelectionChanged, and it is cleared when the user accepts switching away from a configured rule.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using SourceCode.Framework;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.ViewModels;

using SourceCode.Workflow.Wizards.Forms.Resources;

using formsEnum = SourceCode.Workflow.Design.Forms.Enums;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    public class ProcessRuleActionsControl : RuleActionsControl
    {
        public ProcessRuleActionsControl() : base()
        {
            // Both lists bind to properties on the DataContext rather than being filled in code.
            this.cboRule.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Rules"));
            this.lvActions.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Actions"));
            this.pnlAllocate.Visibility = System.Windows.Visibility.Collapsed;
        }

        internal override void LoadData()
        {
            var wData = this.FormsWizard.WizardData as Design.Forms.Interfaces.IProcessWizardData;
            var wizard = this.FormsWizard as IFormsProcessWizard;

            // Once IsConfigured is true, this block is skipped on later loads, so the user's
            // current selection is kept.
            if (!IsConfigured)
            {
                WizardExtensions.Init(wizard.Rules, this.FormsWizard);
                // A non-empty RuleID means a start rule was saved earlier.
                if (wData.StartRule.RuleID != Guid.Empty)
                {
                    IsConfigured = true;
                    // V2 data is matched on RuleID alone. The instance and subform GUIDs are
                    // copied from the matching rule, and the data is marked V1, the same form
                    // SaveData writes.
                    if (wData.Version == formsEnum.WizardVersion.V2)
                    {
                        foreach (RuleModel rule in wizard.Rules)
                        {
                            if (rule.ID == wData.StartRule.RuleID)
                            {
                                wData.StartRule.InstanceID = rule.InnerItem.InstanceGuid;
                                wData.StartRule.SubformID = rule.InnerItem.SubFormGuid;
                                wData.Version = formsEnum.WizardVersion.V1;
                                break;
                            }
                        }
                    }
                    this.cboRule.SelectedValue = wData.StartRule.UID;
                    // The saved UID matches no listed rule, so the first rule is selected and the
                    // control is treated as unconfigured again.
                    if (this.cboRule.SelectedIndex == -1)
                    {
                        this.cboRule.SelectedIndex = 0;
                        IsConfigured = false;
                    }
                    else
                    {
                        // Loading Actions eventing item override.
                        var actions = new Dictionary<Guid, IHandlerItem>();
                        foreach (IHandlerItem action in wizard.Actions)
                        {
                            // Undeployed actions are keyed under Guid.Empty, the same ID
                            // SaveStartActionPosition writes for them in an override.
                            actions.Add(action.IsDeployed ? action.ID : Guid.Empty, action);
                        }
                        var eItems = new Dictionary<Guid, Design.Forms.EventingItem>();
                        foreach (Design.Forms.EventingItem eItem in wData.StartRule.EventingItemOverrides)
                        {
                            eItems.Add(eItem.ID, eItem);
                        }
                        // Each action that has a saved override gets its enabled flag back.
                        // Actions without an override keep their current state.
                        foreach (Guid key in actions.Keys)
                        {
                            if (eItems.ContainsKey(key))
                            {
                                actions[key].IsEnabled = eItems[key].IsEnabled;
                            }
                        }
                    }
                }
                else
                {
                    foreach (RuleModel rule in wizard.Rules)
                    {
                        if (rule.InnerItem.Name != "Init")
                        {
                            bool hasSave = false;
                            foreach (Handler handler in ((HandlerParent)rule.InnerItem).Handlers)
                            {
                                foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
                                {
                                    if (action.Method == "Save")
                                    {
                                        // SelectedValue may match no item, so the outer loop
                                        // checks SelectedIndex afterwards instead of relying on
                                        // hasSave alone.
                                        this.cboRule.SelectedValue = rule.UID;
                                        hasSave = true;
                                        break;
                                    }
                                }
                                if (hasSave) break;
                            }
                            if (this.cboRule.SelectedIndex != -1) break;
                        }
                    }
                    if (this.cboRule.SelectedIndex == -1)
                    {
                        this.cboRule.SelectedIndex = 0;
                    }
                }
            }

            base.LoadData();
        }

        internal override void SaveData()
        {
            // Nothing is written unless a rule is actually selected, but base.SaveData still runs.
            if (this.cboRule.HasItems &&
                this.cboRule.SelectedIndex != -1)
            {
                var wData = this.FormsWizard.WizardData as Design.Forms.Interfaces.IProcessWizardData;
                var wizard = this.FormsWizard as IFormsProcessWizard;
                // The version is always written as V1, because the instance and subform GUIDs are
                // stored next to the RuleID.
                wData.Version = formsEnum.WizardVersion.V1;
                if (this.cboRule.SelectedItem is RuleModel)
                {
                    var rule = this.cboRule.SelectedItem as RuleModel;
                    wData.StartRule.RuleID = rule.ID;
                    wData.StartRule.InstanceID = rule.InnerItem.InstanceGuid;
                    wData.StartRule.SubformID = rule.InnerItem.SubFormGuid;
                }
                if (this.lvActions.HasItems)
                {
                    SaveStartActionPosition(wData.StartRule, wizard.Actions, wizard.Action);
                }
            }
            base.SaveData();
        }

        internal static void SaveStartActionPosition(
            SourceCode.Workflow.Design.Forms.WorkflowRule startRule,
            HandlerItemCollection collection,
            ActionModel action)
        {
            // Undeployed actions are recorded as Guid.Empty, matching how LoadData keys them.
            var eId = action.IsDeployed ? action.ID : Guid.Empty;
            var preceedingId = Guid.Empty;
            var handlerId = Guid.Empty;
            // A handler ID is stored only when the chosen action's handler has conditions.
            if (action.Handler != null && action.Handler.Conditions.Count > 0)
            {
                handlerId = action.Handler.DefinitionGuid;
            }

            // The overrides are rebuilt from scratch, so only items that are overridden now are
            // kept.
            startRule.EventingItemOverrides.Clear();
            int i = 0;
            foreach (IHandlerItem action1 in collection)
            {
                if (action1.IsOverriden)
                {
                    var e = new Design.Forms.EventingItem();
                    e.ID = action1.IsDeployed ? action1.ID : Guid.Empty;
                    e.IsEnabled = action1.IsEnabled;
                    startRule.EventingItemOverrides.Add(e);
                }
                if (action1.ID == action.ID)
                {
                    if (action1.Handler != null &&
                        i > 0)
                    {
                        // Example: with collection [A, B, S], where S matches at i = 2 and is
                        // second in its handler's Actions, the preceding ID becomes B.ID. If S
                        // were first in a handler that has conditions, the preceding ID would stay
                        // Guid.Empty.
                        if (action1.Handler.Actions.IndexOf(action1.InnerItem as SourceCode.Forms.Authoring.Eventing.Action) > 0 ||
                            action.Handler.Conditions.Count == 0)
                        {
                            preceedingId = collection[i - 1].ID;
                        }
                    }
                }
                i++;
            }

            startRule.Action.ActionID = eId;
            startRule.Action.PrecedingActionID = preceedingId;
            startRule.Action.HandlerID = handlerId;
        }

        internal override bool Validate()
        {
            bool result = true;
            if (IsActive)
            {
                var wizard = this.FormsWizard as IFormsProcessWizard;
                // The prompt appears only when the earlier conditions hold, because &&
                // short-circuits. Answering No fails validation, and base.Validate must also pass.
                if (!IsConfigured &&
                    wizard.Actions.HasWFActions &&
                    !wizard.Actions.ActionItem.IsDeployed &&
                    (WizardHost.ModalWindow.ShowMessage(
                        base.FormsWizard.Host.WindowHandle, 
                        ModalWindowIconTypes.Warning,
                        Strings.strWarning,
                        Strings.wrnAlreadyContainsWFAction,
                        ModalWindowButtonTypes.Yes, 
                        ModalWindowButtonTypes.No) == ModalWindowButtonTypes.No))
                {
                    result = false;
                }
            }
            return result && base.Validate();
        }

        protected override void ItemMoved(int oldIndex, int newIndex)
        {
            var wizard = this.FormsWizard as IFormsProcessWizard;
            // Keeps the wizard's action collection in the same order as the list after a drag.
            wizard.Actions.Move(oldIndex, newIndex);
        }

        protected override void SelectionChanged()
        {
            if (this.cboRule.SelectedIndex != -1)
            {
                ModalWindowButtonTypes? result = null;
                var rule = (RuleModel)this.cboRule.SelectedItem;
                var wData = this.FormsWizard.WizardData as Design.Forms.Interfaces.IProcessWizardData;
                // The prompt appears only when changing away from an already configured rule.
                // Otherwise result stays null and neither branch below runs.
                if (IsConfigured && rule.UID != wData.StartRule.UID)
                {
                    result = WizardHost.ModalWindow.ShowMessage(
                        base.FormsWizard.Host.WindowHandle,
                        ModalWindowIconTypes.Warning,
                        Strings.strWarning,
                        Strings.wrnChangeConfiguredRule,
                        ModalWindowButtonTypes.Yes,
                        ModalWindowButtonTypes.No);
                }
                if (result == ModalWindowButtonTypes.No)
                {
                    // No restores the saved rule in the combo box.
                    this.cboRule.SelectedValue = wData.StartRule.UID;
                }
                else if (result == ModalWindowButtonTypes.Yes)
                {
                    // Yes discards the saved action position and marks the control unconfigured,
                    // so RefreshActions and Validate treat the new rule as fresh.
                    wData.StartRule.Action = null;
                    IsConfigured = false;
                }
            }
            base.SelectionChanged();
        }

        protected override void RefreshActions()
        {
            var wizard = FormsWizard as IFormsProcessWizard;
            var wData = wizard.WizardData as Design.Forms.Interfaces.IProcessWizardData;
            // The cast assumes a rule is selected. The returned action becomes wizard.Action,
            // which SaveData later passes to SaveStartActionPosition.
            wizard.Action = wizard.Actions.Init(((RuleModel)cboRule.SelectedItem).UID,
                wData.StartRule.Action, "StartProcess", "ProcessName", wData.ProcessName,
                wizard.IsLatest, IsConfigured);
            base.RefreshActions();
        }
    }
}
