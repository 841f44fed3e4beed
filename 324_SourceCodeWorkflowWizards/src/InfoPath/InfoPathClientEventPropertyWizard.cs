using System;
using System.Net;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Wizards.InfoPath.Resources;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.InfoPath
{
	/// <summary>
	/// Wizard for a single InfoPath client event: attaches or edits that event's form template and
	/// updates the shared process form settings it depends on.
	/// </summary>
	[ConfigurationName("InfoPath Client Event Property Wizard")]
	[DisplayName("SourceCode.Workflow.Wizards.InfoPath.Resources.Resource", "InfoPathClientEventPropertyWizardDisplayName", typeof(InfoPathClientEventPropertyWizard))]
	class InfoPathClientEventPropertyWizard : PropertyWizard
	{
		#region Private Members

		/// <summary>
		/// Whether the process already had InfoPath settings when the wizard opened;
		/// Common.InitializeProcessSettings may create them.
		/// </summary>
		private bool _hasInfoPathProcessSettings = false;
		/// <summary>
		/// Set by EventItem_PropertyChanged only when one valid template replaces another;
		/// TogglePages clears it after refreshing the save form settings.
		/// </summary>
		private bool _formTemplateChanged = false;
		private InfoPathProcessPropertyWizardDefinition _infoPathProcessSettings;
		private InfoPathClientEvent _infoPathClientEvent;
		private CredentialCache _credentials = null;

		private WelcomePage _welcomePage = null;

		private SummaryPage _summaryPage;

		#endregion

		#region Constructors

		public InfoPathClientEventPropertyWizard()
		{
			Definition = new InfoPathClientEventPropertyWizardDefinition();
		}

		#endregion

		#region Properties

		private bool HasFormTemplate
		{
			get
			{
				// A template counts only if the event item exists and the template passes IsValid,
				// so an empty or half-built template is treated as absent.
				return _infoPathClientEvent != null && _infoPathClientEvent.EventItem != null && _infoPathClientEvent.EventItem.FormTemplate != null && _infoPathClientEvent.EventItem.FormTemplate.IsValid();
			}
		}

		#endregion

		#region Event Handlers

		/*
		 * Checks to see if the FormTemplate changed (either on CreateFormTemplate or SelectFormTemplate)
		 * and if so sets a flag to update the save form settings
		 */
		private void EventItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Picking a first template, where the old value is null or invalid, does not set the
			// flag, so save form settings are refreshed only on a switch between valid templates.
			if ((e.PropertyName.CompareTo("FormTemplate") == 0) && (e.OldValue != null) && (e.OldValue as FormTemplateItem).IsValid() && (e.NewValue != null) && (e.NewValue as FormTemplateItem).IsValid())
			{
				_formTemplateChanged = true;
			}
		}

		#endregion

		#region SourceCode.Framework.IPropertyWizard Members

		public override void Initialize(WizardInitializeArgs e)
		{
			// Throw an exception if the parent is not an InfoPathClientEvent
			if (!(e.Parent is InfoPathClientEvent)) { throw new Exception(Resource.errorClientEventWizardInvalidParent); }

			// The parent type check runs before base.Initialize, so a wrong parent fails before
			// any base setup happens.
			base.Initialize(e);

			// Get the InfoPathClientEvent
			_infoPathClientEvent = e.Parent as InfoPathClientEvent;

			// Make sure there is an OnFormSuccess rule and a FormAvailable or BeforeCompleting rule defined 
			// This is in case the event was dropped from the toolbox and doesn't have the rules
			_infoPathClientEvent.AddInfoPathSucceedingRule();

			// Determine if InfoPath process settings exist
			_hasInfoPathProcessSettings = InfoPathProcessPropertyWizardDefinition.Exists(_infoPathClientEvent.Activity.Process);

			// Initialize InfoPath Process Settings used when the user adds a new InfoPath template
			_infoPathProcessSettings = Common.InitializeProcessSettings(_infoPathClientEvent.Activity.Process);

			// Get the InfoPath Process Settings FormTemplate credentials
			_credentials = new CredentialCache();
			// Credentials must be filled before AddPages, because the same cache is passed to the
			// event pages.
			Common.SetCredentials(_infoPathProcessSettings.FormTemplates, _credentials);

			// Reset all the InfoPathTemplatesMustUpdate flags 
			_infoPathProcessSettings.FormTemplates.ResetAllItemsMustUpdate();

			// If the client event already has an InfoPath form - create a new temp copy in the file system
			if (HasFormTemplate)
			{
				// The event's template gets its temporary file copy before the pages that use it
				// are built.
				_infoPathClientEvent.EventItem.FormTemplate.InitializeXsn(false);
			}

			// Add all the wizard pages
			AddPages();

			// Update the save form settings if the form template changed
			TogglePages();

			// Add event handlers
			AddHandlers();

			// Set the start page to be the page after the welcome page
			StartupPage = this.Pages[1];
			// Set the wizard mode
			if (_infoPathClientEvent.EventItem.RunWizardInAdvanced)
			{
				// The mode saved in OnFinish is restored here, so the wizard reopens in the mode
				// last used.
				SetWizardMode(WizardModes.Advanced);
			}
			else
			{
				SetWizardMode(WizardModes.Express);
			}
		}

		public override bool Complete()
		{
			bool retValue;
			try
			{
				// Any exception is shown to the user and reported as false rather than passed to
				// the host.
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
				// Base validation failed, so none of the template publishing or deletion below
				// runs.
				if (retValue == false) { return false; }

				// Save the wizard mode
				_infoPathClientEvent.EventItem.RunWizardInAdvanced = (WizardMode == WizardModes.Advanced);

				// Set the MustUpdate column for each FormTemplate
				SetMustUpdate();

				// Make sure the form templates are centrally hosted
				Common.K2EnableFormTemplates(_infoPathProcessSettings.FormTemplates);

				// Delete form templates marked for deletion (and have been published to the server)
				Common.DeleteFormTemplates(_infoPathProcessSettings.FormTemplates);

				// Check to see if there are validation errors and display them
				WizardPage errorPage = WizardHelper.GetErrorPage(Host, this.Pages);

				// These checks run after templates are enabled and deleted, so the wizard can stay
				// open after those changes were already made.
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
				// Templates marked for deletion are removed on cancel as well as on finish; this
				// runs after the base cancel and whatever it returns.
				Common.DeleteFormTemplates(_infoPathProcessSettings.FormTemplates);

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
				// Update the save form settings if the form template changed
				TogglePages();

				// Save form settings are refreshed before every page change so the next page shows
				// them for the current template.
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

		private void AddPages()
		{
			// Add welcome page
			_welcomePage = new WelcomePage(WizardTypes.Client);
			this.Pages.Add(_welcomePage);

			// Add pages
			Common.AddInfoPathClientEventPages(Pages, _infoPathClientEvent, Host, _credentials, false, false, true, null);

			// Add summary page
			_summaryPage = new SummaryPage(WizardTypes.Client);
			// The summary page stays hidden here, while the process wizard keeps its summary page
			// visible.
			_summaryPage.ConfigureClientEvent = false;
			_summaryPage.Visible = false;
			this.Pages.Add(_summaryPage);
		}

		/*
		 * This method updates the save form settings of the client event
		 * when the form template has changed
		 */
		public void TogglePages()
		{
			// Determine if the form template has changed since the original application
			// If so update the save form settings of the client event
			if (_formTemplateChanged)
			{
				// Common.UpdateSaveFormSettings runs at most once per template change because the
				// flag is cleared straight after.
				Common.UpdateSaveFormSettings(_infoPathClientEvent, this.Host);

				_formTemplateChanged = false;
			}
		}

		/*
		 * Sets the MustUpdate column for each form template
		 */
		private void SetMustUpdate()
		{
			// Only the FormTemplate rule needs to be set because this is the only rule that is added and edited by the wizard
			if (HasFormTemplate)
			{
				// Marks the event's template to be pushed again on deploy; the other templates
				// were reset in Initialize.
				_infoPathClientEvent.EventItem.FormTemplate.MustUpdate = true;
			}
		}

		private void AddHandlers()
		{
			// The handler is added after TogglePages has run in Initialize, so template changes
			// made before that point are not tracked.
			_infoPathClientEvent.EventItem.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(EventItem_PropertyChanged);
		}

		#endregion
	}
}
