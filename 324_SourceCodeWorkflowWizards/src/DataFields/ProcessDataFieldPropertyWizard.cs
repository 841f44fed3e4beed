/*
 * Defines a property wizard for data fields whose parent must be a Process. Each of the four
 * initialization overrides (new, new delayed, delayed, re-execution) first runs the matching base
 * initializer and then calls InitializeWizard, which adds one DataFieldsPropertyPage. The
 * remaining overrides hand straight back to the base Wizard.
 */
using System.Diagnostics.CodeAnalysis;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Wizards.DataFields.NewDataFieldWizardPages;

namespace SourceCode.Workflow.Wizards.DataFields
{
	class ProcessDataFieldPropertyWizard : Wizard
	{
		/// <summary>
		/// Runs the same way for every initialization path. The status switch has only empty
		/// branches, so no status changes the outcome and the page is always added.
		/// </summary>
		private void InitializeWizard( WizardInitializeArgs e )
		{
			switch ( base.Status )
			{
				case WizardStatus.New:
					{
						break;

					}
				case WizardStatus.NewDelayed:
					{
						break;

					}
				case WizardStatus.Delayed:
					{
						break;

					}
				case WizardStatus.Executed:
					{
						break;


					}
			}
			// The property page is the wizard's only page. Each call to InitializeWizard adds a
			// new instance of it.
			base.Pages.Add(new DataFieldsPropertyPage());
		}
		public override void InitializeForNewExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewExecution(e);

			this.InitializeWizard(e);
		}
		public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewDelayedExecution(e);

			this.InitializeWizard(e);
		}
		public override void InitializeForDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForDelayedExecution(e);

			this.InitializeWizard(e);
		}
		public override void InitializeForReExecution(WizardInitializeArgs e)
		{
			base.InitializeForReExecution(e);

			this.InitializeWizard(e);
		}
		/// <summary>
		/// Allow users to navigate to any page until they are sure they want to save the Wizard.
		/// </summary>
		/// <returns></returns>
		public override bool Complete()
		{
			return base.Complete();
		}
		protected override bool OnFinish(IWizardHostService host)
		{
			return base.OnFinish(host);
		}
		protected override bool OnCancel(IWizardHostService host)
		{
			return base.OnCancel(host);
		}
		/// <summary>
		/// Returns true only when the parent is a Process, so this wizard cannot be used on any
		/// other kind of object.
		/// </summary>
		protected override bool OnCanConfigureInstance(object parent)
		{
			if (parent is Process)
			{
				return true;
			}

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
	}
}
