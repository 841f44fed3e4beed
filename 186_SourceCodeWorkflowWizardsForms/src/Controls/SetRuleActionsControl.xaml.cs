/*
 * Configures the submit side of a client-event wizard by binding the rule list to SubmitRules and
 * the action list to SubmitActions. On the first load, LoadData either restores the saved submit
 * rule and reapplies its disabled items, or picks an "Init" rule by default. RefreshActions
 * rebuilds SubmitAction and the groups whenever a rule is chosen. SaveData writes back the chosen
 * rule, the items the user overrode, and where the wizard's action sits among the handlers and
 * actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    public class SetRuleActionsControl : ExtendedRuleActionsControl
    {
        public SetRuleActionsControl()
        {
            // These binding paths resolve against the control's DataContext, which is not set in
            // this constructor.
            this.cboRule.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SubmitRules"));
            this.lvActions.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SubmitActions"));
            this.pnlAllocate.Visibility = Visibility.Collapsed;
        }

        internal override void LoadData()
        {
            Design.Forms.Interfaces.IClientEventWizardData wizData = (Design.Forms.Interfaces.IClientEventWizardData)this.FormsWizard.WizardData;
            Interfaces.IFormsClientEventWizard wiz = (Interfaces.IFormsClientEventWizard)this.FormsWizard;

            this.GroupHandler.ActivityName = wizData.ActivityName;
            // "ActionProcess" is the same method name that ToggleButtonsState matches against
            // SubmitAction.
            this.GroupHandler.ActionName = "ActionProcess";

            // If Not Configured, Initialize the Handlers
            if (!this.IsConfigured)
            {
                // The rule list is built from the load rule's UID, not from the submit rule.
                wiz.SubmitRules.Init(this.FormsWizard, wizData.LoadRule.UID);

                // A RuleID of Guid.Empty means no submit rule was saved yet, so the default branch
                // below is used.
                if (wizData.SubmitRule.RuleID != Guid.Empty)
                {
                    this.IsConfigured = true;

                    // Data saved as v447 has no instance or subform IDs. They are copied from the
                    // matching rule, and the version is raised to Current so this runs only once.
                    if (wizData.Version == Design.Forms.Enums.WizardVersion.v447)
                    {
                        foreach (ViewModels.RuleModel model in wiz.SubmitRules)
                        {
                            if (model.ID == wizData.SubmitRule.RuleID)
                            {
                                wizData.SubmitRule.InstanceID = model.InnerItem.InstanceGuid;
                                wizData.SubmitRule.SubformID = model.InnerItem.SubFormGuid;
                                wizData.Version = Design.Forms.Enums.WizardVersion.Current;
                                break;
                            }
                        }
                    }

                    for (int i = 0; i < cboRule.Items.Count; i++)
                    {
                        if (((ViewModels.RuleModel)cboRule.Items[i]).UID == wizData.SubmitRule.UID)
                        {
                            cboRule.SelectedIndex = i;
                            break;
                        }
                    }

                    // When the saved rule is no longer in the list, the first rule is used and the
                    // control is marked unconfigured.
                    if (cboRule.SelectedIndex == -1)
                    {
                        cboRule.SelectedIndex = 0;
                        this.IsConfigured = false;
                    }
                    else
                    {
                        // Only overrides that disable something are reapplied. Each one is matched
                        // to a condition by Guid or to an action by DefinitionGuid across all
                        // handlers of the selected rule.
                        foreach (Design.Forms.EventingItem item in wizData.SubmitRule.EventingItemOverrides)
                        {
                            if (item.IsEnabled == false)
                            {
                                foreach (SourceCode.Forms.Authoring.Eventing.Handler handler in ((ViewModels.RuleModel)cboRule.SelectedItem).InnerItem.Handlers)
                                {
                                    foreach (SourceCode.Forms.Authoring.Eventing.Condition cond in handler.Conditions)
                                        if (cond.Guid == item.ID)
                                            cond.IsEnabled = false;

                                    foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
                                        if (action.DefinitionGuid == item.ID)
                                            action.IsEnabled = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Set Default To "Init" Rule.
                    foreach (ViewModels.RuleModel model in wiz.SubmitRules)
                    {
                        // The default is the first client event named "Init" whose source is an
                        // object. Index 0 is used when no rule matches.
                        if (model.InnerItem.EventType == SourceCode.Forms.Authoring.Eventing.EventType.CLIENT_EVENT && model.InnerItem.Name == "Init" && model.InnerItem.SourceType == SourceCode.Forms.Authoring.Eventing.EventSourceType.OBJECT)
                        {
                            this.cboRule.SelectedValue = model.UID;
                            break;
                        }
                    }

                    if (this.cboRule.SelectedIndex == -1)
                        this.cboRule.SelectedIndex = 0;
                }
            }

            base.LoadData();
        }

        internal override void SaveData()
        {
            // Nothing is written without a selected rule, but base.SaveData still runs.
            if (cboRule.HasItems && cboRule.SelectedIndex != -1)
            {
                Design.Forms.Interfaces.IClientEventWizardData wizData = (Design.Forms.Interfaces.IClientEventWizardData)this.FormsWizard.WizardData;
                Interfaces.IFormsClientEventWizard wiz = (Interfaces.IFormsClientEventWizard)this.FormsWizard;

                if (cboRule.SelectedItem is ViewModels.RuleModel)
                {
                    ViewModels.RuleModel ruleModel = cboRule.SelectedItem as ViewModels.RuleModel;

                    wizData.SubmitRule.RuleID = ruleModel.ID;
                    wizData.SubmitRule.InstanceID = ruleModel.InnerItem.InstanceGuid;
                    wizData.SubmitRule.SubformID = ruleModel.InnerItem.SubFormGuid;
                }

                ViewModels.ActionModel actionModel = wiz.SubmitAction;

                if (lvActions.HasItems)
                {
                    // The overrides are rebuilt from scratch, keeping only items flagged
                    // IsOverriden, together with their current enabled state.
                    wizData.SubmitRule.EventingItemOverrides.Clear();

                    foreach (ViewModels.IHandlerItem item in wiz.SubmitActions)
                    {
                        if (item.IsOverriden)
                        {
                            Design.Forms.EventingItem overriderItem = new Design.Forms.EventingItem();
                            overriderItem.ID = item.ID;
                            overriderItem.IsEnabled = item.IsEnabled;

                            wizData.SubmitRule.EventingItemOverrides.Add(overriderItem);
                        }
                    }

                    // Set Actions Item
                    ViewModels.ActionModel itemAction = wiz.SubmitActions.ActionItem;
                    // The preceding action is the row just before ActionItem in its group, and
                    // only when that row is an action. For example, with ActionStart 2 and the
                    // item at 4, an ActionModel at 3 gives its ID. At index 2 or lower, or with a
                    // non-action at 3, the result is Guid.Empty.
                    Group group = GroupHandler.GetGroup(itemAction);

                    Guid precedingAction = Guid.Empty;
                    int indexOf = group.Items.IndexOf(itemAction);

                    if (indexOf > group.ActionStart)
                    {
                        ViewModels.IHandlerItem item = group.Items[(indexOf - 1)];

                        if (item is ViewModels.ActionModel)
                            precedingAction = item.ID;
                    }

                    wizData.SubmitRule.Action.ActionID = itemAction.ID;
                    // Guid.Empty stands for "no condition" when no condition item was chosen.
                    wizData.SubmitRule.Action.ConditionID = (wiz.SubmitActions.ConditionItem != null) ? wiz.SubmitActions.ConditionItem.ID : Guid.Empty;
                    wizData.SubmitRule.Action.PrecedingActionID = precedingAction;
                    wizData.SubmitRule.Action.HandlerID = itemAction.Handler.DefinitionGuid;

                    // Get Load Event and Rule
                    group = GroupHandler.GetGroup(actionModel);

                    // The previous handler is the handler of the group holding the row just before
                    // SubmitAction's group. When that group starts at row 0, the result is
                    // Guid.Empty.
                    if (group.StartIndex > 0)
                    {
                        Group loadGroup = GroupHandler.GetGroup(wiz.SubmitActions[group.StartIndex - 1]);
                        wizData.SubmitRule.Action.PreviousHandlerID = loadGroup.Handler.DefinitionGuid;
                    }
                    else
                        wizData.SubmitRule.Action.PreviousHandlerID = Guid.Empty;
                }
            }

            base.SaveData();
        }

        internal override bool Validate()
        {
            return base.Validate();
        }

        protected override void RefreshActions()
        {
            Interfaces.IFormsClientEventWizard wiz = (Interfaces.IFormsClientEventWizard)this.FormsWizard;
            Design.Forms.Interfaces.IClientEventWizardData wizData = (Design.Forms.Interfaces.IClientEventWizardData)wiz.WizardData;

            // Rebuilds the conditions and actions for the chosen rule and stores the returned
            // model as SubmitAction. IsConfigured is passed in, and UpdateGroups then regroups the
            // list against the saved submit rule.
            wiz.SubmitAction = wiz.SubmitActions.InitConditionAndAction(((ViewModels.RuleModel)this.cboRule.SelectedItem).UID, wizData.SubmitRule, "ActionProcess", wizData, wiz, this.IsConfigured);
            this.UpdateGroups(wiz.SubmitActions, wizData.SubmitRule);
        }

        /// <summary>
        /// Hands the saved submit rule to the base control.
        /// </summary>
        protected override Design.Forms.WorkflowRule GetConfiguredRule()
        {
            return ((Design.Forms.Interfaces.IClientEventWizardData)this.FormsWizard.WizardData).SubmitRule;
        }

        /// <summary>
        /// Hands the submit action list to the base control.
        /// </summary>
        protected override ViewModels.HandlerItemCollection GetConfiguredActions()
        {
            return ((Interfaces.IFormsClientEventWizard)this.FormsWizard).SubmitActions;
        }
    }
}
