using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;


using SourceCode.Framework;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations.Rule;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Validation;

using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using WizardResources = SourceCode.Workflow.Wizards.Resources;

namespace SourceCode.Workflow.Wizards.Escalations
{
	/// <summary>
	/// Interaction logic for EscalationRuleIntervalPage.xaml
	/// </summary>
	public partial class EscalationRuleIntervalPage : WizardPage
	{
		public EscalationRuleIntervalPage(Escalation escalation)
			: base(escalation)
		{
			// Required to initialize variables
			InitializeComponent();

			// Initialize resources (All text for this page)
			InitializeResources();

			PageHelpIndex = "38012";
		}

		/// <summary>
		/// Called when this page becomes the current page
		/// </summary>
		/// <returns>
		/// 	<value>True</value> if successful, otherwise <value>False</value>
		/// </returns>
		protected override bool OnActivate()
		{
			// Nothing is loaded or saved here; the page has no controls bound to the escalation.
			return true;
		}

		/// <summary>
		/// Called when another page requests to become the current page
		/// </summary>
		/// <returns>
		/// 	<value>True</value> if successful, otherwise <value>False</value>
		/// </returns>
		protected override bool OnDeactivate()
		{
			return true;
		}

		/// <summary>
		/// Called when validate is requested
		/// </summary>
		/// <returns>
		/// 	<value>True</value> if successful, otherwise <value>False</value>
		/// </returns>
		protected override bool OnValidate()
		{
			// This page always fails validation, so the wizard cannot pass it while it holds only
			// its layout.
			return false;
		}

		public PropertyWizard baseWizard
		{
			set { Wizard = value; }
		}

		#region Private methods

		/// <summary>
		/// Initializes the resources (All text for this page).
		/// </summary>
		private void InitializeResources()
		{
			try
			{
				using(ResManager resource = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
				{
					resource.InitializeResources(this);
				}
			}
			catch(Exception ex)
			{
				// If the text cannot be loaded, the error is shown to the user and the page is
				// still built.
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, WizardResources.MessageBoxTitle_General, ex.Message.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
			}
		}

		#endregion

		#region Private properties

		private Escalation EscItem
		{
			// This is null if the data object is not an Escalation.
			get { return DataObject as Escalation; }
		}
		#endregion

	}
}
