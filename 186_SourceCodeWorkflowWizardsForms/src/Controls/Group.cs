/*
 * Describes one handler's run of items inside the flat handler item list. Items holds those items,
 * while StartIndex and EndIndex locate them in the list; EndIndex is exclusive, since Count is
 * their difference. ActionStart and ElseIndex are positions relative to the group and stay -1
 * until set. The worklist checks recognise the condition and the CLR method action that tie the
 * group to an activity, and CheckIds compares the group with saved IDs. Index and IsNew are
 * computed on every read, from the owning GroupHandler and from the items.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Workflow.Wizards.Forms.ViewModels;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
	internal class Group
	{
		private List<IHandlerItem> _items = null;

		public Group()
		{
			this.ElseIndex = -1;
			this.ActionStart = -1;
			this._items = new List<IHandlerItem>();
		}

		#region Methods - Items
		/// <summary>
		/// Returns the first worklist action for the activity, or null when there is none.
		/// </summary>
		public ActionModel GetWorklistAction(string activityFullname)
		{
			foreach (IHandlerItem item in this._items)
			{
				if (item is ActionModel)
				{
					ActionModel action = (ActionModel)item;
					if (this.IsWorklistAction(action, activityFullname))
					{
						return action;
					}
				}
			}

			return null;
		}

		public ConditionModel GetWorklistCondition(string activityFullname)
		{
			foreach (IHandlerItem item in this._items)
			{
				if (item is ConditionModel)
				{
					ConditionModel condition = (ConditionModel)item;
					if (this.IsWorklistCondition(condition, activityFullname))
					{
						return condition;
					}
				}
			}

			return null;
		}

		public void MoveItem(int oldIndex, int newIndex, HandlerItemCollection list)
		{
			// Both indexes are relative to StartIndex. For example, StartIndex 4, oldIndex 1 and
			// newIndex 3 remove list[5] and insert at 7, so the item lands at group position 3 and
			// the items in between shift up.
			int itemIndex = this.StartIndex + oldIndex;
			IHandlerItem item = list[itemIndex];
			list.RemoveAt(itemIndex);
			list.Insert(newIndex + this.StartIndex, item);
		}

		public IHandlerItem GetItemById(Guid id)
		{
			foreach (IHandlerItem item in this._items)
			{
				if (item.ID == id)
				{
					return item;
				}
			}

			return null;
		}
		#endregion

		#region Methods
		public bool IsWorklistAction(ActionModel actionItem, string activityFullname)
		{
			SourceCode.Forms.Authoring.Eventing.Action action = (SourceCode.Forms.Authoring.Eventing.Action)actionItem.InnerItem;
			// All three conditions must hold: the action is a CLR assembly method call, its method
			// is GroupHandler's ActionName, and its ActivityFullName property equals the activity.
			return action.ActionType == ActionType.ClrAssemblyMethod && action.Method == this.GroupHandler.ActionName && action.Properties["ActivityFullName"] == activityFullname;
		}

		public bool IsWorklistCondition(ConditionModel conditionItem, string activityFullname)
		{
			Condition condition = (Condition)conditionItem.InnerItem;
			// Only a condition made of a single Equals matches. Its left side must be the
			// CurrentWorkflowActivityName function, and its right side's SourceID must be the
			// activity name. Anything else returns false.
			if (condition.Expressions.Count == 1 && condition.Expressions[0] is Equals)
			{
				Equals equals = (Equals)condition.Expressions[0];
				if (equals.Left is PropertyExpression && equals.Right is PropertyExpression)
				{
					PropertyExpression left = (PropertyExpression)equals.Left;
					PropertyExpression right = (PropertyExpression)equals.Right;
					if (left.SourceType == PropertyExpressionSourceType.Function && left.SourceID == "CurrentWorkflowActivityName" && right.SourceID == activityFullname)
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool ContainsWorklistCondition(string activityFullname)
		{
			foreach (IHandlerItem item in this.Items)
			{
				if (item is ConditionModel)
				{
					if (this.IsWorklistCondition((ConditionModel)item, activityFullname))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The copy gets its own Items list but shares the item objects, the Handler and the
		/// GroupHandler.
		/// </summary>
		public Group Clone()
		{
			Group newGroup = new Group();
			newGroup.ActionStart = this.ActionStart;
			newGroup.ElseIndex = this.ElseIndex;
			newGroup.EndIndex = this.EndIndex;
			newGroup.GroupHandler = this.GroupHandler;
			newGroup.Handler = this.Handler;
			newGroup.IsMoveable = this.IsMoveable;
			foreach (IHandlerItem item in this._items)
			{
				newGroup.Items.Add(item);
			}

			newGroup.StartIndex = this.StartIndex;
			return newGroup;
		}

		public bool CheckIds(Guid handlerId, Guid actionId, Guid conditionId)
		{
			// This counts matches of the action ID and the condition ID, and the result is true
			// only for exactly two matches plus a DefinitionGuid equal to handlerId. For example,
			// finding the action once and the condition once gives 2. The loop stops once the
			// action ID matches twice.
			int index = 0;
			foreach (IHandlerItem item in this._items)
			{
				if (item.ID == actionId)
				{
					index++;
					if (index > 1)
					{
						break;
					}
				}

				if (item.ID == conditionId)
				{
					index++;
				}
			}

			return index == 2 && this.Handler.DefinitionGuid == handlerId;
		}
		#endregion

		#region Properties
		public int StartIndex { get; set; }
		public int EndIndex { get; set; }
		public int ElseIndex { get; set; }
		public int ActionStart { get; set; }
		public bool IsMoveable { get; set; }
		public List<IHandlerItem> Items
		{
			get
			{
				return this._items;
			}
		}

		public Handler Handler { get; set; }

		public int Index
		{
			get
			{
				// The result is -1 when this group is not in GroupHandler.Groups, which is the
				// case for a Clone.
				return this.GroupHandler.Groups.IndexOf(this);
			}
		}

		public int Count
		{
			get
			{
				return this.EndIndex - this.StartIndex;
			}
		}

		public bool IsNew
		{
			get
			{
				// A group counts as new as soon as any of its actions is new; conditions are not
				// considered.
				foreach (IHandlerItem item in this._items)
				{
					if (item is ActionModel && ((ActionModel)item).IsNew)
					{
						return true;
					}
				}

				return false;
			}
		}

		internal GroupHandler GroupHandler { get; set; }
		#endregion
	}
}
