/*
 * Shows the project settings page for a project. Each of the four InitializeFor… overrides runs
 * the base step and then InitializeWizard, which takes the parent as the project and adds a new
 * ProjectGeneralPropertyPage built over it. No status check is made, so every initialization path
 * adds a page. The other overrides defer to the base class, and the wizard is offered only for a
 * Process parent.
 */
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Configuration;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.DefaultProject
{
	[ConfigurationName("Export Settings")]
	public class ProjectGeneralPropertyWizard : Wizard
	{
		#region Fields

		private IProject _project;

		#endregion

		#region Methods

		private void InitializeWizard(WizardInitializeArgs e)
		{
            _project = e.Parent as IProject;
            // The project is cast to PersistableContainerObject because the page's constructor
            // takes that type as its data object.
            this.Pages.Add(new ProjectGeneralPropertyPage((PersistableContainerObject)_project));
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
