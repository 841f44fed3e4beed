/*
 * Backs a wizard page where the user sets the SharePoint site, page library folder and page name
 * used to check in a publishing page, and whether moderation is enabled. Bind copies the event
 * item's fields into three K2 text boxes, and Save copies them back; Save runs when the page
 * deactivates and after validation passes. The wizard definition holds its own site and list
 * fields, which validation and the design-time editors rewrite through SharePointValidation.
 * EvaluateDesignTimeLink reads those definition fields to decide whether the design-time link is
 * shown. Setup runs when the plugin context is set, and LoadData runs again each time the page
 * activates.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Win32;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Archive;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CheckInFeature
{
	public partial class CMSPublishingPage : WizardPage
	{
		/// <summary>
		/// Reads the info tip text from the page's resource set, in the current UI culture.
		/// </summary>
		protected internal virtual string OnGetInfoTipText()
		{
			return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
		}

		/// <summary>
		/// Created on first use by the ResourceManager property and disposed along with the page.
		/// </summary>
		private SourceCode.Workflow.WizardFramework.Localization.ResManager _resourceManager = null;
		private IWizardHostService _wizardHostService;

		private IModalWindow _modalWindow;
		/// <summary>
		/// Kept as a field so Dispose can unhook MyOK and MyCancel and release the dialog; each
		/// folder browse assigns a new one.
		/// </summary>
		private DialogWindow _sharePointBrowserWindow;
		private SharePointValidation _sharePointValidation;

		public CMSPublishingPage(PersistableContainerObject dataObj)
			: base(dataObj)
		{
			InitializeComponent();
			this.Loaded += new System.Windows.RoutedEventHandler(this.CMSPublishingPage_Loaded);
		}

		#region " Properties "

		/// <summary>
		/// The event item is both the source of the text box values and the target of Save. The
		/// "as" cast means a DataObject of another type ends in a NullReferenceException here.
		/// </summary>
		private SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem EventItem
		{
			get { return (base.DataObject as SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEvent).EventItem; }
		}

		/// <summary>
		/// The host application for the wizard.
		/// </summary>
		public IWizardHostService WizardHost
		{
			get { return _wizardHostService; }
			set { this._wizardHostService = value; }
		}

		/// <summary>
		/// Provides the actual wizard definition for the wizard.
		/// </summary>
		public SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventWizardDefinition WizardDefinition
		{
			// Its site and list fields are separate from the event item's, and the validation
			// methods below write into them.
			get { return ((base.DataObject as SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEvent).WizardDefinition as SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventWizardDefinition); }
		}

		public SharePointValidation SharePointValidation
		{
			get
			{
				// Built once, and only after a host is set, using the event item's credential
				// cache. Until then the getter returns whatever the setter stored, which is null
				// by default.
				if (WizardHost != null && _sharePointValidation == null)
				{
					_sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
				}

				return _sharePointValidation;
			}
			set { _sharePointValidation = value; }
		}

		#endregion

		#region " Localization Stuff "

		/// <summary>
		/// Static reference to the ResourceManager for this user control.
		/// </summary>
		public SourceCode.Workflow.WizardFramework.Localization.ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					_resourceManager = new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
				}

				return _resourceManager;
			}
		}

		public System.Globalization.CultureInfo CultureInfo
		{
			// Read fresh on every access, so resource lookups follow the UI culture current at
			// that moment.
			get { return System.Globalization.CultureInfo.CurrentUICulture; }
		}

		#endregion

		#region " Page events "

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		protected override bool OnActivate()
		{
			// Rebinds from the event item every time the page is shown, so the controls show its
			// current values.
			LoadData();
			return base.OnActivate();
		}

		protected override bool OnDeactivate()
		{
			// Saves whatever is in the controls on leaving; Save itself does no validation.
			Save();
			return base.OnDeactivate();
		}

		/// <summary>
		/// This function will validate the SharePoint site and list using
		/// SharePoint validation and the SharePoint Web services.
		/// </summary>
		/// <returns>True if no errors; otherwise false.</returns>
		protected override bool OnValidate()
		{
			// The checks run in the order site, list, page, and stop at the first failure. With a
			// bad site, for example, the list is not checked and its error marker is left as it
			// was.
			if (!IsValidSharePointSite(false))
			{
				ShowK2Error(K2TxTCMSSharePointSite, SPSharedResources.errorInvalidSite);
				return false;
			}
			else
			{
				HideK2Error(K2TxTCMSSharePointSite);
			}

			// The list check also takes the site box, so it may rewrite both definition fields.
			if (!IsValidSharePointList(false))
			{
				ShowK2Error(K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidList);
				return false;
			}
			else
			{
				HideK2Error(K2TxTCMSSharePointFolder);
			}

			//verify other fields
			StandardValidation.MimeType[] mimeTypeCollection = { StandardValidation.MimeType.ASP, StandardValidation.MimeType.ASPX, StandardValidation.MimeType.HTML };

			// The page name is checked against the ASP, ASPX and HTML types only when this returns
			// true for the page field; otherwise it passes unchecked.
			if (SharePointValidation.IsValueTypePartField(K2TxTCMSPage.K2Field))
			{
				if (!IsValidSharePointListItem(true, mimeTypeCollection))
				{
					ShowK2Error(K2TxTCMSPage, SPSharedResources.errorInvalidPageName);
					return false;
				}
				else
				{
					HideK2Error(K2TxTCMSPage);
				}
			}

			// Saves before the base check, so the event item holds the validated values whatever
			// the base returns.
			Save();

			return base.OnValidate();
		}

		#endregion

		#region " SharePoint Housekeeping "

		/// <summary>
		/// Page setup runs here, after the base has set the plugin context.
		/// </summary>
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			// Perform the work normally performed in Page_Load as 
			// Page_Load is only executed in Web Forms not these custom pages.
			InitializePage();
		}

		#endregion

		#region " Disposing "

		/// <summary>
		/// Managed members are released only when disposing is true; the references at the end are
		/// cleared in both cases.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resourceManager != null)
					_resourceManager.Dispose();
				if (_sharePointValidation != null)
					_sharePointValidation.Dispose();
				if (this._modalWindow != null)
				{
					((IDisposable)_modalWindow).Dispose();
					_modalWindow = null;
				}

				if (_sharePointBrowserWindow != null)
				{
					// Unhooks the handlers before disposing, so the dialog no longer refers to
					// this page.
					this._sharePointBrowserWindow.OKClicked -= new EventHandler(MyOK);
					this._sharePointBrowserWindow.CancelClicked -= new EventHandler(MyCancel);
					_sharePointBrowserWindow.Dispose();
					_sharePointBrowserWindow = null;
				}

				if (K2TxTCMSPage != null)
				{
					K2TxTCMSPage.Dispose();
					K2TxTCMSPage = null;
				}

				if (K2TxTCMSSharePointFolder != null)
				{
					K2TxTCMSSharePointFolder.Dispose();
					K2TxTCMSSharePointFolder = null;
				}

				if (K2TxTCMSSharePointSite != null)
				{
					K2TxTCMSSharePointSite.Dispose();
					K2TxTCMSSharePointSite = null;
				}

				this.Loaded -= new System.Windows.RoutedEventHandler(this.CMSPublishingPage_Loaded);
			}

			_wizardHostService = null;
			_resourceManager = null;
			this.TxTDesignTimeValues = null;
			_sharePointValidation = null;

			base.Dispose(disposing);
		}

		#endregion

		#region Page Event Handlers

		#region Standard Page Events

		private void CMSPublishingPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{

		}

		#endregion

		#endregion

		#region " Custom Events "

		public void MyCancel(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Once the folder browser closes with OK, decides again whether the design-time link is
		/// shown.
		/// </summary>
		public void MyOK(object sender, EventArgs e)
		{
			EvaluateDesignTimeLink();
		}

		#endregion

		#region " Control Event "

		private void CMDReadSharePointFolder_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// The site is required before browsing. On failure, the validator's own message
			// appears on the site box and no dialog opens.
			var isValidSite = IsValidSharePointSite(true);

			if (!isValidSite)
			{
				ShowK2Error(K2TxTCMSSharePointSite, SharePointValidation.ErrorMessage);
				return;
			}

			// Builds the site field from the text box and the definition's current site.
			var sharePointSite = SharePointValidation.GetSharePointSite(K2TxTCMSSharePointSite, WizardDefinition.SharePointSite);
			ReadSharePointFolder(sharePointSite);
		}

		private void TxTDesignTimeValues_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SourceCode.Workflow.Authoring.K2Field sharePointSite = WizardDefinition.SharePointSite;
			SourceCode.Workflow.Authoring.K2Field sharePointList = this.WizardDefinition.SharePointList;
			ModalWindowButtonTypes result = ModalWindowButtonTypes.OK;

			// Three cases. A site with parts and an empty list opens the site editor. A site and
			// list that both have parts open the list editor. An empty site opens neither editor,
			// so result stays OK and both fields are written back unchanged. For example, a site
			// with 2 parts and a list with 0 opens the site editor.
			if (sharePointSite.Parts.Count != 0 && sharePointList.Parts.Count == 0)
			{
				result = this.SharePointValidation.EditSharePointSite(this.K2TxTCMSSharePointSite, ref sharePointSite);
			}
			else if (sharePointSite.Parts.Count != 0 && sharePointList.Parts.Count != 0)
			{
				result = SharePointValidation.EditSharePointList(K2TxTCMSSharePointSite, ref sharePointSite, K2TxTCMSSharePointFolder, ref sharePointList, BrowserType.DocumentLibraries);
			}

			// Edits are kept only when the editor returns OK; cancelling leaves the definition as
			// it was.
			if (result == ModalWindowButtonTypes.OK)
			{
				WizardDefinition.SharePointSite = sharePointSite;
				WizardDefinition.SharePointList = sharePointList;
			}
		}

		/// <summary>
		/// Summary description for CMDSharePointSiteTest_Click
		/// </summary>
		/// <param name="sender">Object that triggered this event.</param>
		/// <param name="e">Arguments for this event.</param>
		private void CMDSharePointSiteTest_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Tests the site box's design-time value using the event item's credential cache.
			WizardHelper.TestConnection(Wizard, this.K2TxTCMSSharePointSite.DesignTimeValue, EventItem.CredentialCache);
		}

		#endregion

		#region " Control Evaluation "

		/// <summary>
		/// Summary description for IsValidSharePointSite
		/// </summary>
		private bool IsValidSharePointSite(bool required)
		{
			SourceCode.Workflow.Authoring.K2Field sharePointSite = WizardDefinition.SharePointSite;
			bool result = false;
			//Check if written value is a valid SharePoint site and then 
			//return a K2 field equivalent with perserved authored parts.
			if (SharePointValidation.EvaluateDesignTimeSharePointSite(this.K2TxTCMSSharePointSite, ref sharePointSite, required) == ModalWindowButtonTypes.OK)
			{
				WizardDefinition.SharePointSite = sharePointSite;
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Summary description for IsValidSharePointList
		/// </summary>
		private bool IsValidSharePointList(bool required)
		{
			//Get the current fields in the wizard definition
			SourceCode.Workflow.Authoring.K2Field sharePointSite = WizardDefinition.SharePointSite;
			SourceCode.Workflow.Authoring.K2Field sharePointList = WizardDefinition.SharePointList;
			// As with the site, both the site and list copies are written back only when the
			// evaluation returns OK.
			bool result = false;
			//Check if written values are a valid SharePoint list and then 
			//return a K2 field equivalents with perserved authored parts.
			if (SharePointValidation.EvaluateDesignTimeSharePointList(
					this.K2TxTCMSSharePointSite, ref sharePointSite,
					this.K2TxTCMSSharePointFolder, ref sharePointList,
					required, BrowserType.DocumentLibraries) == ModalWindowButtonTypes.OK)
			{
				WizardDefinition.SharePointSite = sharePointSite;
				WizardDefinition.SharePointList = sharePointList;
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Summary description for IsValidSharePointListItem
		/// </summary>
		/// <param name="required">True if the field is required, otherwise false.</param>
		/// <param name="MimeTypeCollection">An Array of Page Mime Types.</param>
		/// <returns>True if valid K2 Control entries exist, otherwise false.</returns>
		private bool IsValidSharePointListItem(bool required, StandardValidation.MimeType[] MimeTypeCollection)
		{
			// Passes the page box, the required flag and the allowed types straight to the
			// validator, which decides the result.
			return SharePointValidation.EvaluateDesignTimeSharePointListItem(this.K2TxTCMSPage, required, MimeTypeCollection);
		}

		/// <summary>
		/// Summary description for InitializeResources
		/// </summary>
		private void InitializeResources()
		{
			ResourceManager.InitializeResources(this);
		}

		#endregion

		#region " Functions "


		private void ReadSharePointFolder(SourceCode.Workflow.Authoring.K2Field sharePointSite)
		{
			try
			{
				// The browser shows document libraries with the web page library template. Its
				// selection goes straight into the folder box through ResultField.
				_sharePointBrowserWindow = new DialogWindow(this.WizardHost);
				_sharePointBrowserWindow.Type = BrowserType.DocumentLibraries;
				_sharePointBrowserWindow.ListTemplateTypes = new SourceCode.SharePoint.WebServices.K2SPListTemplateType[] { SourceCode.SharePoint.WebServices.K2SPListTemplateType.WebPageLibrary };
				_sharePointBrowserWindow.SiteURL = sharePointSite;
				_sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
				_sharePointBrowserWindow.ResultField = K2TxTCMSSharePointFolder;
				_sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
				_sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
				_sharePointBrowserWindow.ReturnSelectedObject = true;
				_sharePointBrowserWindow.ShowDialog();
			}
			catch
			{
				// Any exception while building or showing the dialog is reported as an
				// invalid-site error on the folder box.
				ShowK2Error(K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidSite);
			}
		}

		private void InitializePage()
		{
			PageHelpIndex = "20006";
			// Data is bound first, then the text boxes get their context services and display
			// properties, then resources are applied.
			LoadData();
			InitializeK2();
			InitializeResources();
		}

		private void Bind()
		{

			// For a workflow action, a workflow integration site that has parts takes priority and
			// the box is locked. Otherwise the publishing server's site is used and stays
			// editable.
			if (this.EventItem.PublishingAction == Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.Workflow)
			{
				//use workflow shareipoint site if available
				if (this.EventItem.WorkflowIntegrationSite.Parts.Count == 0)
				{
					K2TxTCMSSharePointSite.K2Field = this.EventItem.PublishingPage.PublishingServer.SharePointSite;
					K2TxTCMSSharePointSite.IsReadOnly = false;
				}
				else
				{
					K2TxTCMSSharePointSite.K2Field = this.EventItem.WorkflowIntegrationSite;
					K2TxTCMSSharePointSite.IsReadOnly = true;
				}
			}
			else
			{
				K2TxTCMSSharePointSite.K2Field = this.EventItem.PublishingPage.PublishingServer.SharePointSite;
				K2TxTCMSSharePointSite.IsReadOnly = false;
			}

			// The folder and page always come from the publishing page, whatever the action.
			K2TxTCMSSharePointFolder.K2Field = this.EventItem.PublishingPage.PublishingServer.SharePointFolder;

			K2TxTCMSPage.K2Field = this.EventItem.PublishingPage.SharePointPage;
		}

		/// <summary>
		/// Loads the server item values into the server control fields.
		/// </summary>
		private void LoadData()
		{
			Bind();
			// Enables moderation from the check-in settings of the publishing page.
			CHKEnableModeration.IsChecked = EventItem.PublishingPage.CheckIn.EnableModeration;

			// Link visibility follows the definition's fields, not the values just bound.
			EvaluateDesignTimeLink();
		}

		/// <summary>
		/// Post init function to set up K2 controls
		/// </summary>
		private void InitializeK2()
		{
			// Only the site box is given the SharePoint URL environment setting as extra context.
			Shared.AddContextService(K2TxTCMSSharePointSite, Wizard, typeof(Design.EnvironmentSettings.SharePointURL));
			Shared.SetK2TextboxProperties(K2TxTCMSSharePointSite, true, true, true, false);
			K2TxTCMSSharePointSite.ContextBrowserButton = CMDK2CTXCMSSharePointSite;

			Shared.AddContextService(K2TxTCMSSharePointFolder, Wizard);
			Shared.SetK2TextboxProperties(K2TxTCMSSharePointFolder, true, true, true, false);
			K2TxTCMSSharePointFolder.ContextBrowserButton = CMDK2CTXCMSSharePointFolder;

			Shared.AddContextService(K2TxTCMSPage, Wizard);
			Shared.SetK2TextboxProperties(K2TxTCMSPage, true, true, true, false);
			K2TxTCMSPage.ContextBrowserButton = CMDK2CTXCMSPublishingPageFileName;
		}

		/// <summary>
		/// Summary description for EvaluateDesignTimeLink
		/// </summary>
		private void EvaluateDesignTimeLink()
		{
			// The link is shown and enabled when either the site or the list in the definition has
			// parts. With a site of 0 parts and a list of 1, it is visible; with both at 0, it is
			// hidden and disabled.
			if (WizardDefinition.SharePointSite.Parts.Count != 0)
			{
				TxTDesignTimeValues.IsEnabled = true;
				TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
			}
			else if (WizardDefinition.SharePointList.Parts.Count != 0)
			{
				TxTDesignTimeValues.IsEnabled = true;
				TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				TxTDesignTimeValues.IsEnabled = false;
				TxTDesignTimeValues.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// Saves the server items to the definition for this wizard.
		/// </summary>
		/// <returns>True if the item were saved, otherwise false.</returns>
		private bool Save()
		{
			// IsChecked is nullable, so an unset or indeterminate box saves as false.
			this.EventItem.PublishingPage.CheckIn.EnableModeration = (CHKEnableModeration.IsChecked == true);
			this.EventItem.PublishingPage.PublishingServer.SharePointSite = K2TxTCMSSharePointSite.K2Field;
			this.EventItem.PublishingPage.PublishingServer.SharePointFolder = K2TxTCMSSharePointFolder.K2Field;
			this.EventItem.PublishingPage.SharePointPage = K2TxTCMSPage.K2Field;

			// Returns true on every call.
			return true;
		}

		#endregion


	}
}
