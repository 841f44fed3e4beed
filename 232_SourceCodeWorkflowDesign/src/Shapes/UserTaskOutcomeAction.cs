/*
 * Defines a user task outcome action that, at build time, passes the parent action's name and a
 * finish flag to its execution extender. FinishAction defaults to true, so load, save and clone
 * only carry it when it is false. Load, save and build each call PrepareRequiredDataField. That
 * method adds a hidden internal memo data field named "Action Result" to the owning activity when
 * the activity lacks one, and throws when the parent action has no activity.
 */
using System;
using System.Linq;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Shapes.Execution.Core;

namespace SourceCode.Workflow.Design.Shapes
{
	/// <summary>
	/// UserTask Outcome Action Item Definition class
	/// </summary>
	public class UserTaskOutcomeAction : ActionItem
	{
		const string ACTION_RESULT_DATAFIELD = "Action Result";
		const string CATEGORY_NAME = "Outcomes";

		/// <summary>
		/// Initializes a new instance of the <see cref="UserTaskOutcomeAction"/> class.
		/// </summary>
		public UserTaskOutcomeAction()
		{
			Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.UserTaskOutcomeAction));
			// True is the default; OnSave writes the flag only when it is false, so when the
			// property is absent on load this value stays in place.
			_finishAction = true;
		}

		bool _finishAction;
		/// <summary>
		/// Indicates the if the action should mark the task as completed.
		/// </summary>
		public bool FinishAction
		{
			get { return _finishAction; }
			set { OnNotifyPropertyChanged(nameof(FinishAction), ref _finishAction, value); }
		}

		#region Overrides of PersistableObject

		protected override void OnLoad(Framework.ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("FinishAction"))
				FinishAction = content.GetPropertyAsBoolean("FinishAction");

			PrepareRequiredDataField();
		}

		protected override void OnSave(Framework.ISerializationInfo content)
		{
			base.OnSave(content);

			if (!_finishAction)
				content.SetProperty("FinishAction", _finishAction);

			PrepareRequiredDataField();
		}

		/// <summary>
		/// Creates a detached copy of the action item.
		/// </summary>
		/// <typeparam name="T">The type of action item to create</typeparam>
		/// <returns>A new instance of the action item</returns>
		public override T Clone<T>()
		{
			UserTaskOutcomeAction o = base.Clone<UserTaskOutcomeAction>();

			if (!_finishAction)
				o.FinishAction = _finishAction;

			return o as T;
		}

		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild();

			// The action result is the parent EventAction's name, stored as a single string value.
			Extender.Configuration["ActionResult"] = new K2Field(new ValueTypePart((Parent as EventAction).Name)) { ValueType = typeof(string), IsList = false };
			Extender.Configuration["FinishAction"] = new K2Field(new ValueTypePart(_finishAction)) { ValueType = typeof(bool), IsList = false };

			PrepareRequiredDataField();
		}

		internal void PrepareRequiredDataField()
		{
			// Does nothing when the item has no EventAction parent.
			if (Parent != null && Parent is EventAction)
			{
				Activity act = (Parent as EventAction).Event?.Activity;

				if (act == null)
					throw new InvalidOperationException("Outcome action must be linked to an activity");

				// The match ignores case and counts only internal-scope fields, so a field with
				// the same name in another scope still leads to a new one being added.
				if (!ContainsDestinationField(act, ACTION_RESULT_DATAFIELD))
					act.DataFields.Add(CreateDestinationField());
			}
		}

		internal bool ContainsDestinationField(Activity act, string name)
		{
			if (act == null)
				throw new ArgumentNullException(nameof(act));

			return act.DataFields.Cast<DataField>().Where(x => x.Scope == FieldScope.Internal && x.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault() != null;
		}

		/// <summary>
		/// A hidden, non-on-demand memo field that starts empty and is grouped under the Outcomes
		/// category.
		/// </summary>
		internal DataField CreateDestinationField()
		{
			return new DataField()
			{
				Name = ACTION_RESULT_DATAFIELD,
				Type = DataTypes.Memo,
				Scope = FieldScope.Internal,
				Value = string.Empty,
				OnDemand = false,
				Hidden = true,
				Category = CATEGORY_NAME
			};
		}

		#endregion Overrides of PersistableObject
	}
}
