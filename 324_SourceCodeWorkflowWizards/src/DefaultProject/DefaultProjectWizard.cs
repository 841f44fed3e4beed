/*
 * Seeds a new project with one process. On a New or NewDelayed run, InitializeWizard takes the
 * parent project and creates a file named Process1.kprx. It fills the file with a DefaultProcess
 * bound to the "Default Process Wizard" configuration, writes it to the project folder as UTF-8,
 * closes it and adds it to the project's files. If a document service is available, it also opens
 * the file. Delayed and executed runs do nothing, and the wizard never offers to configure an
 * existing instance.
 */
using System.IO;
using System.Text;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using SourceCode.Configuration;
using SourceCode.Workflow.Design;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.DefaultProject
{
	[ConfigurationName("Default Project Wizard")]
    [SourceCode.Framework.DisplayName("SourceCode.Workflow.Wizards.Properties.Resources", "DefaultProjectWizardDisplayName", typeof(DefaultProjectWizard))]
    [SourceCode.Framework.Description("SourceCode.Workflow.Wizards.Properties.Resources", "DefaultProjectWizardDescription", typeof(DefaultProjectWizard))]
	public class DefaultProjectWizard : Wizard
	{
		#region Fields

		/// <summary>
		/// The project passed in as the parent on a new run.
		/// </summary>
		private IProject _defaultProject;

		#endregion

		#region Methods

		private void InitializeWizard(WizardInitializeArgs e)
		{
			switch (this.Status)
			{
				case WizardStatus.New:
				case WizardStatus.NewDelayed:
					_defaultProject = e.Parent as IProject;
					IProjectFile pFile = _defaultProject.CreateNewFile();

					pFile.FileName = "Process1.kprx";
					SourceCode.Workflow.Design.DefaultProcess process = new SourceCode.Workflow.Design.DefaultProcess();
					// The definition is looked up by the same configuration name that
					// DefaultProcessWizard declares in its ConfigurationName attribute.
					process.WizardDefinition = new DefaultWizardDefinition(ConfigurationManager.Wizards["Default Process Wizard"]);
					pFile.Content = process;
					// Passing false makes StreamWriter overwrite any existing file of that name
					// rather than append; the writer is disposed before the file is closed and
					// registered.
					using ( StreamWriter sw = new StreamWriter(System.IO.Path.Combine(_defaultProject.FolderPath,pFile.FileName),false,Encoding.UTF8))
						pFile.Save(sw);
					pFile.Close();
					_defaultProject.Files.Add(pFile);
					// Opening the file is optional: without a document service the file is still
					// created and added.
					IDocumentService doc = _defaultProject.GetService(typeof(IDocumentService)) as IDocumentService;
					if (doc != null)
						doc.ShowWindow(pFile.FullFileName);
					break;
				case WizardStatus.Delayed:
				case WizardStatus.Executed:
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


		protected override bool OnCanConfigureInstance(object parent)
		{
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
