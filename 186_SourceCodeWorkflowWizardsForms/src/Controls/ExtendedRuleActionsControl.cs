/*
 * Lets the user reorder a rule's conditions and actions with up and down buttons, while
 * GroupHandler splits the flat action list into Groups, one per handler. UpdateGroups places the
 * group that GroupHandler reports as movable, and its saved action, at the positions recorded on
 * the WorkflowRule. ItemMoved moves either a single action or a whole group. Every change is
 * followed by CreateGroups and a recheck of IsDeployed, which compares a group's position with its
 * handler's position in the selected rule. ToggleButtonsState enables moves only inside a moveable
 * group holding this activity's worklist condition, and highlights the rows that would move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.DataSources;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Eventing.Arguments;
using SourceCode.Forms.Authoring.Expressions;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Functions;
using SourceCode.Forms.Authoring.Layout;
using SourceCode.Forms.Services.Client;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Workflow.Wizards.Forms.ViewModels;
using System.Windows.Threading;
using System.Windows;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
	public class ExtendedRuleActionsControl : RuleActionsControl
	{
		/// <summary>
		/// Every reorder in this class is followed by CreateGroups, so the groups' start and end
		/// indexes match the flat list again.
		/// </summary>
		private GroupHandler _groupHandler = null;
		private Brush _selectedBrush = null;
		/// <summary>
		/// This holds the item to reselect after a move. DoSelection reads it later, when it runs
		/// on the dispatcher.
		/// </summary>
		private IHandlerItem _itemToSelect = null;

		public ExtendedRuleActionsControl()
		{
			this._groupHandler = new GroupHandler();
			// An opaque light grey (R, G and B all 232) used as the background of the rows the
			// move buttons act on.
			this._selectedBrush = new SolidColorBrush(new Color() { A = 255, B = 232, G = 232, R = 232 });
		}

		#region Properties
		internal GroupHandler GroupHandler
		{
			get
			{
				return this._groupHandler;
			}
		}
		#endregion

		#region Event handlers

		/// <summary>
		/// An action counts as deployed only when two things hold. Its group must still sit at its
		/// handler's index among the selected rule's handlers, and its offset after ActionStart
		/// must equal its index in the handler's Actions. For example, ActionStart 1 with the
		/// action at group item 3 gives offset 2, so the action is deployed only if it is
		/// Actions[2]. New groups, and groups whose handler position changed, are left untouched.
		/// </summary>
		private void UpdateActionDeployedState(ActionModel action)
		{
			Group group = this._groupHandler.GetGroup(action);
			if (!group.IsNew)
			{
				// Check if we have the same index
				HandlerParent handlerParent = (HandlerParent)((RuleModel)this.cboRule.SelectedItem).InnerItem;
				if (handlerParent.Handlers.IndexOf(group.Handler) == group.Index)
				{
					int handlerActionIndex = group.Handler.Actions.IndexOf((SourceCode.Forms.Authoring.Eventing.Action)action.InnerItem);
					int actionIndex = group.Items.IndexOf(action);
					if (actionIndex - group.ActionStart != handlerActionIndex)
					{
						action.IsDeployed = false;
					}
					else
					{
						action.IsDeployed = true;
					}

					this.lvActions.RefreshItems();
				}
			}
		}

		/// <summary>
		/// The group's worklist condition and action are marked deployed exactly when the group's
		/// index still equals its handler's index in the selected rule. The action is then
		/// rechecked by UpdateActionDeployedState, which clears the flag again if the action's
		/// place inside the handler changed. When the group itself moved, that recheck does
		/// nothing, so the false flag stays.
		/// </summary>
		private void UpdateGroupDeployedState(Group group)
		{
			if (!group.IsNew)
			{
				IClientEventWizardData wizardData = (IClientEventWizardData)this.FormsWizard.WizardData;

				// Check if we have the same index
				ActionModel existingAction = null;

				HandlerParent handlerParent = (HandlerParent)((RuleModel)this.cboRule.SelectedItem).InnerItem;
				if (handlerParent.Handlers.IndexOf(group.Handler) != group.Index)
				{
					ConditionModel condition = group.GetWorklistCondition(wizardData.ActivityName);
					if (condition != null)
					{
						condition.IsDeployed = false;
					}

					existingAction = group.GetWorklistAction(wizardData.ActivityName);
					if (existingAction != null)
					{
						existingAction.IsDeployed = false;
					}

					this.lvActions.RefreshItems();
				}
				else
				{
					ConditionModel condition = group.GetWorklistCondition(wizardData.ActivityName);
					if (condition != null)
					{
						condition.IsDeployed = true;
					}

					existingAction = group.GetWorklistAction(wizardData.ActivityName);
					if (existingAction != null)
					{
						existingAction.IsDeployed = true;
					}

					this.lvActions.RefreshItems();
				}

				// Check the actions seperatly
				if (existingAction != null)
				{
					this.UpdateActionDeployedState(existingAction);
				}
			}
		}

		/// <summary>
		/// This is queued by ItemMoved and runs after the list has refreshed, to restore the
		/// selection. Nothing happens when no item was stored.
		/// </summary>
		private void DoSelection()
		{
			if (_itemToSelect != null)
			{
				this.lvActions.SelectedItem = _itemToSelect;
			}
		}

		/// <summary>
		/// Backgrounds are reset first, so only the current selection ends up highlighted.
		/// </summary>
		private void ClearItemHighlights()
		{
			foreach (ListViewItem lvi in this.lvActions.ListViewItems)
			{
				lvi.Background = Brushes.Transparent;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Turns the stored actions into a grouged and orderd list
		/// </summary>
		protected void UpdateGroups(HandlerItemCollection actions, WorkflowRule rule)
		{
			// Repositioning happens only for the latest version; otherwise the stored order is
			// kept as grouped.
			IFormsClientEventWizard wizard = (IFormsClientEventWizard)this.FormsWizard;
			IClientEventWizardData wizardData = (IClientEventWizardData)wizard.WizardData;

			// create the groups
			this._groupHandler.CreateGroups(actions, true);

			// These saved IDs record the handler that preceded the group, the action that preceded
			// the saved action, and the IDs the group must still contain.
			Guid prevHandlerGuid = rule.Action.PreviousHandlerID;
			Guid actionGuid = rule.Action.ActionID;
			Guid conditionGuid = rule.Action.ConditionID;
			Guid handlerGuid = rule.Action.HandlerID;

			if (wizard.IsLatest)
			{
				// Move the workflow group to the right position
				Group movableGroup = this._groupHandler.GetMovableGroup();
				if (movableGroup != null)
				{
					if (prevHandlerGuid != Guid.Empty)
					{
						// Get the new position
						Group group = this._groupHandler.GetGroupByHandlerId(prevHandlerGuid);
						// The group moves to just after the previous handler's group unless it
						// already sits there. A group that is not new moves only if it still holds
						// the saved handler, action and condition IDs.
						if (this._groupHandler.Groups.IndexOf(movableGroup) - 1 != this._groupHandler.Groups.IndexOf(group))
						{
							// Make sure that the saved actions are found inside of our new group
							if (movableGroup.IsNew || movableGroup.CheckIds(handlerGuid, actionGuid, conditionGuid))
							{
								this._groupHandler.MoveGroup(group.EndIndex, movableGroup, actions);
								this._groupHandler.CreateGroups(actions, false);
							}
						}
					}
					else if (movableGroup.StartIndex != 0)
					{
						// Make sure that the saved actions are found inside of our new group
						if (movableGroup.IsNew || movableGroup.CheckIds(handlerGuid, actionGuid, conditionGuid))
						{
							// With no previous handler saved, the group goes to the top of the
							// list, unless it already starts at 0.
							this._groupHandler.MoveGroup(0, movableGroup, actions);
							this._groupHandler.CreateGroups(actions, false);
						}

					}

					// Move the actions to the right position
					Guid followingActionGuid = rule.Action.PrecedingActionID;
					// The saved action is moved next to its preceding action, or to ActionStart
					// when none was saved. The positions given to MoveItem are relative to the
					// group's StartIndex.
					ActionModel action = movableGroup.GetItemById(actionGuid) as ActionModel;
					if (action != null)
					{
						// Get the action index
						int actionIndex = movableGroup.Items.IndexOf(action);
						if (followingActionGuid != Guid.Empty)
						{
							ActionModel followingAction = movableGroup.GetItemById(followingActionGuid) as ActionModel;
							if (followingAction != null)
							{
								int followingActionIndex = movableGroup.Items.IndexOf(followingAction);
								if ((actionIndex - 1) != followingActionIndex)
								{
									// move it
									movableGroup.MoveItem(actionIndex, followingActionIndex, actions);
									this._groupHandler.CreateGroups(actions, false);
								}
							}
						}
						else if (actionIndex != movableGroup.ActionStart)
						{
							// move it to the first action place
							movableGroup.MoveItem(actionIndex, movableGroup.ActionStart, actions);
							this._groupHandler.CreateGroups(actions, false);
						}
					}

					// The group is looked up again by handler GUID, so the deployed check uses the
					// group as built by the last CreateGroups call.
					movableGroup = this._groupHandler.GetGroupByHandlerId(movableGroup.Handler.DefinitionGuid);
					this.UpdateGroupDeployedState(movableGroup);
				}
			}
		}

		protected void MarkConditionHandlers()
		{
		}
		#endregion

		#region Methods - Override



		/// <summary>
		/// Handles the rule selector and check for changes in configured rules
		/// </summary>
		protected override void SelectionChanged()
		{
			// A SelectedIndex of -1 means no rule is chosen, and then only the base handling runs.
			if (this.cboRule.SelectedIndex != -1)
			{
				ModalWindowButtonTypes? result = null;
				RuleModel selectedRule = (RuleModel)this.cboRule.SelectedItem;
				WorkflowRule configuredRule = this.GetConfiguredRule();
				// Switching away from an already configured rule asks the user first. Cancel puts
				// the configured rule's UID back in the combo box. OK drops the configured action
				// and marks the control unconfigured. Without the prompt, result stays null and
				// neither branch runs.
				if (this.IsConfigured && selectedRule.UID != configuredRule.UID)
				{
					result = ModalWindow.ShowMessage(this.FormsWizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Strings.strWarning, Strings.wrnChangeConfiguredRule, ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel);
				}

				if (result == ModalWindowButtonTypes.Cancel && result.HasValue == true)
				{
					this.cboRule.SelectedValue = configuredRule.UID;
				}
				else if (result == ModalWindowButtonTypes.OK && result.HasValue == true)
				{
					configuredRule.Action = null;
					this.IsConfigured = false;
				}
			}

			base.SelectionChanged();
		}


		/// <summary>
		/// Change the order of an item
		/// </summary>
		/// <param name="oldIndex"></param>
		/// <param name="newIndex"></param>
		protected override void ItemMoved(int oldIndex, int newIndex)
		{
			// oldIndex and newIndex index the flat list of configured actions, which is the same
			// order the groups are built from.
			HandlerItemCollection actions = this.GetConfiguredActions();
			IHandlerItem item = actions[oldIndex];

			// If we are moving a worklist item we need to move its parent as well
			Group groupOfMovedItem = this._groupHandler.GetGroup(item);

			// A single action moves on its own; afterwards the groups are rebuilt and only its
			// deployed flag is rechecked.
			if (item is ActionModel)
			{
				ActionModel action = (ActionModel)item;
				actions.Remove(action);

				actions.Insert(newIndex, action);
				this._groupHandler.CreateGroups(actions, false);
				this.UpdateActionDeployedState(action);
			}
			else if (item is ConditionModel)
			{
				// Find nex prev group
				int index = this._groupHandler.Groups.IndexOf(groupOfMovedItem);
				// A condition moves its whole group past the neighbouring group and ignores the
				// requested newIndex. This needs a group after it when moving down, or before it
				// when moving up. ToggleButtonsState only enables the buttons when there is room
				// in that direction.
				if (oldIndex < newIndex)
				{
					Group group = this._groupHandler.Groups[index + 1];
					// Example: the moved group has StartIndex 2 and EndIndex 5, and the next group
					// has EndIndex 8. Removing three items brings newIndex to 5, and the next
					// group now sits at 2 to 4. Inserting in reverse at 5 leaves the moved items
					// at 5 to 7 in their original order.
					newIndex = group.EndIndex;
					foreach (IHandlerItem i in groupOfMovedItem.Items)
					{
						actions.Remove(i);
						newIndex--;
					}

					for (int i = groupOfMovedItem.Count - 1; i >= 0; i--)
					{
						actions.Insert(newIndex, groupOfMovedItem.Items[i]);
					}
				}
				else
				{
					Group group = this._groupHandler.Groups[index - 1];
					// The moved items come after the previous group, so removing them does not
					// shift its StartIndex. Inserting in reverse at that index keeps their order.
					newIndex = group.StartIndex;
					foreach (IHandlerItem i in groupOfMovedItem.Items)
					{
						actions.Remove(i);
					}

					for (int i = groupOfMovedItem.Count - 1; i >= 0; i--)
					{
						actions.Insert(newIndex, groupOfMovedItem.Items[i]);
					}
				}

				this._groupHandler.CreateGroups(actions, false);

				// We have a condition moving, so we need to update th whole group
				groupOfMovedItem = this._groupHandler.GetGroupByHandlerId(groupOfMovedItem.Handler.DefinitionGuid);
				this.UpdateGroupDeployedState(groupOfMovedItem);
			}

			// Workaround to get the binding to update
			this._itemToSelect = item;
			// Both calls are queued at Background priority, so they run after the list's pending
			// updates. DoSelection then reselects the moved item.
			this.Dispatcher.BeginInvoke(new System.Action(this.MarkConditionHandlers), DispatcherPriority.Background);
			this.Dispatcher.BeginInvoke(new System.Action(this.DoSelection), DispatcherPriority.Background);
		}

		/// <summary>
		/// Disables or enables the up and down buttons depending on item position
		/// </summary>
		protected override void ToggleButtonsState()
		{
			bool canMoveUp = false;
			bool canMoveDown = false;
			IHandlerItem selectedItem = null;
			if (this.lvActions.SelectedItem != null)
			{
				selectedItem = ((IHandlerItem)this.lvActions.SelectedItem);
			}

			this.ClearItemHighlights();

			IClientEventWizardData wizardData = (IClientEventWizardData)this.FormsWizard.WizardData;
			// For a condition, the move buttons act on its whole group. Moves are allowed only in
			// a moveable group that contains this activity's worklist condition.
			if (selectedItem is ConditionModel)
			{

				// Highlight the whole group
				ConditionModel condition = (ConditionModel)selectedItem;
				Group selectedGroup = this._groupHandler.GetGroup(condition);
				if (selectedGroup.ContainsWorklistCondition(wizardData.ActivityName) && selectedGroup.IsMoveable)
				{
					// We have found the worklist condition
					if (selectedGroup.StartIndex > 0)
					{
						canMoveUp = true;
					}

					// This compares the row after the group with the item count, treating the
					// selected row as the group's first row.
					if (this.lvActions.SelectedIndex + selectedGroup.Count < this.lvActions.Items.Count)
					{
						canMoveDown = true;
					}

					// EndIndex is exclusive, so this loop paints every row of the group.
					for (int i = selectedGroup.StartIndex; i < selectedGroup.EndIndex; i++)
					{
						this.lvActions.ListViewItems[i].Background = this._selectedBrush;
					}
				}
			}
			else if (selectedItem is ActionModel)
			{
				ActionModel action = (ActionModel)selectedItem;
				Group selectedGroup = this._groupHandler.GetGroup(action);
				// Only the worklist action of such a group can move, and only within the group's
				// action rows.
				if (selectedGroup.IsWorklistAction(action, wizardData.ActivityName) && selectedGroup.ContainsWorklistCondition(wizardData.ActivityName) && selectedGroup.IsMoveable)
				{
					int pos = selectedGroup.Items.IndexOf(action);
					if (pos > selectedGroup.ActionStart)
					{
						canMoveUp = true;
					}

					// Moving down is blocked when the next item is at ElseIndex, or when pos
					// reaches Items.Count minus ActionStart. For example, with 6 items,
					// ActionStart 1 and ElseIndex -1, pos 4 can move down but pos 5 cannot.
					if ((pos + 1) != selectedGroup.ElseIndex && pos < (selectedGroup.Items.Count - selectedGroup.ActionStart))
					{
						canMoveDown = true;
					}

					int x = this.lvActions.Items.IndexOf(action);
					this.lvActions.ListViewItems[x].Background = this._selectedBrush;

				}
			}

			this.btnMoveDown.IsEnabled = canMoveDown;
			this.btnMoveUp.IsEnabled = canMoveUp;
			// The SelectedIndex and SelectedItem checks come first, so selectedItem is only used
			// when something is selected. Enable is offered for a selected item whose Disable
			// button is off.
			this.btnDisable.IsEnabled = (this.lvActions.SelectedIndex >= 0 && this.lvActions.SelectedItem != null && selectedItem.IsEnabled);
			this.btnEnable.IsEnabled = (this.lvActions.SelectedIndex >= 0 && !this.btnDisable.IsEnabled);
		}
		#endregion
	}
}
