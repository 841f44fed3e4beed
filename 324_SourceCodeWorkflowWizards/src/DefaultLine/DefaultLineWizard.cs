/*
 * Configures a standard line between activities of a process. Each of the four InitializeFor…
 * overrides first runs the LineWizard base step and then InitializeWizard, which branches on the
 * wizard's status. A New or NewDelayed run builds a DefaultLine, takes its start and finish
 * activities from the line arguments, ties it to the wizard definition and adds it to the
 * containing process's lines. A Delayed or Executed run picks up the existing line from the
 * parent. The finish, cancel, save and load overrides only defer to the base class.
 */
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Configuration;
using System.Windows;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.DefaultLine
{
	/// <summary>
	/// Defines a LineWizard that can be used to configure a standard Line.
	/// </summary>
	[ConfigurationName("Default Line Wizard")]
	[SourceCode.Framework.DisplayName("SourceCode.Workflow.Wizards.DefaultLine.Resources.Resource", "DefaultLineWizardDisplayName", typeof(DefaultLineWizard))]
	[SourceCode.Framework.Description("SourceCode.Workflow.Wizards.DefaultLine.Resources.Resource", "DefaultLineWizardDescription", typeof(DefaultLineWizard))]
	[ToolboxBitmap(typeof(DefaultLineWizard), "Resources.Line.ico")]
	public class DefaultLineWizard : LineWizard
	{
		#region Fields
		
		/// <summary>
		/// The line this wizard works on; set only by InitializeWizard, and left null when a
		/// delayed or executed run's parent is not a DefaultLine.
		/// </summary>
		SourceCode.Workflow.Design.DefaultLine _defaultLine;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the DefaultLineWizard type in its default configuration.
		/// </summary>
		public DefaultLineWizard()
		{
			// The definition is set here so that InitializeWizard can stamp its status and attach
			// it to a new line.
			this.Definition = new DefaultLineWizardDefinition();
		}

		#endregion

		#region Methods

		private void InitializeWizard(WizardInitializeArgs e)
		{
			LineWizardInitializeArgs args = e as LineWizardInitializeArgs;

			switch (this.Status)
			{
				case WizardStatus.New:
				case WizardStatus.NewDelayed:


					// New and NewDelayed runs both record the definition as New, so both are
					// stored the same way.
					this.Definition.Status = WizardStatus.New;
					_defaultLine = new SourceCode.Workflow.Design.DefaultLine();
					// Without line arguments the line is still created and added, just with no
					// start or finish activity.
					if (args != null)
					{
						_defaultLine.StartActivity = args.StartActivity;
						_defaultLine.FinishActivity = args.FinishActivity;
					}

					_defaultLine.WizardDefinition = this.Definition;

					(this.ContainerObject as SourceCode.Workflow.Authoring.Process).Lines.Add(_defaultLine);
					break;
				case WizardStatus.Delayed:
				case WizardStatus.Executed:
					if (e.Parent is SourceCode.Workflow.Design.DefaultLine)
					{
						_defaultLine = e.Parent as SourceCode.Workflow.Design.DefaultLine;
					}
					break;
				default:
					break;
			}
		}

		public override void InitializeForNewExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewExecution(e);
			InitializeWizard(e);
		}

		public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewDelayedExecution(e);
			InitializeWizard(e);
		}

		public override void InitializeForDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForDelayedExecution(e);
			InitializeWizard(e);
		}

		public override void InitializeForReExecution(WizardInitializeArgs e)
		{
			base.InitializeForReExecution(e);
			InitializeWizard(e);
		}

		public override bool Complete()
		{
			return base.Complete();
		}

		protected override bool OnFinish(IWizardHostService host)
		{
			bool onFinish = base.OnFinish(host);

			return onFinish;
		}

		protected override bool OnCancel(IWizardHostService host)
		{
			return base.OnCancel(host);
		}



		/// <summary>
		/// Only a Process parent can be configured by this wizard; any other parent, including
		/// null, gives false.
		/// </summary>
		protected override bool OnCanConfigureInstance(object parent)
		{
			if (parent is SourceCode.Workflow.Authoring.Process)
				return true;
			else
				return false;
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
		}
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
		}

		#endregion
	}
}
