/*
 * Base for outcome actions. It carries a FinishAction flag that defaults to true and is persisted
 * only when false. At build time it adds helper code files from "Outcome.Action\Helper" and writes
 * two configuration settings: "ActionResult", taken from the parent EventAction's name, and
 * "FinishAction". Load, save and build each call EnsureThatRequiredDataFieldsExists, which keeps a
 * destination-scoped string field "Action Result" on the event's activity.
 */
using System;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Configuration.Support;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Outcome.Base
{
	/// <summary>
	/// An abstract class representing an outcome action.  
	/// </summary>
	public abstract class OutcomeAction : ActionItem
	{
		#region Fields

		private bool _finishAction;
		#endregion

		#region Constructors
		public OutcomeAction()
		{
			// The default is true to match OnSave, which omits true; a saved item without the key
			// therefore loads as true.
			_finishAction = true;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets indicator as to whether this action should finish the task
		/// </summary>
		public bool FinishAction
		{
			get{ return _finishAction; }
			set
			{
				base.OnNotifyPropertyChanged(
					"FinishAction",
					ref _finishAction,
					value
					);
			}
		}
		#endregion

		#region Overridden Methods
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);
			if (content.HasProperty("FinishAction"))
			{
				FinishAction = content.GetPropertyAsBoolean("FinishAction");
			}
			EnsureThatRequiredDataFieldsExists();
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);
			if (_finishAction != true)
			{
				// Only false is stored, so the key's absence means true.
				content.SetProperty("FinishAction", _finishAction);
			}
			EnsureThatRequiredDataFieldsExists();
		}

		protected override void PrepareCodeFiles()
		{
			base.PrepareCodeFiles ();

			if (Extender != null)
			{
				CodeFileResolver cfr = new CodeFileResolver(Extender, @"Outcome.Action\Helper");
				CodeFile[] cfc = cfr.GetCodeFilesFromDisk();
				foreach (CodeFile cf in cfc)
				{
					// Files are matched by FileName, so a name already registered by the base or
					// an earlier call is not added twice.
					if (!Extender.CodeFiles.Contains(cf.FileName))
						Extender.CodeFiles.Add(cf);
				}
			}
		}

		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild ();

			// The parent must be an EventAction. Any other parent type makes the "as" cast below
			// yield null, and reading its Name then throws.
			if (Parent == null)
				throw new NullReferenceException("Parent Null [SourceCode.Workflow.Design.Outcome.Base.Action]");

			EventAction ea = Parent as EventAction;
			//the action result is the name of the event, which is the result of the finish task call.
			Extender.Configuration["ActionResult"] = ConfigSettingFactory.CreateField<string>(ea.Name);

			// The flag reaches the build as a typed bool setting alongside ActionResult.
			Extender.Configuration["FinishAction"] = ConfigSettingFactory.CreateField<bool>(_finishAction);

			EnsureThatRequiredDataFieldsExists();
		}
		#endregion

		#region IEditable Members
		public override T Clone<T>()
		{
			OutcomeAction F = base.Clone<OutcomeAction>();

			if (_finishAction != true)
			{
				// The flag is copied only when it differs from the constructor default of true.
				F.FinishAction = _finishAction;
			}
			return F as T;
		}

		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

		#region Private methods
		private void EnsureThatRequiredDataFieldsExists()
		{
			// Actions not yet attached to an EventAction with an Event are skipped, so no field is
			// created for them.
			if (Parent != null && (Parent as EventAction).Event != null)
			{
				Common.EnsureThatRequiredDataFieldExists((Parent as EventAction).Event.Activity, "Action Result", DataTypes.String, FieldScope.Destination, string.Empty);
			}
		}
		#endregion
	}
}
