using System.Drawing;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// Checklist item that wraps a package target, checking it through the action and repairing by
	/// executing the target's own action.
	/// </summary>
	public class TargetAction : Task
	{
		public IAnalyzableAction Action;
		public TargetAction(Target t, IAnalyzableAction action)
		{
			Target = t;
			Action = action;
			// Populate runs before Identifier and Title are set, so the action is tied to this
			// target before the GUI reads the task.
			Action.Populate(Target);

			// Set the values to be used by the Checklist GUI
			Identifier = t.ID;
			Title = new Resolver((System.Xml.XmlAttribute)null, t.ID);
		}

		public Target Target { get; set; }

		/// <summary>
		/// Triggers from the UI when a Quick Repair is requested from the UI
		/// </summary>
		protected override void OnRepair()
		{
			// Execute the Target
			Target.Action.Execute(Target);

			// As Validation is a required step as with any repair, call Validate
			Validate();
		}

		/// <summary>
		/// Triggers when a validate is triggered from the UI or the repair is called.
		/// </summary>
		protected override void OnValidate()
		{
			// Run the check, create a result object with the correct statuses
			new MyResult(this, Action.Check(), Target, Action);
		}

		/// <summary>
		/// This object is returned when the validation has completed
		/// </summary>
		private sealed class MyResult : Result
		{
			private readonly Target Target;
			private readonly IAnalyzableAction Action;

			#region Construction
			public MyResult(Task parent, bool success, Target target, IAnalyzableAction action): base(parent, true)
			{
				// Setup the MyResult properties based on the passed in args
				Target = target;
				Action = action;
				
				IsInformation = false;
				IsSuccess = success;
				IsWarning = !success;
				// Force repair follows the action, so a passing result may still be repaired when
				// the action allows it.
				CanAlwaysRepair = Action.CanForceRepair;
				CanRepair = true;
				CanRepairAll = false;

				// Add this result to the list of results to render in the UI
				Initialize();
			}
			#endregion Construction

			#region GenerateView
			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);
				view.CreateText(Action.CheckTitle).IsBold = true;

				// Since IsWarning is always the inverse of success, this branch matches a failed
				// check.
				if(IsWarning)
				{
					view.CreateText(Resources.Line1Warning).ForeColor = Color.OrangeRed;
					view.CreateText(Action.CheckFailedMessage);
				}
				else
				{
					view.CreateText(Resources.Line1Pass).ForeColor = Color.Green;
					view.CreateText(Action.CheckSucceededMessage);
				}
				// Additional info is shown in both outcomes.
				view.CreateText(Action.CheckAdditionalInfoMessage);
			}
			#endregion GenerateView
		}
	}
}
