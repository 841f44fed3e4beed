/*
 * Creates the default process content for a project file and reconnects to it on later runs. Each
 * InitializeFor… override runs the base step and then InitializeWizard. For a New or NewDelayed
 * status, InitializeWizard builds a DefaultProcess tied to the wizard definition, makes it the
 * content of the parent project file and saves that file at once. For a Delayed or Executed
 * status, the parent itself is taken as the process when it is a DefaultProcess. The remaining
 * overrides defer to the Wizard base class.
 */
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Configuration;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.DefaultProcess
{
	/// <summary>
	/// Defines the DefaultProcessWizard wizard.
	/// </summary>
	[ConfigurationName("Default Process Wizard")]
	[SourceCode.Framework.DisplayName("SourceCode.Workflow.Wizards.DefaultProcess.Resources.Resource", "DefaultProcessWizardDisplayName", typeof(DefaultProcessWizard))]
	[SourceCode.Framework.Description("SourceCode.Workflow.Wizards.DefaultProcess.Resources.Resource", "DefaultProcessWizardDescription", typeof(DefaultProcessWizard))]
	public class DefaultProcessWizard : Wizard
	{
		#region Fields
		
		/// <summary>
		/// Holds the process built or found by InitializeWizard; null when neither branch assigns
		/// it.
		/// </summary>
		private SourceCode.Workflow.Design.DefaultProcess _defaultProcess;

		#endregion

		#region Methods

		private void InitializeWizard(WizardInitializeArgs e)
		{
			switch (this.Status)
			{
				case WizardStatus.New:
				case WizardStatus.NewDelayed:


					this.Definition.Status = WizardStatus.New;
					_defaultProcess = new SourceCode.Workflow.Design.DefaultProcess();
					_defaultProcess.WizardDefinition = this.Definition;
					// The parent is taken as the project file that will hold the process, and
					// saving straight away persists the newly created process.
					IProjectFile defaultProcessFile = e.Parent as IProjectFile;
					defaultProcessFile.Content = _defaultProcess;
					defaultProcessFile.Save();
					
					break;
				case WizardStatus.Delayed:
				case WizardStatus.Executed:
					if (e.Parent is SourceCode.Workflow.Design.DefaultProcess)
					{
						_defaultProcess = e.Parent as SourceCode.Workflow.Design.DefaultProcess;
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
