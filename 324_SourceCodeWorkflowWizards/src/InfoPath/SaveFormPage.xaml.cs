/*
 * A wizard page for choosing where a completed InfoPath form is saved: not at all, at a network
 * location, or in a SharePoint document library, with a site URL and library title for the library
 * case. OnInitialized and the Loaded handler copy the event item's stored location and fields into
 * the combo box and the two field textboxes. They then show or collapse controls by location and
 * lock them when the template is deployed browser-enabled to a library. Validating the page writes
 * the values back only when they pass, while leaving it writes them back without checks. Most
 * helpers do nothing until OnInitialized sets _isInitialized, and the page stays disabled until
 * TogglePage finds a valid form template.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using ContentPresenter = System.Windows.Controls.ContentPresenter;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;

namespace SourceCode.Workflow.Wizards.InfoPath
{
	/// <summary>
	/// Interaction logic for SaveFormPage.xaml
	/// </summary>
	public partial class SaveFormPage
	{
		#region Class Variable Declaration

		/// <summary>
		/// Set once in OnInitialized; the selection handler and the location, enablement and
		/// TogglePage helpers return early while it is false, so events raised while the XAML is
		/// still being built touch neither controls nor the event item.
		/// </summary>
		private bool _isInitialized = false;

		#endregion Class Variable Declaration

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveFormPage"/> class.
		/// </summary>
		/// <param name="dataObject">
		/// The data object.
		/// </param>
		public SaveFormPage(InfoPathClientEvent dataObject)
			: base(dataObject)
		{
			InitializeComponent();

			PageHelpIndex = "12009";
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets the ip client event.
		/// </summary>
		/// <value>
		/// The ip client event.
		/// </value>
		private InfoPathClientEvent IpClientEvent
		{
			get
			{
				// Null when DataObject is not an InfoPathClientEvent; only TogglePage checks for
				// that, and the other members dereference EventItem directly.
				return DataObject as InfoPathClientEvent;
			}
		}

		#endregion Properties

		#region Methods

		#region Events

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			Enabled = false; // should be enabled/disabled through TogglePage

			// Must be set before the calls below, since each of them returns early while the flag
			// is false.
			_isInitialized = true;

			Common.InitializeResources(this);

			btnDocumentLibraryBrowse.Content = SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.btnBrowse;
			cbiDoNotSave.Content = SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.cbiDoNotSave;
			cbiNetworkLocation.Content = SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.cbiNetworkLocation;
			cbiSPDocumentLibrary.Content = SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.cbiSPDocumentLibrary;

			// Order matters: the textboxes get their filters and a placeholder field first,
			// LoadData then replaces the field with stored values and selects the combo item, and
			// the last two calls read that selection.
			InitializeK2TextboxControls();
			InitializeImages();
			LoadData();
			ToggleLocationControls(IpClientEvent.EventItem.SaveFormLocation);
			ToggleControlEnability();
		}

		/// <summary>
		/// Leaving the page saves without validation; any exception from SaveData is shown to the
		/// user and reported to the wizard as a failed deactivate.
		/// </summary>
		protected override bool OnDeactivate()
		{
			try
			{
				SaveData();

				return true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);

				return false;
			}
		}

		/// <summary>
		/// The event item is written only when ValidatePage passes; an invalid page returns false
		/// and leaves the stored values untouched.
		/// </summary>
		protected override bool OnValidate()
		{
			try
			{
				bool isValid = ValidatePage();

				if (isValid)
				{
					SaveData();
				}

				return isValid;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);

				return false;
			}
		}

		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			// Both field textboxes get the same data object as the page.
			txtSPSiteUrl.PluginContext = DataObject;
			txtLibraryTitle.PluginContext = DataObject;
		}

		/// <summary>
		/// Repeats the load done in OnInitialized each time the page is loaded, so the controls
		/// reflect the event item as it stands at that moment.
		/// </summary>
		private void WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				LoadData();
				ToggleLocationControls(IpClientEvent.EventItem.SaveFormLocation);
				ToggleControlEnability();
				cboSaveFormLocation.Focus();
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		/// <summary>
		/// Only changes which controls are visible and where focus goes; the choice reaches the
		/// event item when SaveData runs.
		/// </summary>
		private void cboSaveFormLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (!_isInitialized) return;

				HideErrorControls();
				if (cbiDoNotSave.IsSelected)
				{
					ToggleLocationControls(FormTemplateLocations.DoNotSave);
					cboSaveFormLocation.Focus();
				}
				else if (cbiNetworkLocation.IsSelected)
				{
					ToggleLocationControls(FormTemplateLocations.NetworkLocation);
					cboSaveFormLocation.Focus();
				}
				else if (cbiSPDocumentLibrary.IsSelected)
				{
					ToggleLocationControls(FormTemplateLocations.SPDocumentLibrary);
					txtSPSiteUrl.Focus();
				}
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		/// <summary>
		/// Any failure while opening the browser, including a missing host, is shown as an error on
		/// the site URL box, and the cursor is reset in finally on both paths.
		/// </summary>
		private void btnDocumentLibraryBrowse_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				HideErrorControls();
				Wizard.Host.ChangeMouseCursorToWaiting();
				OpenSharePointBrowser();
			}
			catch (Exception ex)
			{
				ShowK2Error(txtSPSiteUrl, ex.Message);
			}
			finally
			{
				Wizard.Host.ResetMouseCursor();
			}
		}

		private void btnTestSharePointURL_Click(object sender, RoutedEventArgs e)
		{
			// TestSharepointConnection is passed as the delegate that
			// Common.ExecuteValidationBehaviour runs for the site URL box.
			Common.ExecuteValidationBehaviour(txtSPSiteUrl, new Common.validationBehavior(TestSharepointConnection), Wizard.Host, this);
		}

		#endregion Events

		public void TogglePage()
		{
			if (!_isInitialized) return;

			// Each link of the chain is checked, so a missing event, item or template disables the
			// page instead of throwing.
			bool enable = IpClientEvent != null && IpClientEvent.EventItem != null && IpClientEvent.EventItem.FormTemplate != null && IpClientEvent.EventItem.FormTemplate.IsValid();

			if (enable)
			{
				Enabled = true;
			}
			else
			{
				Enabled = false;
			}
		}

		#region Helper methods

		/// <summary>
		/// Initializes the images.
		/// </summary>
		private void InitializeImages()
		{
		}

		/// <summary>
		/// Initializes the textbox controls.
		/// </summary>
		private void InitializeK2TextboxControls()
		{
			// Both boxes accept typed text mixed with several field parts, limited to these two
			// part types.
			Type[] filter = new Type[] { typeof(ValueTypePart), typeof(ArtifactLibraryFieldPart) };

			txtSPSiteUrl.AllowUserInput = true;
			txtSPSiteUrl.SingleField = false;
			txtSPSiteUrl.FieldPartFilter = filter;
			txtSPSiteUrl.DefaultTypeToSelect = typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL);
			// Placeholder field bound to the event item; LoadData overwrites it with the stored
			// site URL.
			txtSPSiteUrl.K2Field = new K2Field(IpClientEvent.EventItem);
			txtSPSiteUrl.ContextBrowserButton = this.btnSPSiteUrlContextBrowser;

			txtLibraryTitle.AllowUserInput = true;
			txtLibraryTitle.SingleField = false;
			txtLibraryTitle.FieldPartFilter = filter;
			txtLibraryTitle.K2Field = new K2Field(IpClientEvent.EventItem);
			txtLibraryTitle.ContextBrowserButton = this.btnLibraryTitleContextBrowser;
		}

		/// <summary>
		/// Loads the data.
		/// </summary>
		private void LoadData()
		{
			// Only selects the combo item; visibility is applied separately by
			// ToggleLocationControls.
			SetLocation(IpClientEvent.EventItem.SaveFormLocation);
			txtSPSiteUrl.K2Field = IpClientEvent.EventItem.SaveFormSPSiteUrl;
			txtLibraryTitle.K2Field = IpClientEvent.EventItem.SaveFormDocumentLibraryTitle;
		}

		/// <summary>
		/// Saves the data.
		/// </summary>
		private void SaveData()
		{
			// GetLocation yields DoNotSave when no item is selected, so an empty selection is
			// stored as DoNotSave.
			IpClientEvent.EventItem.SaveFormLocation = GetLocation();
			IpClientEvent.EventItem.SaveFormSPSiteUrl = txtSPSiteUrl.K2Field;
			IpClientEvent.EventItem.SaveFormDocumentLibraryTitle = txtLibraryTitle.K2Field;
		}

		/// <summary>
		/// Sets the location.
		/// </summary>
		/// <param name="value">The value.</param>
		private void SetLocation(FormTemplateLocations value)
		{
			if (!_isInitialized) return;

			// remove network location
			cboSaveFormLocation.Items.Remove(cbiNetworkLocation);

			switch (value)
			{
				// The network item was just removed, so a stored NetworkLocation is shown as "do
				// not save"; the next save then stores DoNotSave.
				case FormTemplateLocations.NetworkLocation:
					cbiDoNotSave.IsSelected = true;
					cbiNetworkLocation.IsSelected = false;
					cbiNetworkLocation.IsEnabled = false;
					cbiSPDocumentLibrary.IsSelected = false;
					break;

				case FormTemplateLocations.SPDocumentLibrary:
					cbiDoNotSave.IsSelected = false;
					// Once a library is chosen, the "do not save" item stays enabled, so this page
					// can switch back to it.
					cbiDoNotSave.IsEnabled = true;
					cbiNetworkLocation.IsSelected = false;
					cbiSPDocumentLibrary.IsSelected = true;
					break;

				// Any other value, DoNotSave included, selects "do not save".
				default:
					cbiDoNotSave.IsSelected = true;
					cbiNetworkLocation.IsSelected = false;
					cbiSPDocumentLibrary.IsSelected = false;
					break;
			}
		}

		/// <summary>
		/// Gets the location.
		/// </summary>
		/// <returns></returns>
		private FormTemplateLocations GetLocation()
		{
			// Before initialization, or when no item is selected, the result is DoNotSave.
			if (!_isInitialized) return FormTemplateLocations.DoNotSave;

			if (cbiDoNotSave.IsSelected)
			{
				return FormTemplateLocations.DoNotSave;
			}
			else if (cbiNetworkLocation.IsSelected)
			{
				return FormTemplateLocations.NetworkLocation;
			}
			else if (cbiSPDocumentLibrary.IsSelected)
			{
				return FormTemplateLocations.SPDocumentLibrary;
			}

			return FormTemplateLocations.DoNotSave;
		}

		/// <summary>
		/// Toggles the location controls.
		/// </summary>
		/// <param name="location">The location.</param>
		private void ToggleLocationControls(FormTemplateLocations location)
		{
			if (!_isInitialized) return;

			switch (location)
			{
				case FormTemplateLocations.NetworkLocation:
					txbSpecifySaveDetails.Visibility = Visibility.Visible;
					MakeVisibleNetworkLocationControls();
					CollapseSPLocationControls();
					break;

				// For a library the network-only label is collapsed and the URL, title, browse and
				// test controls are shown; the default branch collapses everything, including the
				// details heading.
				case FormTemplateLocations.SPDocumentLibrary:
					txbSpecifySaveDetails.Visibility = Visibility.Visible;
					CollapseNetworkLocationControls();
					MakeVisibleSPLocationControls();
					break;

				default:
					txbSpecifySaveDetails.Visibility = Visibility.Collapsed;
					CollapseNetworkLocationControls();
					CollapseSPLocationControls();
					break;
			}
		}

		/// <summary>
		/// Makes the visible network location controls.
		/// </summary>
		private void MakeVisibleNetworkLocationControls()
		{
			txbSpecifySaveDetails.Visibility = Visibility.Collapsed;
			lblFeatureNotAvailable.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Collapses the network location controls.
		/// </summary>
		private void CollapseNetworkLocationControls()
		{
			// Only the "feature not available" label belongs to the network option.
			lblFeatureNotAvailable.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Makes the visible SP location controls.
		/// </summary>
		private void MakeVisibleSPLocationControls()
		{
			txbSpecifySaveDetails.Visibility = Visibility.Visible;
			// SP Site URL
			lblSPSiteUrl.Visibility = Visibility.Visible;
			txtSPSiteUrl.Visibility = Visibility.Visible;
			btnSPSiteUrlContextBrowser.Visibility = Visibility.Visible;
			// SP Document library name
			lblSPLibraryName.Visibility = Visibility.Visible;
			txtLibraryTitle.Visibility = Visibility.Visible;
			btnLibraryTitleContextBrowser.Visibility = Visibility.Visible;
			btnDocumentLibraryBrowse.Visibility = Visibility.Visible;
			btnTestSharePointURL.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Collapses the SP location controls.
		/// </summary>
		private void CollapseSPLocationControls()
		{
			// SP Site URL
			lblSPSiteUrl.Visibility = Visibility.Collapsed;
			txtSPSiteUrl.Visibility = Visibility.Collapsed;
			btnSPSiteUrlContextBrowser.Visibility = Visibility.Collapsed;
			// SP Document library name
			lblSPLibraryName.Visibility = Visibility.Collapsed;
			txtLibraryTitle.Visibility = Visibility.Collapsed;
			btnLibraryTitleContextBrowser.Visibility = Visibility.Collapsed;
			btnDocumentLibraryBrowse.Visibility = Visibility.Collapsed;
			btnTestSharePointURL.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Toggle whether the SharePoint Library controls are enabled
		/// </summary>
		private void ToggleControlEnability()
		{
			if (!_isInitialized) return;

			// True only when the template is deployed to a SharePoint library with browser
			// enablement. Example: DeploymentLocation SPDocumentLibrary, DeployBrowserEnable true
			// and the library item selected locks the combo box and every library control; any
			// other combination unlocks them.
			bool Deploy = IpClientEvent.EventItem.FormTemplate != null
				&& IpClientEvent.EventItem.FormTemplate.DeploymentLocation == FormTemplateLocations.SPDocumentLibrary
				&& IpClientEvent.EventItem.FormTemplate.DeployBrowserEnable;

			if (cbiSPDocumentLibrary.IsSelected && Deploy)
			{
				cboSaveFormLocation.IsEnabled = false;

				DisableSPLocationControls();
			}
			else
			{
				cboSaveFormLocation.IsEnabled = true;

				EnableSPLocationControls();
			}
		}

		/// <summary>
		/// Enables the SP location controls.
		/// </summary>
		private void EnableSPLocationControls()
		{
			txtSPSiteUrl.IsEnabled = true;
			btnSPSiteUrlContextBrowser.IsEnabled = true;
			txtLibraryTitle.IsEnabled = true;
			btnLibraryTitleContextBrowser.IsEnabled = true;
			btnDocumentLibraryBrowse.IsEnabled = true;
			btnTestSharePointURL.IsEnabled = true;
		}

		/// <summary>
		/// Disables the SP location controls.
		/// </summary>
		private void DisableSPLocationControls()
		{
			txtSPSiteUrl.IsEnabled = false;
			btnSPSiteUrlContextBrowser.IsEnabled = false;
			txtLibraryTitle.IsEnabled = false;
			btnLibraryTitleContextBrowser.IsEnabled = false;
			btnDocumentLibraryBrowse.IsEnabled = false;
			btnTestSharePointURL.IsEnabled = false;
		}

		/// <summary>
		/// Hides the error controls.
		/// </summary>
		private void HideErrorControls()
		{
			// Each box is hidden in its own try so a failure on the first still clears the second;
			// exceptions are discarded.
			try
			{
				HideK2Error(txtSPSiteUrl);
			}
			catch
			{ }

			try
			{
				HideK2Error(txtLibraryTitle);
			}
			catch
			{ }
		}

		/// <summary>
		/// Opens the share point browser.
		/// </summary>
		private void OpenSharePointBrowser()
		{
			// Get the credential cache and check its validity
			CredentialCache cacheValue = IpClientEvent.EventItem.FormTemplate.Credentials;
			// The site URL is checked with the template's stored credentials before any browsing;
			// an invalid URL ends the method after the cache is stored back.
			bool validate = Common.ValidateSPSiteUrl(this, txtSPSiteUrl, true, true, cacheValue);

			IpClientEvent.EventItem.FormTemplate.Credentials = cacheValue;

			if (!validate) return;

			// This exception reaches the browse click handler, which shows it on the site URL box.
			if (null == Wizard.Host)
				throw new Exception(SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.errorSPBrowserNoHost);

			// The modal dialog writes the chosen library into txtLibraryTitle through ResultField,
			// and its credential cache is stored back on the template after it closes.
			SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow browser = new SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow(Wizard.Host);

			browser.Type = SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.DocumentLibraries;
			browser.ListTemplateTypes = Common.GetDocumentLibraryTypes();
			browser.SiteURL = txtSPSiteUrl.K2Field;
			browser.CredentialCache = IpClientEvent.EventItem.FormTemplate.Credentials;
			browser.ResultField = txtLibraryTitle;
			browser.ShowDialog();

			IpClientEvent.EventItem.FormTemplate.Credentials = browser.CredentialCache;
		}

		/// <summary>
		/// Validates the page.
		/// </summary>
		/// <returns></returns>
		private bool ValidatePage()
		{
			// A hidden page passes without any checks.
			if (!Visible) return true;
		
			// Only the network and library options are checked; DoNotSave and any other value
			// pass.
			switch (GetLocation())
			{
				case FormTemplateLocations.NetworkLocation:
					return ValidateNetworkLocation();

				case FormTemplateLocations.SPDocumentLibrary:
					return ValidateSharePointFormLibraryLocation();
			}

			return true;
		}

		/// <summary>
		/// Validates the network location.
		/// </summary>
		/// <returns></returns>
		private bool ValidateNetworkLocation()
		{
			// The network option always fails with this message on the combo box, so the page
			// can't validate while it is selected.
			ShowK2Error(cboSaveFormLocation, "The feature is not yet available. Please choose another option.");

			return false;
		}

		/// <summary>
		/// Validates the share point form library location.
		/// </summary>
		/// <returns></returns>
		private bool ValidateSharePointFormLibraryLocation()
		{
			// Do not validate the settings needed for the publish if they are not visible
			if (txtSPSiteUrl.Visibility != Visibility.Visible && txtLibraryTitle.Visibility != Visibility.Visible)
				return true;

			// Both checks run even when the first fails, so both boxes can show their errors at
			// once. Example: a bad URL and an empty title flag both boxes and return false.
			bool isValid = true;
			bool returnValue;
			// No credentials are needed because the URL is only checked as text, not resolved.
			CredentialCache cacheValue = null;

			// Validate SharePoint Url: Do not resolve reference -- only check if correct text is entered.
			returnValue = Common.ValidateSPSiteUrl(this, txtSPSiteUrl, true, false, cacheValue);
			if (!returnValue)
			{
				isValid = false;
			}

			// Validate that a library title
			returnValue = Common.ValidateSPLibraryTitle(this, txtLibraryTitle, true);
			if (!returnValue)
			{
				isValid = false;
			}

			return isValid;
		}

		/// <summary>
		/// The connection test runs only when the site URL validates, and it uses the template's
		/// stored credentials.
		/// </summary>
		private void TestSharepointConnection()
		{
			// Hide any previous errors
			HideErrorControls();

			// Validate Site URL 
			if (!Common.ValidateSPSiteUrl(this, txtSPSiteUrl, true, true, IpClientEvent.EventItem.FormTemplate.Credentials))
				return;

			// test connection to sharepoint site url
			WizardHelper.TestConnection(Wizard, txtSPSiteUrl.DesignTimeValue, IpClientEvent.EventItem.FormTemplate.Credentials);
		}

		#endregion Helper methods

		#endregion Methods
	}
}
