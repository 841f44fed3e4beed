/*
 * Records what runs when a handler's condition matches: the action, its condition and handler, the
 * previous handler, the neighbouring action IDs and a WorkflowMapping list. Every change goes
 * through OnNotifyPropertyChanged, and the Mappings list is created on first read with this action
 * as owner. OnSave, OnLoad and Clone cover the same seven values, and saving skips empty GUIDs and
 * an empty list.
 */
namespace SourceCode.Workflow.Design.Forms
{
	using System;
	using System.Collections;

	using SourceCode.Framework;

	/// <summary>
	/// The actions that are run when the condition is matched for a 
	/// particular handler.
	/// </summary>
	public class WorkflowAction : PersistableContainerObject
	{
		private Guid _conditionID;
		private Guid _previousHandlerID;
		private Guid _handlerID;
		private Guid _precedingActionID;
		private Guid _followingActionID;
		/// <summary>
		/// When a mapping's Container is this action, WorkflowMapping.ContainedList returns this
		/// list.
		/// </summary>
		private PersistableObjectList<WorkflowMapping> _mappings;
		private Guid _actionID;

		/// <summary>
		/// The ID of the action object being run for this event.
		/// </summary>
		public Guid ActionID
		{
			get
			{
				return _actionID;
			}
			set
			{
				OnNotifyPropertyChanged("ActionID", ref _actionID, value);
			}
		}

		/// <summary>
		/// The ID of the condition for which we match.
		/// </summary>
		public Guid ConditionID
		{
			get
			{
				return _conditionID;
			}
			set
			{
				OnNotifyPropertyChanged("ConditionID", ref _conditionID, value);
			}
		}

		/// <summary>
		/// The ID of the handler that this overrides.
		/// </summary>
        public Guid HandlerID
        {
            get
            {
                return _handlerID;
            }
            set
            {
                OnNotifyPropertyChanged("HandlerID", ref _handlerID, value);
            }
        }

		public Guid PreviousHandlerID
		{
			get
			{
				return _previousHandlerID;
			}
			set
			{
				OnNotifyPropertyChanged("PreviousHandlerID", ref _previousHandlerID, value);
			}
		}

		public Guid PrecedingActionID
		{
			get
			{
				return _precedingActionID;
			}
			set
			{
				OnNotifyPropertyChanged("PrecedingActionID", ref _precedingActionID, value);
			}
		}

		public Guid FollowingActionID
		{
			get
			{
				return _followingActionID;
			}
			set
			{
				OnNotifyPropertyChanged("FollowingActionID", ref _followingActionID, value);
			}
		}

		public PersistableObjectList<WorkflowMapping> Mappings
		{
			get
			{
				if (null == _mappings)
				{
					// Reading Mappings on a new action gives an empty list owned by this action.
					// It is created through the same notification path as a setter.
					OnNotifyPropertyChanged("Mappings", ref _mappings, new PersistableObjectList<WorkflowMapping>(this));
				}
				return _mappings;
			}
			set
			{
				OnNotifyPropertyChanged("Mappings", ref _mappings, value);
			}
		}

		protected override IEnumerable ContainedList
		{
			// Returns null, so this action reports no sibling list of its own.
			get { return null; }
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Saving skips any GUID equal to Guid.Empty and a missing or empty mapping list.
			// Loading then leaves those properties unchanged, so on a fresh object they stay
			// empty.
			if (_actionID != Guid.Empty)
			{
				content.SetProperty("ActionID", ActionID);
			}
			if (_conditionID != Guid.Empty)
			{
				content.SetProperty("ConditionID", ConditionID);
			}
			if (_handlerID != Guid.Empty)
			{
				content.SetProperty("HandlerID", HandlerID);
			}
			if (_precedingActionID != Guid.Empty)
			{
				content.SetProperty("PrecedingActionID", PrecedingActionID);
			}
			if (_followingActionID != Guid.Empty)
			{
				content.SetProperty("FollowingActionID", FollowingActionID);
			}
			// Checking the field rather than the property avoids creating an empty list only to
			// save it.
			if (_mappings != null && _mappings.Count > 0)
			{
				content.SetListProperty("Mappings", Mappings);
			}
			if (_previousHandlerID != Guid.Empty)
			{
				content.SetProperty("PreviousHandlerID", PreviousHandlerID);
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("ActionID"))
			{
				ActionID = content.GetPropertyAsGuid("ActionID");
			}
			if (content.HasProperty("ConditionID"))
			{
				ConditionID = content.GetPropertyAsGuid("ConditionID");
			}
			if (content.HasProperty("HandlerID"))
			{
				HandlerID = content.GetPropertyAsGuid("HandlerID");
			}
			if (content.HasProperty("PrecedingActionID"))
			{
				PrecedingActionID = content.GetPropertyAsGuid("PrecedingActionID");
			}
			if (content.HasProperty("FollowingActionID"))
			{
				FollowingActionID = content.GetPropertyAsGuid("FollowingActionID");
			}
			if (content.HasProperty("Mappings"))
			{
				// Loads into the list the getter provides, and the getter creates it if none
				// exists yet.
				content.GetListProperty("Mappings", Mappings);
			}
			if (content.HasProperty("PreviousHandlerID"))
			{
				PreviousHandlerID = content.GetPropertyAsGuid("PreviousHandlerID");
			}
		}

		public override T Clone<T>()
		{
			WorkflowAction clonedAction = base.Clone<WorkflowAction>();

			// All six GUIDs are copied directly. Each mapping is deep-cloned into the clone's own
			// list, so editing the clone's mappings leaves this action's mappings unchanged.
			clonedAction.ActionID = this._actionID;
			clonedAction.ConditionID = this._conditionID;
			clonedAction.HandlerID = this._handlerID;
			clonedAction.PrecedingActionID = this._precedingActionID;
			clonedAction.FollowingActionID = this._followingActionID;
			clonedAction.PreviousHandlerID = this._previousHandlerID;

			if (this._mappings != null && _mappings.Count > 0)
			{
				foreach (WorkflowMapping mapping in this.Mappings)
				{
					clonedAction.Mappings.Add(mapping.Clone<WorkflowMapping>());
				}
			}

			return clonedAction as T;
		}
	}
}
