/*
 * Lets the user choose where a publishing page is copied from: either a SharePoint site, pages
 * library and page, or a process field they pick. Once the plugin context is set, InitializePage
 * configures the text boxes and LoadData binds them to the event item. Each activation reloads the
 * controls, and the check box switches which inputs are enabled and required. OnValidate checks
 * the active inputs in order, stopping at the first failure, then saves. The validation helpers
 * write the chosen site and list back into WizardDefinition, while Save writes the text box fields
 * into EventItem.PublishingPage.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Design.SharePoint.Integration;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;


namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageFeature
{
	public partial class CMSPublishingPageCopyFrom : WizardPage
	{
		/// <summary>
		/// Created on first read of ResourceManager and disposed in Dispose.
		/// </summary>
		private ResManager _resourceManager;
		private IWizardHostService _wizardHostService;
		private IModalWindow _modalWindow;
		/// <summary>
		/// Holds the library browser opened last by ReadSharePointFolder; Dispose unhooks its OK
		/// and Cancel handlers before disposing it.
		/// </summary>
		private DialogWindow _sharePointBrowserWindow;
		/// <summary>
		/// Built lazily by the SharePointValidation getter and reused until Dispose.
		/// </summary>
		private SharePointValidation _sharePointValidation;

		/// <summary>
		/// Both handlers subscribed here are removed again in Dispose.
		/// </summary>
		public CMSPublishingPageCopyFrom(PersistableContainerObject dataObj)
			: base(dataObj)
		{
			InitializeComponent();

			this.Loaded += new RoutedEventHandler(CMSPublishingPageCopyFrom_Loaded);
			// The handler returns false to reject a field part before it is added to the user
			// field box.
			this.K2TxTUserField.AddingFieldPart += new AddingPartHandler(K2TxTUserField_AddingFieldPart);
		}

		#region Properties
		/// <summary>
		/// Gets assoicated EventItem for this wizard
		/// </summary>
		private PublishingServerEventItem EventItem
		{
			get
			{
				// DataObject must be a PublishingServerEvent; otherwise the as cast yields null
				// and the next line throws.
				PublishingServerEvent evnt = base.DataObject as PublishingServerEvent;
				return evnt.EventItem as PublishingServerEventItem;
			}
		}

		public IWizardHostService WizardHost
		{
			get
			{
				return _wizardHostService;
			}
			set
			{
				_wizardHostService = value;
			}
		}

		public PublishingServerEventWizardDefinition WizardDefinition
		{
			get
			{
				// Has the same precondition as EventItem: DataObject must be a
				// PublishingServerEvent.
				return (((base.DataObject as PublishingServerEvent).WizardDefinition) as PublishingServerEventWizardDefinition);
			}
		}

		public SharePointValidation SharePointValidation
		{
			get
			{
				// Returns null while WizardHost is unset; once built, the same instance is
				// returned on every later read.
				if (WizardHost != null && _sharePointValidation == null)
				{
					_sharePointValidation = new SharePointValidation(WizardHost,
						EventItem, EventItem.CredentialCache);
				}
				return _sharePointValidation;
			}
			set
			{
				_sharePointValidation = value;
			}
		}

		public ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					_resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
				}
				return _resourceManager;
			}
		}

		public CultureInfo CultureInfo
		{
			get { return CultureInfo.CurrentUICulture; }
		}
		#endregion

		#region Methods

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		/// <summary>
		/// Reloads every control from the event item each time the page is shown, so it always
		/// reflects the stored model.
		/// </summary>
		protected override bool OnActivate()
		{
			LoadData();

			return base.OnActivate();
		}

		protected override bool OnDeactivate()
		{
			//There are no explict "Next" or "Back" buttons, so we use the OnDeactivate method instead of the OK click event.
			Save();

			return base.OnDeactivate();
		}

		protected override bool OnValidate()
		{
			// IsChecked.Value below throws if the check box ever holds null, so it must stay
			// two-state.
			string fieldRequiredError = ResourceManager.GetString("errorPublishingProcessFieldRequired", CultureInfo);

			//If we are uploading from a SharePoint byte stream...
			if (!CHKCopyFromUserField.IsChecked.Value)
			{
				// Passes required as false; on success the helper has already written the
				// evaluated site into WizardDefinition.SharePointSite.
				if (!IsValidSharePointSite(false))
				{
					this.ShowK2Error(K2TxTCMSSharePointSite,
						 SPSharedResources.errorInvalidSite);
					return false;
				}

				// Each error is cleared only after its own check passes, and the method returns at
				// the first failure, so at most one new error appears per call.
				this.HideK2Error(K2TxTCMSSharePointSite);

				if (!IsValidSharePointList(false))
				{
					this.ShowK2Error(K2TxTCMSSharePointFolder,
							SPSharedResources.errorInvalidLibrary);
					return false;
				}

				this.HideK2Error(K2TxTCMSSharePointFolder);

				// Restricts the page check to ASPX items.
				StandardValidation.MimeType[] MimeTypeCollection = new StandardValidation.MimeType[] { StandardValidation.MimeType.ASPX };

				// The page box is checked only when IsValueTypePartField is true for its field;
				// otherwise no page check runs and any earlier page error is not cleared.
				if (SharePointValidation.IsValueTypePartField(K2TxTCMSPage.K2Field))
				{
					if (!IsValidSharePointListItem(true, MimeTypeCollection))
					{
						this.ShowK2Error(K2TxTCMSPage,
							SPSharedResources.errorInvalidPageName);
						return false;
					}
					this.HideK2Error(K2TxTCMSPage);
				}
			}
			else //using user-defined K2 field
			{
				if (CHKCopyFromUserField.IsChecked.Value && K2TxTUserField.IsEmpty)
				{
					this.ShowK2Error(K2TxTUserField, fieldRequiredError);
					return false;
				}

				this.HideK2Error(K2TxTUserField);
			}

			// Saves only after every check passes; OnDeactivate, by contrast, saves without
			// validating.
			Save();

			return base.OnValidate();
		}

		protected internal virtual string OnGetInfoTipText()
		{
			return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
		}

		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			// Runs after the base sets the plugin context, because InitializeK2 reads Wizard for
			// the context services.
			InitializePage();
		}

		protected override void Dispose(bool disposing)
		{
			// Managed objects are released only when disposing; the field resets below run in both
			// cases.
			if (disposing)
			{
				if (_resourceManager != null)
				{
					_resourceManager.Dispose();
				}

				if (_sharePointValidation != null)
				{
					_sharePointValidation.Dispose();
				}

				if (_modalWindow != null)
				{
					_modalWindow.Dispose();
					_modalWindow = null;
				}

				if (_sharePointBrowserWindow != null)
				{
					// Removing a new delegate instance works because delegate equality compares
					// target and method, so the handlers attached in ReadSharePointFolder are the
					// ones removed.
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

				if (K2TxTUserField != null)
				{
					K2TxTUserField.AddingFieldPart -= new AddingPartHandler(K2TxTUserField_AddingFieldPart);
					K2TxTUserField.Dispose();
					K2TxTUserField = null;
				}

				this.Loaded -= new RoutedEventHandler(CMSPublishingPageCopyFrom_Loaded);
			}
			_wizardHostService = null;
			_resourceManager = null;
			TxTDesignTimeValues = null;
			_sharePointValidation = null;

			base.Dispose(disposing);
		}
		#endregion

		#region Event Handlers
		private void CHKCopyFromUserField_Checked(object sender, RoutedEventArgs e)
		{
			// EnableContentField sets IsChecked again; WPF raises no new Checked event when the
			// value does not change, so this does not recurse.
			EnableContentField(true);
		}

		private void CHKCopyFromUserField_Unchecked(object sender, RoutedEventArgs e)
		{
			EnableContentField(false);
		}

		private void CMSPublishingPageCopyFrom_Loaded(object sender, RoutedEventArgs e)
		{
		}

		public void MyCancel(object sender, EventArgs e)
		{
		}

		public void MyOK(object sender, EventArgs e)
		{
			// After a library is chosen in the browser, this decides again whether the design-time
			// values link is shown.
			EvaluateDesignTimeLink();
		}

		private void CMDReadSharePointFolder_Click(object sender, RoutedEventArgs e)
		{
			// Passes required as true, so an empty site counts as a failure here, unlike in
			// OnValidate.
			bool foundSiteUrl = IsValidSharePointSite(true);

			if (!foundSiteUrl)
			{
				this.ShowK2Error(K2TxTCMSSharePointSite, SharePointValidation.ErrorMessage);
				return;
			}

			// The browser opens on the site that GetSharePointSite resolves from the text box and
			// the stored site field.
			ReadSharePointFolder(SharePointValidation.GetSharePointSite(K2TxTCMSSharePointSite,
				WizardDefinition.SharePointSite));
		}

		/// <summary>
		/// Works on copies of the stored fields because the edit helpers take them by ref.
		/// </summary>
		private void TxTDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
		{
			K2Field tmpField = WizardDefinition.SharePointSite;
			K2Field tmpListField = WizardDefinition.SharePointList;

			ModalWindowButtonTypes bt = ModalWindowButtonTypes.Ok;

			// With site parts but no list parts, only the site is edited; with both, site and list
			// are edited together; with no site parts, bt stays Ok and the unchanged copies are
			// written back.
			if (tmpField.Parts.Count > 0 && tmpListField.Parts.Count == 0)
			{
				bt = SharePointValidation.EditSharePointSite(K2TxTCMSSharePointSite, ref tmpField);
			}
			else if (tmpField.Parts.Count > 0 && tmpListField.Parts.Count > 0)
			{
				bt = SharePointValidation.EditSharePointList(K2TxTCMSSharePointSite, ref tmpField,
				K2TxTCMSSharePointFolder, ref tmpListField, BrowserType.DocumentLibraries);
			}

			// Cancelling any edit leaves WizardDefinition untouched.
			if (bt == ModalWindowButtonTypes.Ok)
			{
				WizardDefinition.SharePointSite = tmpField;
				WizardDefinition.SharePointList = tmpListField;
			}
		}

		private bool K2TxTUserField_AddingFieldPart(object sender, K2FieldPart part)
		{
			// Parts that are not XmlFieldPart pass without any check.
			bool retVal = true;

			//XML Field
			if (part is XmlFieldPart)
			{
				// An XML part must first match the schema named by the embedded resource string.
				retVal = StandardValidation.EvaluateXmlFieldPartWithSchema((EventItem as EventItem).Event.Activity.Process,
					part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");

				if (!retVal)
				{
					this.ShowK2Error(sender as SourceCode.Workflow.WizardFramework.Controls.K2TextBox, SPSharedResources.errorInvalidContent);
					return false;
				}

				// It must also be a SharePoint integration field whose type is an item or a
				// string.
				retVal = StandardValidation.IsValidSPIntegrationField((EventItem as EventItem).Event.Activity.Process,
					part as XmlFieldPart, new ItemTypes[] { ItemTypes.Item /*SPListItem*/, ItemTypes.String /* SPListItem.URL */ });

				if (!retVal)
				{
					this.ShowK2Error(sender as SourceCode.Workflow.WizardFramework.Controls.K2TextBox, SPSharedResources.errorInvalidContent);
					return false;
				}
			}

			return true;
		}

		private void CMDSharePointSiteTest_Click(object sender, RoutedEventArgs e)
		{
			// Falls back to the host's current wizard when Wizard is unset; the as cast yields
			// null if that wizard is not a PropertyWizard.
			if (Wizard != null)
				WizardHelper.TestConnection(Wizard, K2TxTCMSSharePointSite.DesignTimeValue, EventItem.CredentialCache);
			else
				WizardHelper.TestConnection(WizardHost.CurrentWizard as PropertyWizard, K2TxTCMSSharePointSite.DesignTimeValue, EventItem.CredentialCache);
		}
		#endregion

		#region UI management
		private bool IsValidSharePointSite(bool required)
		{
			// The site is evaluated on a local copy and written back only when the result is Ok.
			K2Field tmpField = WizardDefinition.SharePointSite;
			bool isGoodSite = false;

			if (SharePointValidation.EvaluateDesignTimeSharePointSite(K2TxTCMSSharePointSite, ref tmpField, required) == ModalWindowButtonTypes.Ok)
			{
				WizardDefinition.SharePointSite = tmpField;
				isGoodSite = true;
			}

			return isGoodSite;
		}

		private bool IsValidSharePointList(bool required)
		{
			K2Field tmpSiteField = WizardDefinition.SharePointSite;
			K2Field tmpListField = WizardDefinition.SharePointList;
			bool isGoodList = false;

			// Site and list are evaluated together, and both are written back only when the result
			// is Ok.
			if (SharePointValidation.EvaluateDesignTimeSharePointList(K2TxTCMSSharePointSite, ref tmpSiteField,
				K2TxTCMSSharePointFolder, ref tmpListField, required, BrowserType.DocumentLibraries) == ModalWindowButtonTypes.Ok)
			{
				WizardDefinition.SharePointSite = tmpSiteField;
				WizardDefinition.SharePointList = tmpListField;
				isGoodList = true;
			}

			return isGoodList;
		}

		private bool IsValidSharePointListItem(bool required, StandardValidation.MimeType[] MimeTypeCollection)
		{
			// Returns the helper's result directly; the caller supplies the allowed MIME types.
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
				// A new browser window is built on every call, and the field keeps only the latest
				// one.
				_sharePointBrowserWindow = new DialogWindow(WizardHost);
				_sharePointBrowserWindow.Type = BrowserType.DocumentLibraries;
				// Limits the browser to lists of the pages library template.
				SourceCode.SharePoint.WebServices.K2SPListTemplateType[] listTemplates =
                    new SourceCode.SharePoint.WebServices.K2SPListTemplateType[] { SourceCode.SharePoint.WebServices.K2SPListTemplateType.Pages_Library };
				_sharePointBrowserWindow.ListTemplateTypes = listTemplates;
				_sharePointBrowserWindow.SiteURL = sharePointSite;
				_sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
				// The selection is written straight into the folder text box, and
				// ReturnSelectedObject is set so the chosen object is returned.
				_sharePointBrowserWindow.ResultField = K2TxTCMSSharePointFolder;
				_sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
				_sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
				_sharePointBrowserWindow.ReturnSelectedObject = true;

				_sharePointBrowserWindow.ShowDialog();
			}
			catch
			{
				// Any exception while building or showing the browser is reported as an invalid
				// site on the folder box.
				this.ShowK2Error(K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidSite);
			}
		}

		private void InitializePage()
		{
			this.PageHelpIndex = "20010";

			// The text boxes are configured before LoadData binds fields into them, and the
			// localized resources are applied last.
			InitializeK2();
			LoadData();
			InitializeResources();
		}

		private void Bind()
		{
			// PublishingPage must be a PublishingPageBase, or these casts throw
			// InvalidCastException.
			K2TxTCMSSharePointSite.K2Field = ((PublishingPageBase)EventItem.PublishingPage).PublishingServer.SharePointSite;
			K2TxTCMSSharePointFolder.K2Field = ((PublishingPageBase)EventItem.PublishingPage).PublishingServer.SharePointFolder;
			K2TxTCMSPage.K2Field = ((PublishingPageBase)EventItem.PublishingPage).SharePointPage;
			K2TxTUserField.K2Field = EventItem.PublishingPage.K2FieldIntegration.K2Field;
		}

		private void LoadData()
		{
			Bind();
			// Restores the check box and the enabled state of the inputs from the stored Integrate
			// flag.
			EnableContentField(EventItem.PublishingPage.K2FieldIntegration.Integrate);
			EvaluateDesignTimeLink();
		}

		private void InitializeK2()
		{
			Shared.AddContextService(K2TxTCMSSharePointSite, Wizard, typeof(SharePointURL));
			Shared.SetK2TextboxProperties(K2TxTCMSSharePointSite,
				true, true, true, false);
			K2TxTCMSSharePointSite.ContextBrowserButton =
				this.CMDK2CTXCMSSharePointSite;

			Shared.AddContextService(K2TxTCMSSharePointFolder, Wizard);
			Shared.SetK2TextboxProperties(K2TxTCMSSharePointFolder,
				true, false, false, true);
			K2TxTCMSSharePointFolder.ContextBrowserButton =
				this.CMDK2CTXCMSSharePointFolder;

			Shared.AddContextService(K2TxTCMSPage, Wizard);
			Shared.SetK2TextboxProperties(K2TxTCMSPage, true);
			K2TxTCMSPage.ContextBrowserButton =
				this.CMDK2CTXCMSPage;

			Shared.AddContextService(K2TxTUserField, Wizard);
			Shared.SetK2TextboxProperties(K2TxTUserField, false, true, false, true, FieldFilters.XmlFieldParts);
			K2TxTUserField.ContextBrowserButton = CMDK2CTXUserField;
		}

		private void EnableContentField(bool state)
		{
			// Setting IsChecked from code keeps the check box in step when this is called from
			// LoadData.
			CHKCopyFromUserField.IsChecked = state;

			//Check box is tied to EventItem.PublishingPage.K2FieldIntegration.Integrate..
			//When Integrate = true, we check K2TxTUserField for data
			if (state)
			{
				//we use a user-defined field for "Content"..

				K2TxTCMSSharePointSite.IsEnabled = false;
				K2TxTCMSSharePointFolder.IsEnabled = false;
				K2TxTCMSPage.IsEnabled = false;

				K2TxTCMSSharePointSite.IsRequired = false;
				K2TxTCMSSharePointFolder.IsRequired = false;
				K2TxTCMSPage.IsRequired = false;

				// Integrate is written to the model immediately, so just toggling the check box
				// changes the event item even if Save never runs.
				EventItem.PublishingPage.K2FieldIntegration.Integrate = true;

				// In user-field mode, only the user field and its browse button can be used.
				K2TxTUserField.IsEnabled = true;
				K2TxTUserField.IsRequired = true;
				CMDK2CTXUserField.IsEnabled = true;
			}
			else
			{
				//Otherwise, default to the SharePoint file, first.

				K2TxTCMSSharePointSite.IsEnabled = true;
				K2TxTCMSSharePointFolder.IsEnabled = true;
				K2TxTCMSPage.IsEnabled = true;

				K2TxTCMSSharePointSite.IsRequired = true;
				K2TxTCMSSharePointFolder.IsRequired = true;
				K2TxTCMSPage.IsRequired = true;

				// Turning the mode off clears only the flag; the stored user field is not cleared.
				EventItem.PublishingPage.K2FieldIntegration.Integrate = false;

				K2TxTUserField.IsEnabled = false;
				K2TxTUserField.IsRequired = false;
				CMDK2CTXUserField.IsEnabled = false;
			}
		}

		/// <summary>
		/// The link shows when either the site or the list has at least one part, and hides only
		/// when both are empty.
		/// </summary>
		private void EvaluateDesignTimeLink()
		{
			//Hide design time link when a SharePoint path has not been selected yet..
			if (WizardDefinition.SharePointSite.Parts.Count != 0)
			{
				TxTDesignTimeValues.IsEnabled = true;

				TxTDesignTimeValues.Visibility = Visibility.Visible;
			}
			else if (WizardDefinition.SharePointList.Parts.Count != 0)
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
		#endregion

		#region Data management
		/// <summary>
		/// Saves data for the wizard to the current EventItem
		/// </summary>
		/// <returns></returns>
		private bool Save()
		{
			// The user field is stored only in user-field mode and only when it is not empty.
			if (CHKCopyFromUserField.IsChecked.Value && !K2TxTUserField.IsEmpty)
			{
				//Copy from user-defined K2Field..
				EventItem.PublishingPage.K2FieldIntegration.Integrate = CHKCopyFromUserField.IsChecked.Value;
				EventItem.PublishingPage.K2FieldIntegration.K2Field = K2TxTUserField.K2Field;
                // The first part's text becomes the integration name, so the field must have at
                // least one part, which the IsEmpty check above is relied on to ensure.
                EventItem.PublishingPage.K2FieldIntegration.Name = K2TxTUserField.K2Field.Parts[0].Text;
			}

			((PublishingPageBase)EventItem.PublishingPage).PublishingServer.SharePointSite =
				K2TxTCMSSharePointSite.K2Field;
			((PublishingPageBase)EventItem.PublishingPage).PublishingServer.SharePointFolder =
				K2TxTCMSSharePointFolder.K2Field;
			((PublishingPageBase)EventItem.PublishingPage).SharePointPage =
				K2TxTCMSPage.K2Field;

			return true;
		}
		#endregion
	}
}
