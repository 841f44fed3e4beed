/*
 * Holds the design-time settings for opening a view from a workflow rule: the view and its method,
 * its instance, the handler, the neighbouring action IDs, and two WorkflowMapping lists for
 * parameters and results. Every property change goes through OnNotifyPropertyChanged, and the two
 * lists are created on first read with this action as their owner. OnSave, OnLoad and Clone each
 * walk the same nine values, so a saved and reloaded action, or a cloned one, matches the
 * original.
 */
namespace SourceCode.Workflow.Design.Forms
{
	using System;
	using System.Collections;

	using SourceCode.Framework;

	/// <summary>
	/// Action to actually fire off the view.
	/// </summary>
	public class ViewAction : PersistableContainerObject
	{
		private Guid _handlerID;
		/// <summary>
		/// Preceding and following action IDs are left out of the saved content when they equal
		/// Guid.Empty.
		/// </summary>
		private Guid _precedingActionID;
		private Guid _followingActionID;
		private PersistableObjectList<WorkflowMapping> _parameters;
		private PersistableObjectList<WorkflowMapping> _results;
		private string _viewName;
		private Guid _viewGuid;
		private string _viewMethod;
		/// <summary>
		/// Backs the InstanceGuid property and is saved under the name InstanceGuid.
		/// </summary>
		private Guid _instanceID;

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


		public PersistableObjectList<WorkflowMapping> Parameters
		{
			get
			{
				// Created lazily, so a list that is never used is not saved. The new list is owned
				// by this action, and its creation goes through the same change notification as a
				// setter.
				if (null == _parameters)
				{
					OnNotifyPropertyChanged("Parameters", ref _parameters, new PersistableObjectList<WorkflowMapping>(this));
				}
				return _parameters;
			}
			set
			{
				OnNotifyPropertyChanged("Parameters", ref _parameters, value);
			}
		}

		/// <summary>
		/// The results
		/// </summary>
		public PersistableObjectList<WorkflowMapping> Results
		{
			get
			{
				if (null == _results)
				{
					// Created on first read in the same way as Parameters, with this action as
					// owner.
					OnNotifyPropertyChanged("Results", ref _results, new PersistableObjectList<WorkflowMapping>(this));
				}
				return _results;
			}
			set
			{
				OnNotifyPropertyChanged("Results", ref _results, value);
			}
		}

		public string ViewName
		{
			get
			{
				return _viewName;
			}
			set
			{
				OnNotifyPropertyChanged("ViewName", ref _viewName, value);
			}
		}

		public Guid ViewGuid
		{
			get
			{
				return _viewGuid;
			}
			set
			{
				OnNotifyPropertyChanged("ViewGuid", ref _viewGuid, value);
			}
		}

		public string ViewMethod
		{
			get
			{
				return _viewMethod;
			}
			set
			{
				OnNotifyPropertyChanged("ViewMethod", ref _viewMethod, value);
			}
		}

		public Guid InstanceGuid
		{
			get
			{
				return _instanceID;
			}
			set
			{
				OnNotifyPropertyChanged("InstanceGuid", ref _instanceID, value);
			}
		}


		protected override IEnumerable ContainedList
		{
			// Returns null, so this action reports no sibling list, unlike EventingItem and
			// WorkflowMapping.
			get { return null; }
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Each value is saved only when it is set: empty GUIDs, null or empty strings, and
			// null or empty lists are left out. OnLoad then leaves the matching properties at
			// their current values.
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
			// Checking the field rather than the property avoids creating an empty list just to
			// save it.
			if (_parameters != null && _parameters.Count > 0)
			{
				content.SetListProperty("Parameters", Parameters);
			}
			if (_results != null && _results.Count > 0)
			{
				content.SetListProperty("Results", Results);
			}
			if (!string.IsNullOrEmpty(_viewName))
			{
				content.SetProperty("ViewName", ViewName);
			}
			if (_viewGuid != Guid.Empty)
			{
				content.SetProperty("ViewGuid", ViewGuid);
			}
			if (!string.IsNullOrEmpty(_viewMethod))
			{
				content.SetProperty("ViewMethod", ViewMethod);
			}
			if (_instanceID != Guid.Empty)
			{
				content.SetProperty("InstanceGuid", InstanceGuid);
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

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
			if (content.HasProperty("Parameters"))
			{
				// Reading the Parameters property here creates the list if needed. The saved
				// mappings are loaded into that existing list rather than replacing it.
				content.GetListProperty("Parameters", Parameters);
			}
			if (content.HasProperty("Results"))
			{
				content.GetListProperty("Results", Results);
			}
			if (content.HasProperty("ViewName"))
			{
				ViewName = content.GetPropertyAsString("ViewName");
			}
			if (content.HasProperty("ViewGuid"))
			{
				ViewGuid = content.GetPropertyAsGuid("ViewGuid");
			}
			if (content.HasProperty("ViewMethod"))
			{
				ViewMethod = content.GetPropertyAsString("ViewMethod");
			}
			if (content.HasProperty("InstanceGuid"))
			{
				InstanceGuid = content.GetPropertyAsGuid("InstanceGuid");
			}
		}

		public override T Clone<T>()
		{
			ViewAction clonedAction = base.Clone<ViewAction>();

			clonedAction.HandlerID = this._handlerID;
			clonedAction.PrecedingActionID = this._precedingActionID;
			clonedAction.FollowingActionID = this._followingActionID;

			// Scalars are copied as they are. Each mapping is cloned separately and added to the
			// clone's own lists, which the clone's getters create, so the copy shares no
			// WorkflowMapping with this action.
			if (this._parameters != null && _parameters.Count > 0)
			{
				foreach (WorkflowMapping mapping in this.Parameters)
				{
					clonedAction.Parameters.Add(mapping.Clone<WorkflowMapping>());
				}
			}
			if (this._results != null && _results.Count > 0)
			{
				foreach (WorkflowMapping mapping in this.Results)
				{
					clonedAction.Results.Add(mapping.Clone<WorkflowMapping>());
				}
			}

			clonedAction.ViewName = this._viewName;
			clonedAction.ViewGuid = this._viewGuid;
			clonedAction.ViewMethod = this._viewMethod;
			clonedAction.InstanceGuid = this._instanceID;

			return clonedAction as T;
		}
	}
}
