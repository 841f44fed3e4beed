/*
 * Wizard page that chooses which form load rule the client event hooks into and where the workflow
 * load action sits among that rule's handlers, conditions and actions. The constructor binds the
 * rule combo and the actions list to LoadRules and LoadActions. LoadData fills the rules once and
 * restores the saved rule, the per-item enabled overrides and the allocate flag. RefreshActions
 * rebuilds the action list and its groups for the selected rule. SaveData writes the rule's ids,
 * the overridden items and the action's position back into data.LoadRule. Validate asks before the
 * event takes over a rule that already holds an undeployed workflow action.
 */
using System;
using System.Windows.Controls;

using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.ViewModels;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    public class LoadRuleActionsControl : ExtendedRuleActionsControl
    {
        public LoadRuleActionsControl() 
            : base()
        {
            // The bindings name no source, so they read LoadRules and LoadActions from the page's
            // inherited DataContext.
            cboRule.SetBinding(ComboBox.ItemsSourceProperty, new System.Windows.Data.Binding("LoadRules"));
            lvActions.SetBinding(ListView.ItemsSourceProperty, new System.Windows.Data.Binding("LoadActions"));
        }

        #region overrides
        
        internal override void LoadData()
        {
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;
            IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;

            GroupHandler.ActivityName = data.ActivityName;
            // GroupHandler reads ActivityName when it picks the movable group, so both names are
            // set on every load, configured or not; LoadProcess is the same action name
            // RefreshActions passes on.
            GroupHandler.ActionName = "LoadProcess";

            //only initialize the first time, rest should be stored
            if (!IsConfigured)
            {
                WizardExtensions.Init(wizard.LoadRules, FormsWizard, new string[] { data.SubmitRule.UID });

                // A saved RuleID means the event was configured before; the page counts as
                // configured unless that rule is no longer offered.
                if (data.LoadRule.RuleID != Guid.Empty)
                {
                    IsConfigured = true;

                    // Old-version data lacks InstanceID and SubformID, so they are copied from the
                    // rule with the matching ID and the version is raised to New, which means the
                    // upgrade happens once.
                    if (data.Version == WizardVersion.Old)
                    {
                        foreach (RuleModel rule in wizard.LoadRules)
                        {
                            if (rule.ID == data.LoadRule.RuleID)
                            {
                                data.LoadRule.InstanceID = rule.InnerItem.InstanceGuid;
                                data.LoadRule.SubformID = rule.InnerItem.SubFormGuid;
                                data.Version = WizardVersion.New;
                                break;
                            }
                        }
                    }
                    // The saved rule is matched in the combo by UID, not by RuleID.
                    for (int i = 0; i < cboRule.Items.Count; i++)
                    {
                        if (((RuleModel)cboRule.Items[i]).UID == data.LoadRule.UID)
                        {
                            cboRule.SelectedIndex = i;
                            break;
                        }
                    }
                    // If the saved rule is no longer offered, the first rule is selected and the
                    // page drops back to unconfigured.
                    if (cboRule.SelectedIndex == -1)
                    {
                        cboRule.SelectedIndex = 0;
                        IsConfigured = false;
                    }
                    // Each saved override is applied to whichever condition or action in the list
                    // has the same DefinitionGuid; other item types are ignored.
                    foreach (EventingItem item in data.LoadRule.EventingItemOverrides)
                    {
                        foreach (ModelBase currentItem in lvActions.Items)
                        {
                            if (currentItem is ConditionModel)
                            {
                                ConditionModel condition = (ConditionModel)currentItem;
                                if (((Condition)condition.InnerItem).DefinitionGuid == item.ID)
                                    condition.IsEnabled = item.IsEnabled;
                            }
                            else if (currentItem is ActionModel)
                            {
                                ActionModel action = (ActionModel)currentItem;
                                if (((SourceCode.Forms.Authoring.Eventing.Action)action.InnerItem).DefinitionGuid == item.ID)
                                    action.IsEnabled = item.IsEnabled;
                            }
                        }
                    }
                }
                else
                {
                    // Web Form Wizard does not have preconfigured load rules....
                    foreach (RuleModel rule in wizard.LoadRules)
                    {
                        // With no saved rule, the form's Init state event is the default choice.
                        if (rule.InnerItem.EventType == EventType.State &&
                            rule.InnerItem.Name == "Init" &&
                            rule.InnerItem.SourceType == EventSourceType.Form)
                        {
                            cboRule.SelectedValue = rule.UID;
                            break;
                        }
                    }

                    //make sure the default rule is selected.
                    if (cboRule.SelectedIndex == -1)
                        cboRule.SelectedIndex = 0;
                }

                // The allocate checkbox is set only when the load rule sits inside a
                // ClientEventItem; otherwise it keeps its current state.
                var clientEvent = data.LoadRule.FindContainerOfType<ClientEventItem>();
                if (clientEvent != null)
                {
                    // When the wizard is not the latest, the flag comes from the WorkflowAllocate
                    // property of the first action whose value parses as a boolean; actions with
                    // unparsable values are skipped.
                    if (!FormsWizard.IsLatest)
                    {
                        foreach (var item in lvActions.Items)
                        {
                            if (item is SourceCode.Workflow.Wizards.Forms.ViewModels.ActionModel)
                            {
                                var action = ((SourceCode.Workflow.Wizards.Forms.ViewModels.ActionModel)item).InnerItem as SourceCode.Forms.Authoring.Eventing.Action;
                                if (action != null)
                                {
                                    bool allocate;
                                    if (Boolean.TryParse(action.Properties["WorkflowAllocate"], out allocate))
                                    {
                                        chkAllocate.IsChecked = allocate;
                                        break;
                                    }
                                }

                            }
                        }
                    }
                    else
                        chkAllocate.IsChecked = clientEvent.AllocateWorkflow;         
                }

            }

            // Runs on every load, after the one-time setup above.
            base.LoadData();

        }
        
        internal override void SaveData()
        {
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;
            IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;

            // Rule ids and action placement are saved only when a rule is actually selected; the
            // allocate flag below is saved regardless.
            if (cboRule.HasItems && cboRule.SelectedIndex != -1)
            {
                // Marked New because InstanceID and SubformID are written here as well.
                data.Version = WizardVersion.New;

                if (cboRule.SelectedItem is RuleModel)
                {
                    var r = cboRule.SelectedItem as SourceCode.Workflow.Wizards.Forms.ViewModels.RuleModel;
                    data.LoadRule.RuleID = r.ID;
                    data.LoadRule.InstanceID = r.InnerItem.InstanceGuid;
                    data.LoadRule.SubformID = r.InnerItem.SubFormGuid;
                }

                ActionModel origAction = wizard.LoadAction;
                if (lvActions.HasItems)
                {
                    // Overrides are cleared and rebuilt, so only the items overridden now are
                    // kept.
                    data.LoadRule.EventingItemOverrides.Clear();
                    foreach (IHandlerItem item in wizard.LoadActions)
                    {
                        if (item.IsOverriden)
                        {
                            EventingItem eItem = new EventingItem();
                            eItem.ID = item.ID;
                            eItem.IsEnabled = item.IsEnabled;
                            data.LoadRule.EventingItemOverrides.Add(eItem);
                        }
                    }

                    ActionModel actionItem = wizard.LoadActions.ActionItem;
                    Group group = GroupHandler.GetGroup(actionItem);

                    Guid actionPreId = Guid.Empty;
                    int index = group.Items.IndexOf(actionItem);

                    // A preceding action is recorded only when the item just before the workflow
                    // action is an ActionModel past ActionStart. Example: with ActionStart 2 and
                    // the action at 4, the ActionModel at 3 is used; with the action at 2,
                    // Guid.Empty is kept.
                    if (index > group.ActionStart)
                    {
                        IHandlerItem possibleAction = group.Items[index - 1];
                        if (possibleAction is ActionModel)
                            actionPreId = possibleAction.ID;
                    }


                    data.LoadRule.Action.ActionID = actionItem.ID;
                    // ConditionID is Guid.Empty when the load actions have no condition item.
                    data.LoadRule.Action.ConditionID = wizard.LoadActions.ConditionItem != null ? wizard.LoadActions.ConditionItem.ID : Guid.Empty;
                    data.LoadRule.Action.PrecedingActionID = actionPreId;
                    data.LoadRule.Action.HandlerID = actionItem.Handler.DefinitionGuid;

                    // The previous handler is taken from the group before the original load
                    // action's group; a group starting at index 0 has none, so Guid.Empty is
                    // stored.
                    group = GroupHandler.GetGroup(origAction);
                    if (group.StartIndex > 0)
                    {
                        //Let's search for the next existing handler. Sometimes there are no actions in place...
                        Group previousGroup = GroupHandler.GetGroup(wizard.LoadActions[group.StartIndex - 1]);
                        Guid previousHandlerId = previousGroup.Handler.DefinitionGuid;
                        // Scans the previous group backwards for its last HandlerModel, and falls
                        // back to that group's root handler when the group holds no HandlerModel.
                        for (int i = previousGroup.Count - 1; i >= 0; i--)
                        {
                            if (previousGroup.Items[i] is HandlerModel)
                            {
                                previousHandlerId = ((HandlerModel)previousGroup.Items[i]).Handler.DefinitionGuid;
                                break;
                            }
                        }
                        data.LoadRule.Action.PreviousHandlerID = previousHandlerId;
                    }
                    else
                        data.LoadRule.Action.PreviousHandlerID = Guid.Empty;
                }

            }

            var clientEvent = data.LoadRule.FindContainerOfType<ClientEventItem>();
            if (clientEvent != null)
                clientEvent.AllocateWorkflow = chkAllocate.IsChecked.Value;

            base.SaveData();
        }

        internal override bool Validate()
        {
            bool bResult = true;
            if(IsActive)
            {  
                IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;
                // The prompt appears only on an unconfigured page whose actions include workflow
                // actions and whose action item is not deployed; answering No blocks the page.
                if (!IsConfigured && wizard.LoadActions.HasWFActions && !wizard.LoadActions.ActionItem.IsDeployed)
                {
                    if (WizardHost.ModalWindow.ShowMessage(FormsWizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Question, Wizards.Forms.Resources.Strings.strWarning, Wizards.Forms.Resources.Strings.wrnAlreadyContainsWFAction, SourceCode.Framework.ModalWindowButtonTypes.Yes, SourceCode.Framework.ModalWindowButtonTypes.No) == SourceCode.Framework.ModalWindowButtonTypes.No)
                        bResult = false;
                }
            }

            // Because of short-circuiting, base.Validate is not called once the user has declined.
            return bResult && base.Validate();
        }

        #endregion

        #region abstract implementation

        protected override void RefreshActions()
        {
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;
            IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;

            // The action returned for the selected rule's UID becomes the wizard's LoadAction,
            // which SaveData later uses to find the previous handler.
            wizard.LoadAction = wizard.LoadActions.InitConditionAndAction(((RuleModel)cboRule.SelectedItem).UID, data.LoadRule, "LoadProcess", data, wizard, IsConfigured);

            // Groups are recomputed over the refreshed action list against the load rule.
            UpdateGroups(wizard.LoadActions, data.LoadRule);

            // Queued at Background priority, so MarkConditionHandlers runs after the dispatcher
            // has handled higher-priority work such as layout and rendering.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(MarkConditionHandlers));
        }

        /// <summary>
        /// The base class reaches the load rule and the load actions through these two overrides.
        /// </summary>
        protected override WorkflowRule GetConfiguredRule()
        {
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;

            return data.LoadRule;
        }

        protected override HandlerItemCollection GetConfiguredActions()
        {
            IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;
            return wizard.LoadActions;
        }

        #endregion

    }
}
