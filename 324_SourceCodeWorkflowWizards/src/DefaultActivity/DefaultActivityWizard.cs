/*
 * Defines a wizard that places a default activity into a process: it may be configured only under
 * an Authoring.Process, and each of its four initialization entry points runs the base
 * initialization and then shared setup. For a new or new-delayed run that setup creates a
 * Design.DefaultActivity bound to this wizard's definition and adds it to the container process;
 * for a delayed or executed run it reuses the activity passed in as the parent.
 */
using System.Diagnostics.CodeAnalysis;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.DefaultActivity
{
	[ConfigurationName("Default Activity Wizard")]
	[DisplayName("SourceCode.Workflow.Wizards.DefaultActivity.Resources.Resource", "DefaultActivityWizardDisplayName", typeof(DefaultActivityWizard))]
	[Description("SourceCode.Workflow.Wizards.DefaultActivity.Resources.Resource", "DefaultActivityWizardDescription", typeof(DefaultActivityWizard))]
	[global::System.Drawing.ToolboxBitmap(typeof(DefaultActivityWizard), "Resources.DefaultActivity.ico")]
	public class DefaultActivityWizard : Wizard
	{
		#region Fields

		/// <summary>
		/// Activity this wizard works on, created for new runs or taken from the parent for delayed
		/// and executed runs; it stays null for any other status.
		/// </summary>
		private Design.DefaultActivity _defaultActivity;

		#endregion Fields

		#region Constructors

		public DefaultActivityWizard()
		{
			// The definition is assigned here so it exists before any initialize override links it
			// to a new activity.
			Definition = new DefaultActivityWizardDefinition();
		}

		#endregion Constructors

		#region Virtual Method Members

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "e is never null here.")]
		public override void InitializeForNewExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewExecution(e);
			InitializeWizard(e);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "e is never null here.")]
		public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewDelayedExecution(e);
			InitializeWizard(e);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "e is never null here.")]
		public override void InitializeForDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForDelayedExecution(e);
			InitializeWizard(e);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "e is never null here. Checked by base.")]
		public override void InitializeForReExecution(WizardInitializeArgs e)
		{
			base.InitializeForReExecution(e);
			InitializeWizard(e);
		}

		/// <summary>
		/// Returns true only when the parent is an Authoring.Process, because new-run setup adds
		/// the activity to that process's Activities.
		/// </summary>
		protected override bool OnCanConfigureInstance(object parent)
		{
			if (parent is Authoring.Process)
			{
				return true;
			}
			return false;
		}

		private void InitializeWizard(WizardInitializeArgs e)
		{
			switch (Status)
			{
				case WizardStatus.NewDelayed:
				case WizardStatus.New:
					// Both new statuses are recorded on the definition as NewDelayed.
					Definition.Status = WizardStatus.NewDelayed;
					_defaultActivity = new Design.DefaultActivity { WizardDefinition = Definition };
					(ContainerObject as Authoring.Process).Activities.Add(_defaultActivity);
					WizardHelper.CheckForActivityDefaultDestinationRule(_defaultActivity);
					break;
				case WizardStatus.Delayed:
				case WizardStatus.Executed:
					if (e.Parent is Design.DefaultActivity)
					{
						_defaultActivity = e.Parent as Design.DefaultActivity;
					}
					break;
			}
		}

		#endregion Virtual Method Members
	}
}
