/*
 * Implements a WPF wizard page where the user chooses the SharePoint site, the publishing pages
 * library and the page name used when moving a publishing page. The constructor builds the XAML,
 * and the rest of the setup waits until the plugin context is set: InitializePage then binds three
 * K2 textboxes to the event item's page mapping, configures them and applies localized resources.
 * LoadData rebinds the textboxes on every activation, and Save writes their fields back on
 * deactivation and after validation succeeds. Site and library checks go through a lazily created
 * SharePointValidation helper that may replace the wizard definition's destination site and list
 * fields. Those fields also decide whether the design-time values link is shown.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Framework;
using SourceCode.SharePoint.WebServices;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Design.UI;
using SourceCode.Workflow.Design.SharePoint.Integration;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Enums;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;


namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.MovePageFeature
{
	/// <summary>
	/// Interaction logic for CMSPublishingPageMoveTo.xaml
	/// </summary>
	public partial class CMSPublishingPageMoveTo: WizardPage
	{

		//------------------------------------
		// Properties
		//------------------------------------
		#region "Properties"
		/// <summary>
		/// Declaration section
		/// </summary>
		private ResManager _resourceManager = null;

		/// <summary>
		/// Assigned from outside through WizardHost. The SharePointValidation helper and the
		/// browser dialog both need it.
		/// </summary>
		private IWizardHostService _wizardHostService = null;
		private IModalWindow _modalWindow = null;
		/// <summary>
		/// Held in a field so that Dispose can unhook MyOK and MyCancel from the dialog before
		/// disposing it.
		/// </summary>
		private SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow _sharePointBrowserWindow = null;
		private SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation _sharePointValidation = null;


		/// <summary>
		/// Non localized properties (Strings are localized in Resource files)
		/// </summary>

		private PublishingServerEventItem EventItem
		{
			get
			{
				// Relies on DataObject being a PublishingServerEvent whose EventItem is a
				// PublishingServerEventItem. Otherwise the `as` casts yield null and the member
				// access throws.
				return ((DataObject as PublishingServerEvent).EventItem as PublishingServerEventItem);
			}
		}

		public IWizardHostService WizardHost
		{
			get { return _wizardHostService; }
			set { _wizardHostService = value; }
		}

		public PublishingServerEventWizardDefinition WizardDefinition
		{
			get
			{
				return (DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition;
			}
		}

		public SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation SharePointValidation
		{
			get
			{
				// Created on first read, but only once WizardHost is non-null; until then this
				// returns null. Building it also reads EventItem and its CredentialCache, so
				// DataObject must already be set.
				if (WizardHost != null && _sharePointValidation == null)
				{
					_sharePointValidation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
				}
				return _sharePointValidation;
			}
			set { _sharePointValidation = value; }
		}

		/// <summary>
		/// Localized properties (Strings are localized in Resource files)
		/// </summary>

		public ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					// Created lazily from this resource base name. It is shared by
					// InitializeResources and OnGetInfoTipText and disposed in Dispose.
					_resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
				}
				return _resourceManager;
			}
		}

		public System.Globalization.CultureInfo CultureInfo
		{
			get
			{
				return System.Globalization.CultureInfo.CurrentUICulture;
			}
		}
		#endregion


		#region "Wizard methods"
		//---- WIZARD METHODS -------------------------------------

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}


		/// <summary>
		///     OnActivate - Called when the wizard is being navigate to this wizard page (GUI).
		///     Use this to bind your controls to their property values.
		/// </summary>
		protected override bool OnActivate()
		{
			// Rebinding on each activation makes the textboxes show the mapping's current fields,
			// including any page parts seeded by LoadData.
			LoadData();
			return base.OnActivate();
		}


		/// <summary>
		///     OnDeactivate - Called when the wizard is leaving the wizard page (GUI).
		/// </summary>
		protected override bool OnDeactivate()
		{
			// Writes the textbox fields back whenever the page is left, whether or not OnValidate
			// ran or passed.
			Save();
			return base.OnDeactivate();
		}

		/// <summary>
		///     OnValidate - Called when the wizard is navigating to the next or previous page,
		///     also called when the wizard is about to be finished.  If you return false, page will not change
		/// </summary>
		protected override bool OnValidate()
		{
			// Validate SharePoint Site
			if (!IsValidSharePointSite(false))
			{
				// Passes required as false, while the browse button passes true. The first failing
				// check shows its error and stops the later checks.
				ShowK2Error(K2TxTCMSSharePointSite, SPSharedResources.errorInvalidSite);
				return false; // Prevents moving to next page
			}
			else
			{
				HideK2Error(K2TxTCMSSharePointSite);
			}

			// Validate SharePoint List
			if (!IsValidSharePointList(false))
			{
				ShowK2Error(K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidLibrary);
				return false; // Prevents moving to next page
			}
			else
			{
				HideK2Error(K2TxTCMSSharePointFolder);
			}

			// The page name is checked only when the publishing page is not integrated with K2
			// fields. This matches LoadData, which disables the page textbox in that case.
			if (!EventItem.PublishingPage.K2FieldIntegration.Integrate)
			{
				// Validate SharePoint Page
				StandardValidation.MimeType[] MimeTypeCollection = 
			{
			  StandardValidation.MimeType.ASPX
			};
				// The item check runs only when the helper reports the page field as a value-type
				// part. That check requires a value and accepts only the ASPX MIME type.
				if (SharePointValidation.IsValueTypePartField(K2TxTCMSPage.K2Field))
				{
					if (!IsValidSharePointListItem(true, MimeTypeCollection))
					{
						ShowK2Error(K2TxTCMSPage, SPSharedResources.errorInvalidPageName);
						return false; // Prevents moving to next page
					}
					else
					{
						HideK2Error(K2TxTCMSPage);
					}
				}
			}

			// Reached only after every check passes, so the mapping is saved before base
			// validation allows navigation.
			Save();
			return base.OnValidate();// Allows moving to next page
		}


		protected internal virtual string OnGetInfoTipText()
		{
			return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
		}

		#endregion

		#region "Methods / Events"

		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();
			// InitializePage has to wait until here because InitializeK2 registers context
			// services against Wizard.
			InitializePage();
		}


		/// <summary>
		///     Clean up any resources being used.
		///     This Page will be disposed when the WizardPage is closed. 
		///     That also means whenever, you navigate 
		///     away from this page onto another wizard page, this page will be disposed.
		///     Do any clean-up here. 
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Managed objects are released only when disposing is true. The field resets after
			// this block run in both cases.
			if (disposing)
			{
				if (_resourceManager != null)
					_resourceManager.Dispose();
				if (_sharePointValidation != null)
					_sharePointValidation.Dispose();
				if (_modalWindow != null)
				{
					_modalWindow.Dispose();
					_modalWindow = null;
				}

				if (_sharePointBrowserWindow != null)
				{
					// Handlers are detached first so the disposed dialog no longer references this
					// page.
					_sharePointBrowserWindow.OKClicked -= new EventHandler(MyOK);
					_sharePointBrowserWindow.CancelClicked -= new EventHandler(MyCancel);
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

				Loaded -= new RoutedEventHandler(CMSPublishingPageMoveTo_Loaded);
			}
			_wizardHostService = null;
			_resourceManager = null;
			TxTDesignTimeValues = null;
			_sharePointValidation = null;

			base.Dispose(disposing);
		}


		#endregion

		#region "Event Implementations"

		private void CMSPublishingPageMoveTo_Loaded(object sender, RoutedEventArgs e)
		{
		}

		public void MyCancel(object sender, EventArgs e)
		{

		}

		public void MyOK(object sender, EventArgs e)
		{
			// The dialog's selection can change what the page shows, so the visibility of the
			// design-time values link is re-evaluated.
			EvaluateDesignTimeLink();
		}

		private void CMDReadSharePointFolder_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			// Browsing needs a site, so required is true here. On failure the helper's own error
			// message is shown.
			bool IsValidSite = IsValidSharePointSite(true);
			if (!IsValidSite)
			{
				ShowK2Error(K2TxTCMSSharePointSite, SharePointValidation.ErrorMessage);
				return;
			}
			else
			{
				// The helper resolves the site from the site textbox and the destination site
				// field, and that site is given to the browser.
				ReadSharePointFolder(SharePointValidation.GetSharePointSite(K2TxTCMSSharePointSite, WizardDefinition.DestinationSharePointSite));
			}
		}

		private void TxTDesignTimeValues_MouseDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			K2Field SharePointSiteField = WizardDefinition.DestinationSharePointSite;
			K2Field SharePointListField = WizardDefinition.DestinationSharePointList;
			ModalWindowButtonTypes ButtonType = ModalWindowButtonTypes.OK;

			// Chooses the editor: a site but no list opens the site editor, and both present opens
			// the list editor restricted to document libraries. If the site field is empty, no
			// editor opens and ButtonType stays OK, so the current fields are written back
			// unchanged.
			if (SharePointSiteField.Parts.Count != 0 && SharePointListField.Parts.Count == 0)
			{
				ButtonType = SharePointValidation.EditSharePointSite(K2TxTCMSSharePointSite, ref SharePointSiteField);
			}
			else if (SharePointSiteField.Parts.Count != 0 && SharePointListField.Parts.Count != 0)
			{
				ButtonType = SharePointValidation.EditSharePointList(K2TxTCMSSharePointSite, ref SharePointSiteField, K2TxTCMSSharePointFolder, ref SharePointListField, BrowserType.DocumentLibraries);
			}

			// The edited fields, passed by reference, are committed to the wizard definition only
			// when the editor closes with OK.
			if (ButtonType == ModalWindowButtonTypes.OK)
			{
				WizardDefinition.DestinationSharePointSite = SharePointSiteField;
				WizardDefinition.DestinationSharePointList = SharePointListField;
			}
		}

		private void CMDSharePointSiteTest_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			// Falls back to the host's current wizard, cast to PropertyWizard, when this page has
			// no Wizard.
			if (Wizard != null)
			{
				WizardHelper.TestConnection(Wizard, K2TxTCMSSharePointSite.DesignTimeValue, EventItem.CredentialCache);
			}
			else
			{
				WizardHelper.TestConnection(WizardHost.CurrentWizard as PropertyWizard, K2TxTCMSSharePointSite.DesignTimeValue, EventItem.CredentialCache);
			}
		}
		#endregion

		#region "Supporting methods"

		private bool IsValidSharePointSite(bool required)
		{
			// The field is passed by reference so the helper can replace it. The definition is
			// updated only on an OK result, which is also what makes the site count as valid.
			K2Field SharePointSiteField = WizardDefinition.DestinationSharePointSite;
			bool IsValid = false;

			if (SharePointValidation.EvaluateDesignTimeSharePointSite(K2TxTCMSSharePointSite, ref SharePointSiteField, required) == ModalWindowButtonTypes.OK)
			{
				WizardDefinition.DestinationSharePointSite = SharePointSiteField;
				IsValid = true;
			}
			return IsValid;
		}

		private bool IsValidSharePointList(bool required)
		{
			K2Field SharePointSiteField = WizardDefinition.DestinationSharePointSite;
			K2Field SharePointListField = WizardDefinition.DestinationSharePointList;
			bool IsValid = false;

			// The site and list fields are both passed by reference and are written back together
			// only on an OK result.
			if (SharePointValidation.EvaluateDesignTimeSharePointList(K2TxTCMSSharePointSite, ref SharePointSiteField, K2TxTCMSSharePointFolder, ref SharePointListField, required, BrowserType.DocumentLibraries) == ModalWindowButtonTypes.OK)
			{
				WizardDefinition.DestinationSharePointSite = SharePointSiteField;
				WizardDefinition.DestinationSharePointList = SharePointListField;
				IsValid = true;
			}
			return IsValid;
		}

		private bool IsValidSharePointListItem(bool required, StandardValidation.MimeType[] MimeTypeCollection)
		{
			return SharePointValidation.EvaluateDesignTimeSharePointListItem(K2TxTCMSPage, required, MimeTypeCollection);
		}

		private void InitializeResources()
		{
			ResourceManager.InitializeResources(this);
		}

		private void ReadSharePointFolder(K2Field sharePointSite)
		{
			try
			{
				// Configures the browser to show only publishing pages libraries, write the
				// selection into the folder textbox and return the selected object.
				_sharePointBrowserWindow = new SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow(WizardHost);
				_sharePointBrowserWindow.Type = BrowserType.DocumentLibraries;
				K2SPListTemplateType[] ListTemplateTypes = { K2SPListTemplateType.KIX_CMS_Publishing_Pages };
				_sharePointBrowserWindow.ListTemplateTypes = ListTemplateTypes;
				_sharePointBrowserWindow.SiteURL = sharePointSite;
				_sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
				_sharePointBrowserWindow.ResultField = K2TxTCMSSharePointFolder;
				_sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
				_sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
				_sharePointBrowserWindow.ReturnSelectedObject = true;
				// Opened modally. Any exception during setup or display is reported as an invalid
				// site on the folder textbox.
				_sharePointBrowserWindow.ShowDialog();
			}
			catch
			{
				ShowK2Error(K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidSite);
			}
		}

		private void InitializePage()
		{
			PageHelpIndex = "20018";
			// LoadData binds the fields and sets the link visibility. InitializeK2 then configures
			// the textboxes, and resources are applied last.
			LoadData();
			InitializeK2();
			InitializeResources();
		}

		private void Bind()
		{
			// The textboxes hold the mapping's own field objects, and Save assigns them back to
			// the same properties.
			K2TxTCMSSharePointSite.K2Field = EventItem.PublishingPageMapping.PublishingServer.SharePointSite;
			K2TxTCMSSharePointFolder.K2Field = EventItem.PublishingPageMapping.PublishingServer.SharePointFolder;
			K2TxTCMSPage.K2Field = EventItem.PublishingPageMapping.SharePointPage;
		}

		private void LoadData()
		{
			Bind();

			if (EventItem.PublishingPage.K2FieldIntegration.Integrate)
			{
				K2TxTCMSPage.IsEnabled = false;
			}
			else
			{
				K2TxTCMSPage.IsEnabled = true;
				// Seeds an empty mapping page from the publishing page's parts. For example, if
				// the mapping has 0 parts and PublishingPage.SharePointPage has 2, the mapping
				// receives those 2 parts through ToArray and the textbox is rebound.
				if (EventItem.PublishingPageMapping.SharePointPage.Parts.Count == 0)
				{
					EventItem.PublishingPageMapping.SharePointPage.Parts.AddRange(EventItem.PublishingPage.SharePointPage.Parts.ToArray());
					K2TxTCMSPage.K2Field = EventItem.PublishingPageMapping.SharePointPage;
				}
			}

			EvaluateDesignTimeLink();
		}

		private void InitializeK2()
		{
			// Only the site textbox gets a SharePointURL context service. Each textbox is paired
			// with its own context browser button.
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTCMSSharePointSite, Wizard, typeof(SharePointURL));
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTCMSSharePointSite, true, true, true, false);
			K2TxTCMSSharePointSite.ContextBrowserButton = CMDK2CTXCMSSharePointSite;

			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTCMSSharePointFolder, Wizard);
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTCMSSharePointFolder, true, false, false, true);
			K2TxTCMSSharePointFolder.ContextBrowserButton = CMDK2CTXCMSSharePointFolder;

			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTCMSPage, Wizard);
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTCMSPage, true);
			K2TxTCMSPage.ContextBrowserButton = CMDK2CTXCMSPage;
		}

		private void EvaluateDesignTimeLink()
		{
			// The link is shown when the destination site or the destination list has any parts.
			// When both are empty it is disabled and Hidden, which in WPF still keeps its layout
			// space.
			if (WizardDefinition.DestinationSharePointSite.Parts.Count != 0)
			{
				TxTDesignTimeValues.IsEnabled = true;
				TxTDesignTimeValues.Visibility = Visibility.Visible;
			}
			else if (WizardDefinition.DestinationSharePointList.Parts.Count != 0)
			{
				TxTDesignTimeValues.IsEnabled = true;
				TxTDesignTimeValues.Visibility = Visibility.Visible;
			}
			else
			{
				TxTDesignTimeValues.IsEnabled = false;
				TxTDesignTimeValues.Visibility = Visibility.Hidden;
			}
		}

		private bool Save()
		{
			// Always returns true. Its callers ignore the result.
			EventItem.PublishingPageMapping.PublishingServer.SharePointSite = K2TxTCMSSharePointSite.K2Field;
			EventItem.PublishingPageMapping.PublishingServer.SharePointFolder = K2TxTCMSSharePointFolder.K2Field;
			EventItem.PublishingPageMapping.SharePointPage = K2TxTCMSPage.K2Field;
			return true;
		}

		public CMSPublishingPageMoveTo(PersistableContainerObject dataObj) :
			base(dataObj)
		{

			// Builds the XAML-defined controls. Everything that needs the wizard waits for
			// OnSetPluginContext.
			InitializeComponent();
			Loaded += new RoutedEventHandler(CMSPublishingPageMoveTo_Loaded);
		}
		#endregion

	}
}
