/*
 * Builds the set of pages for an events property wizard, registers them with the host
 * PropertyWizard, and switches pages on or off depending on the wizard mode. InitializePages
 * creates every page, adds them to the wizard in a fixed order and can pick the startup page.
 * InitializePagesForDisplay must run after that, since it works on the page fields and on the
 * wizard's Pages collection. The metadata page is filled from the definition's current and
 * design-time values both when the pages are created in Create mode and again when navigation
 * reaches it. HasValidPages checks the visible pages, and Dispose releases the pages it created.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SourceCode.Framework;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.SharePoint.Events;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Events.MiniWizardPages;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.SharePoint.Events
{
	internal class EventsCommon : IDisposable
	{
		/// <summary>
		/// Null until InstantiatePages runs, and null again after Dispose.
		/// </summary>
		public ManageAdvancedSettings ManageAdvanceSettings
		{
			get
			{
				return this._manageAdvancedSetting;
			}
		}

		/// <summary>
		/// Only stores the three references. No page exists until InstantiatePages or
		/// InitializePages is called.
		/// </summary>
		public EventsCommon(EventsPropertyWizardDefinition propertyWizardDefinition, WizardData wizardData, PropertyWizard propertyWizard)
		{
			this._propertyWizardDefinition = propertyWizardDefinition;
			this._propertyWizard = propertyWizard;
			this._wizardData = wizardData;
		}

		/// <summary>
		/// Passes false, so the finalizer only clears references and does not dispose the pages.
		/// </summary>
		~EventsCommon()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Creates the pages, then adds them. In advanced mode the startup page is the events
		/// selection settings page and the welcome page's checkbox is ticked to match. Otherwise
		/// the connection settings page is used. When setStartupPage is false, StartupPage is left
		/// as it was.
		/// </summary>
		public void InitializePages(bool setStartupPage)
		{
			this.InstantiatePages();
			this.AddPagesToWizard();
			if (setStartupPage)
			{
				if (this._propertyWizardDefinition.RunAdvancedMode)
				{
					this._propertyWizard.StartupPage = this._eventsSelectionSettingsPage;
					this._welcomePage.chkRunAdvancedMode.IsChecked = new bool?(true);
					return;
				}
				this._propertyWizard.StartupPage = this._connectionSettingsPage;
			}
		}

		/// <summary>
		/// Each call creates fresh instances and overwrites the fields. The advanced settings
		/// manager gets the two server-name fields from GetAdvancedSettings. Only in Create mode do
		/// the connection, events and metadata pages receive the wizard reference and the metadata
		/// values.
		/// </summary>
		public void InstantiatePages()
		{
			this._welcomePage = new WelcomePage(this._propertyWizardDefinition);
			this._actionSelectionPage = new ActionSelectionPage(this._propertyWizard, this._propertyWizardDefinition, this._wizardData);
			this._connectionSettingsPage = new ConnectionSettingsPage(this._propertyWizardDefinition, this._wizardData);
			this._eventsSelectionPage = new EventsSelectionPage(this._propertyWizardDefinition, this._wizardData);
			this._metaDataSettingsPage = new MetaDataSettingsPage(this._propertyWizardDefinition, this._wizardData);
			this._eventsSelectionSettingsPage = new EventsSelectionSettings(this._propertyWizardDefinition, this._wizardData);
			this._manageAdvancedSetting = new ManageAdvancedSettings(this.GetAdvancedSettings(), this._propertyWizard);
			this._manageAdvancedSetting.Page.Tag = "Required";
			this._summaryPage = new SummaryPage(this._propertyWizardDefinition);
			if (this._wizardData.CurrentWizardMode == WizardModes.Create)
			{
				this._connectionSettingsPage.PropertyWizard = this._propertyWizard;
				this._eventsSelectionPage.PropertyWizard = this._propertyWizard;
				this.InitializeMetaDataPage(this._metaDataSettingsPage);
			}
			this._welcomePage.Enabled = true;
			this._welcomePage.Visible = true;
		}

		/// <summary>
		/// Starts by hiding everything except index 0, then enables one of two sets of pages.
		/// Create mode, read here from the PropertyWizard rather than from WizardData, shows the
		/// action, connection, events, metadata and summary pages and keeps advanced settings
		/// hidden. Any other mode shows only the events selection settings, advanced settings and
		/// summary pages, and sets help indexes on the first two.
		/// </summary>
		public void InitializePagesForDisplay()
		{
			this.DisableAndHideAllPages();
			if (this._propertyWizard.WizardMode == WizardModes.Create)
			{
				this._actionSelectionPage.Enabled = true;
				this._actionSelectionPage.Visible = true;
				this._connectionSettingsPage.Enabled = true;
				this._connectionSettingsPage.Visible = true;
				this._eventsSelectionPage.Enabled = true;
				this._eventsSelectionPage.Visible = true;
				this._metaDataSettingsPage.Enabled = true;
				this._metaDataSettingsPage.Visible = true;
				this._manageAdvancedSetting.Page.Enabled = false;
				this._manageAdvancedSetting.Page.Visible = false;
				this._summaryPage.Enabled = true;
				this._summaryPage.Visible = true;
				return;
			}
			this._eventsSelectionSettingsPage.Enabled = true;
			this._eventsSelectionSettingsPage.Visible = true;
			this._eventsSelectionSettingsPage.PageHelpIndex = "03007";
			this._manageAdvancedSetting.Page.Enabled = true;
			this._manageAdvancedSetting.Page.Visible = true;
			this._manageAdvancedSetting.Page.PageHelpIndex = "03008";
			this._summaryPage.Enabled = true;
			this._summaryPage.Visible = true;
		}

		/// <summary>
		/// Copies site URL, folio, list and content type, plus their design-time counterparts, onto
		/// the page. List actions hide the metadata part. MetaData is only assigned while it is
		/// null, so a value already on the page survives repeated calls. Any exception ends the
		/// assignments at that point, leaves the earlier ones in place and is swallowed.
		/// </summary>
		internal void InitializeMetaDataPage(MetaDataSettingsPage metaDataSettingsPage)
		{
			try
			{
				metaDataSettingsPage.PropertyWizard = this._propertyWizard;
				metaDataSettingsPage.SiteURL = this._propertyWizardDefinition.CurrentItem.SiteURL;
				metaDataSettingsPage.DesignTimeSiteURL = this._propertyWizardDefinition.DesignTimeValues.DesignTimeSiteURL;
				metaDataSettingsPage.WizardData = this._wizardData;
				metaDataSettingsPage.Folio = this._propertyWizardDefinition.CurrentItem.Folio;
				metaDataSettingsPage.List = this._propertyWizardDefinition.CurrentItem.List;
				metaDataSettingsPage.DesignTimeList = this._propertyWizardDefinition.DesignTimeValues.DesignTimeList;
				metaDataSettingsPage.ContentType = this._propertyWizardDefinition.CurrentItem.ContentType;
				metaDataSettingsPage.DesignTimeContentType = this._propertyWizardDefinition.DesignTimeValues.DesignTimeContentType;
				if (this._propertyWizardDefinition.ActionType == ActionTypes.List)
				{
					metaDataSettingsPage.HideMetaData = true;
				}
				if (metaDataSettingsPage.MetaData == null)
				{
					metaDataSettingsPage.MetaData = new K2Field(this._propertyWizardDefinition);
					metaDataSettingsPage.MetaData = this._propertyWizardDefinition.CurrentItem.MetaData;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Starts at 1, so the page at index 0 keeps its state. When AddPagesToWizard filled an
		/// empty collection, that page is the welcome page.
		/// </summary>
		public void DisableAndHideAllPages()
		{
			for (int i = 1; i < this._propertyWizard.Pages.Count; i++)
			{
				this._propertyWizard.Pages[i].Enabled = false;
				this._propertyWizard.Pages[i].Visible = false;
			}
		}

		/// <summary>
		/// The order of these Add calls is the page order in the wizard. It is also the order
		/// HasValidPages validates in, so the summary page comes last.
		/// </summary>
		public void AddPagesToWizard()
		{
			this._propertyWizard.Pages.Add(this._welcomePage);
			this._propertyWizard.Pages.Add(this._actionSelectionPage);
			this._propertyWizard.Pages.Add(this._connectionSettingsPage);
			this._propertyWizard.Pages.Add(this._eventsSelectionPage);
			this._propertyWizard.Pages.Add(this._metaDataSettingsPage);
			this._propertyWizard.Pages.Add(this._eventsSelectionSettingsPage);
			this._propertyWizard.Pages.Add(this._manageAdvancedSetting.Page);
			this._propertyWizard.Pages.Add(this._summaryPage);
		}

		/// <summary>
		/// Acts only when the target is the metadata page in Create mode. It then re-reads the
		/// definition's values into that page, so edits made since creation are picked up.
		/// navigateToWizardPage is not read.
		/// </summary>
		public void GetNextPage(WizardPage destinationPage, WizardPage navigateToWizardPage)
		{
			if (destinationPage is MetaDataSettingsPage && this._wizardData.CurrentWizardMode == WizardModes.Create)
			{
				this._connectionSettingsPage.PropertyWizard = this._propertyWizard;
				this._eventsSelectionPage.PropertyWizard = this._propertyWizard;
				this.InitializeMetaDataPage(this._metaDataSettingsPage);
			}
		}

		/// <summary>
		/// List actions hide the metadata part. Every other action type shows it.
		/// </summary>
		public void ToggleMetadataView()
		{
			if (this._propertyWizardDefinition.ActionType == ActionTypes.List)
			{
				this._metaDataSettingsPage.HideMetaData = true;
				return;
			}
			this._metaDataSettingsPage.HideMetaData = false;
		}

		public void HoldMetadataSettings()
		{
			this._metaDataSettingsPage.SaveOnMoveBack();
		}

		/// <summary>
		/// Maps each advanced-settings field type to the definition's matching server-name field.
		/// </summary>
		private Dictionary<Type, K2Field> GetAdvancedSettings()
		{
			return new Dictionary<Type, K2Field>
			{
				{
					typeof(WorkflowServerField),
					this._propertyWizardDefinition.K2ServerName
				},
				{
					typeof(WorkflowManagementServerField),
					this._propertyWizardDefinition.K2ManagementServerName
				}
			};
		}

		/// <summary>
		/// Only visible pages are validated. The first failing non-summary page stops the loop,
		/// shows the error message and makes the result false. A failing summary page alone also
		/// returns false, but silently. Example with visible pages [connection ok, metadata fails,
		/// summary]: the loop breaks at metadata, so summary is never validated, the message is
		/// shown and the result is false.
		/// </summary>
		public bool HasValidPages(WizardPageCollection pages)
		{
			bool pagesValid = true;
			bool summaryValid = true;
			foreach (WizardPage page in pages)
			{
				if (page.Visible)
				{
					if (page is SummaryPage)
					{
						if (!page.Validate())
						{
							summaryValid = false;
						}
					}
					else if (!page.Validate())
					{
						pagesValid = false;
						break;
					}
				}
			}
			if (!summaryValid && pagesValid)
			{
				return false;
			}
			if (!pagesValid)
			{
				ModalWindow.ShowMessage(this._propertyWizard.Host.WindowHandle, EventsResources.errorWindowTitle, EventsResources.errorPagesInWizardInValid, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
			}
			return pagesValid;
		}

		/// <summary>
		/// ContentType maps to ContentType and List maps to List. ListItem and every other value
		/// map to ListItem.
		/// </summary>
		internal static K2SPObjectType GetEventSourceType(ActionTypes actionTypes)
		{
			if (actionTypes == ActionTypes.ContentType)
			{
				return K2SPObjectType.ContentType;
			}
			if (actionTypes == ActionTypes.ListItem)
			{
				return K2SPObjectType.ListItem;
			}
			if (actionTypes != ActionTypes.List)
			{
				return K2SPObjectType.ListItem;
			}
			return K2SPObjectType.List;
		}

		/// <summary>
		/// _isDisposed is set after Dispose(true), so a second call returns at the guard.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			this._isDisposed = true;
		}

		/// <summary>
		/// With disposing true, the seven page fields are disposed, but the advanced settings
		/// manager is only dereferenced. All references are then cleared in both paths.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (this._isDisposed)
			{
				return;
			}
			if (disposing)
			{
				if (this._eventsSelectionSettingsPage != null)
				{
					this._eventsSelectionSettingsPage.Dispose();
				}
				if (this._welcomePage != null)
				{
					this._welcomePage.Dispose();
				}
				if (this._actionSelectionPage != null)
				{
					this._actionSelectionPage.Dispose();
				}
				if (this._summaryPage != null)
				{
					this._summaryPage.Dispose();
				}
				if (this._connectionSettingsPage != null)
				{
					this._connectionSettingsPage.Dispose();
				}
				if (this._eventsSelectionPage != null)
				{
					this._eventsSelectionPage.Dispose();
				}
				if (this._metaDataSettingsPage != null)
				{
					this._metaDataSettingsPage.Dispose();
				}
			}
			this._propertyWizardDefinition = null;
			this._propertyWizard = null;
			this._wizardData = null;
			this._manageAdvancedSetting = null;
			this._eventsSelectionSettingsPage = null;
			this._welcomePage = null;
			this._actionSelectionPage = null;
			this._summaryPage = null;
			this._connectionSettingsPage = null;
			this._eventsSelectionPage = null;
			this._metaDataSettingsPage = null;
		}

		private EventsPropertyWizardDefinition _propertyWizardDefinition;

		private PropertyWizard _propertyWizard;

		private WizardData _wizardData;

		private WelcomePage _welcomePage;

		private ActionSelectionPage _actionSelectionPage;

		private EventsSelectionSettings _eventsSelectionSettingsPage;

		private ManageAdvancedSettings _manageAdvancedSetting;

		private SummaryPage _summaryPage;

		private ConnectionSettingsPage _connectionSettingsPage;

		private EventsSelectionPage _eventsSelectionPage;

		private MetaDataSettingsPage _metaDataSettingsPage;

		/// <summary>
		/// Set only by the public Dispose. The finalizer path never sets it.
		/// </summary>
		private bool _isDisposed;
	}
}
