/*
 * Provides the summary page of the process simulation wizard. It loads its localized resources
 * when initialized, shows any failure in a message box, and never blocks navigation.
 */
using System;
using System.Windows;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.ProcessSimulation
{
	/// <summary>
	/// Interaction logic for ProcessSimulationSummaryPage.xaml
	/// </summary>
	public partial class ProcessSimulationSummaryPage : WizardPage
	{
		#region Constructor/Deconstructor/Destructor

		public ProcessSimulationSummaryPage()
		{
			this.InitializeComponent();
		}

		#endregion Constructor/Deconstructor/Destructor

		#region Methods

		/// <summary>
		/// An exception from base initialization or resource loading is shown to the user instead
		/// of being rethrown.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			try
			{
				base.OnInitialized(e);

				this.Enabled = true;

				Common.InitializeResources(this);
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ex.Message);
			}
		}

		/// <summary>
		/// Always returns true, so entering and leaving the page is never refused.
		/// </summary>
		protected override bool OnActivate()
		{
			return true;
		}

		protected override bool OnDeactivate()
		{
			return true;
		}

		#endregion Methods

	} // End: Class
} // End: Namespace
