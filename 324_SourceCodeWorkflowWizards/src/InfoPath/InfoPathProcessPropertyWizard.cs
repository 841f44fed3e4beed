using System;
using System.Net;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.Wizards.InfoPath.Resources;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.InfoPath
{
	/// <summary>
	/// Wizard for process-wide InfoPath settings: server and web service fields, start form
	/// template, and cleanup of removed templates.
	/// </summary>
	[ConfigurationName("InfoPath Process Property Wizard")]
	[DisplayName("SourceCode.Workflow.Wizards.InfoPath.Resources.Resource", "InfoPathProcessPropertyWizardDisplayName", typeof(InfoPathProcessPropertyWizard))]
	class InfoPathProcessPropertyWizard : PropertyWizard
	{
		#region Private Members

		private CredentialCache _credentials = null;

		private WelcomePage _welcomePage = null;

		private SummaryPage _summaryPage;
		private AdvancedSettingsPage _advSettingsPage;
		/// <summary>
		/// These types mark the pages around the manage form templates step; nothing in this file
		/// reads them.
		/// </summary>
		private readonly Type beforeManageFormTemplatesPage = typeof(WelcomePage);
		private readonly Type afterManageFormTemplatesPage = typeof(StartWorkflowPage);

		#endregion

		#region Constructors

		public InfoPathProcessPropertyWizard()
		{
			Definition = new InfoPathProcessPropertyWizardDefinition();
		}

		#endregion

		#region Properties

		private InfoPathProcessPropertyWizardDefinition InfoPathProcessSettings
		{
			get
			{
				// Definition is set in the constructor, so this cast only returns null if
				// Definition is replaced with another type.
				return Definition as InfoPathProcessPropertyWizardDefinition;
			}
		}

		private bool HasStartFormTemplate
		{
			get
			{
				// A start template counts only when it exists and passes IsValid.
				return InfoPathProcessSettings.StartFormTemplate != null && InfoPathProcessSettings.StartFormTemplate.IsValid();
			}
		}

		#endregion

		#region Events
		private void InfoPathWizard_WizardModeChanged(object sender, EventArgs e)
		{
			Common.ToggleInfoPathProcessSettingsAdvancedPages(this);
		}
		#endregion

		#region SourceCode.Framework.IPropertyWizard Members

		/// <summary>
		/// Advanced mode is set before the parent check and base.Initialize, because this wizard
		/// has no express mode.
		/// </summary>
		public override void Initialize(WizardInitializeArgs e)
		{
			// Only allow for advanced mode
			SetWizardMode(WizardModes.Advanced);

			// Throw an exception if the parent is not a Process
			if (!(e.Parent is Process)) { throw new Exception(Resource.errorProcessWizardInvalidParent); }

			base.Initialize(e);

			// Get the InfoPath Process Settings FormTemplate credentials
			_credentials = new CredentialCache();
			// Fills the credential cache before AddPages passes it to the process settings pages.
			Common.SetCredentials(InfoPathProcessSettings.FormTemplates, _credentials);

			// Reset all the InfoPathTemplatesMustUpdate flags 
			InfoPathProcessSettings.FormTemplates.ResetAllItemsMustUpdate();

			// If there is a form template - create a new temp copy in the file system
			if (HasStartFormTemplate)
			{
				InfoPathProcessSettings.StartFormTemplate.InitializeXsn(false);
			}

			// Add all the wizard pages
			AddPages();

			// Toggle the advanced settings pages
			TogglePages();

			// Add event handlers
			AddHandlers();
		}

		public override bool Complete()
		{
			bool retValue;
			try
			{
				retValue = base.Complete();
			}
			catch (Exception ex)
			{
				retValue = false;
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
			return retValue;
		}

		public override void Execute(IWizardHostService host)
		{
			try
			{
				base.Execute(host);
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		protected override bool OnFinish(IWizardHostService host)
		{
			try
			{
				bool retValue = base.OnFinish(host);
				if (retValue == false) { return false; }

				// Save the K2 Server Field and Web Service URL
				InfoPathProcessSettings.K2Server = _advSettingsPage.RequiredSettings[typeof(WorkflowServerField)].Clone<K2Field>();
				InfoPathProcessSettings.InfoPathWebServiceSiteUrl = _advSettingsPage.RequiredSettings[typeof(WebServiceField)].Clone<K2Field>();

				// Set the MustUpdate column for each FormTemplate
				SetMustUpdate();

				// Make sure the form templates are centrally hosted
				Common.K2EnableFormTemplates(InfoPathProcessSettings.FormTemplates, false);

				// Delete form templates marked for deletion (and have been published to the server)
				Common.DeleteFormTemplates(InfoPathProcessSettings.FormTemplates);

				// If there are no form templates show the warning
				if (InfoPathProcessSettings.FormTemplates.Count < 1)
				{
					ModalWindowButtonTypes[] buttons = { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No };
					ModalWindowButtonTypes result = Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Warning, string.Format("{0} {1}", Resource.errorProcessNoFormTemplates, Resource.warningProcessNoFormTemplates), buttons);

					if (result == ModalWindowButtonTypes.Yes) { InfoPathProcessPropertyWizardDefinition.RemoveFromProcess(InfoPathProcessSettings.Process); }
				}

				// Check to see if there are validation errors and display them
				WizardPage errorPage = WizardHelper.GetErrorPage(Host, this.Pages);

				// Validation errors keep the wizard open even though templates may already have
				// been published, deleted or removed from the process.
				if (errorPage == null)
				{
					// No validation errors - return true to close the wizard
					return true;
				}
				else
				{
					// Validation errors - navigate to the page with the error and remain on this page so the user can correct the error
					OnNavigateToPage(errorPage, Direction.Back);
					return false;
				}
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		protected override bool OnCancel(IWizardHostService host)
		{
			try
			{
				bool retValue = base.OnCancel(host);

				// Templates marked for deletion are removed even when the user cancels.
				Common.DeleteFormTemplates(InfoPathProcessSettings.FormTemplates);

				return retValue;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
		{
			try
			{
				// Toggle the advanced settings pages
				TogglePages();

				// Advanced pages are toggled before each page change so page visibility follows
				// the current mode.
				return base.OnNavigateToPage(destinationPage, direction);
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		#endregion

		#region Methods

		/*
		 * 1. Add the welcome page
		 * 2. Add the InfoPath process settings pages
		 * 3. Add the wizard summary page
		 */
		private void AddPages()
		{
			// Add the welcome page
			_welcomePage = new WelcomePage(WizardTypes.Process);
			this.Pages.Add(_welcomePage);

			// Add the InfoPath process settings pages
			Common.AddInfoPathProcessSettingsPages(this, InfoPathProcessSettings, _credentials);

			// Get the AdvancedSettingsPage
			_advSettingsPage = Common.GetPage<AdvancedSettingsPage>(this);

			// Summary page that displays selected options
			_summaryPage = new SummaryPage(WizardTypes.Process);
			_summaryPage.ConfigureClientEvent = false;
			_summaryPage.ConfigureClientEventIsVisible = false;
			this.Pages.Add(_summaryPage);

			// Set the start page to be the page after the welcome page
			StartupPage = this.Pages[1];
		}

		/*
		 * This method toggles the advanced InfoPath process settings pages
		 */
		public void TogglePages()
		{
			Common.ToggleInfoPathProcessSettingsAdvancedPages(this);
		}

		/*
		 * Sets the MustUpdate column for each form template
		 */
		private void SetMustUpdate()
		{
			// Only the StartFormTemplate needs to be set because this is the only rule that is added and edited by this wizard
			if (HasStartFormTemplate)
			{
				// Only the start template is marked to be pushed again; the other templates were
				// reset in Initialize.
				InfoPathProcessSettings.StartFormTemplate.MustUpdate = true;
			}
		}

		private void AddHandlers()
		{
			((IPropertyWizard)this).WizardModeChanged += new EventHandler(InfoPathWizard_WizardModeChanged);
		}

		#endregion
	}
}
