using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using System.ComponentModel;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Publishing;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;
using SourceCode.Workflow.Common.Validation;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Wizards.SharePoint.Publishing.Download.Event;
using SourceCode.SharePoint.WebServices;
using SourceCode.Localization;
using ControlTypes = SourceCode.Workflow.WizardFramework.Localization.ControlTypes;
using OperationTypes = SourceCode.Workflow.WizardFramework.Localization.OperationTypes;
using MsgHelpers = SourceCode.Workflow.WizardFramework.Localization.MessageHelpers;
using System.Windows.Forms;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing
{
	/// <summary>
	/// Interaktionslogik für CMSServerFolderDC.xaml
	/// </summary>
	public partial class CMSServerFolderDC : WizardFramework.WizardPage
	{
		private bool _bCreateUserFieldCancelled;
		private WizardFramework.Localization.ResManager _resourceManager;
		private IWizardHostService _wizardHostService;
		private IModalWindow _modalWindow;
		private SingleTextBox _k2TextBoxWindow;
		public K2Field _inputK2Field;
		private DialogWindow _sharePointBrowserWindow;
		private SharePointValidation _sharePointValidation;

		/// <summary>
		/// Creates the wizard page for the given data object
		/// </summary>
		/// <param name="dataObj"></param>
		public CMSServerFolderDC(PersistableContainerObject dataObj)
			: base(dataObj)
		{
			InitializeComponent();
			Loaded += new RoutedEventHandler(CMSServerFolderDC_Loaded);
			// add event handler for custom K2FieldPart Validation
			K2TxTUserField.AddingFieldPart += new WizardFramework.Controls.AddingPartHandler(K2TxTUserField_AddingFieldPart);
		}

		/// <summary>
		/// DataObject must be a PublishingServerEvent. With any other object the as-cast gives null
		/// and every EventItem access throws.
		/// </summary>
		private PublishingServerEventItem EventItem => (base.DataObject as PublishingServerEvent).EventItem;

		/// <summary>
		/// Wizard host service for this page
		/// </summary>
		public IWizardHostService WizardHost
		{
			get { return _wizardHostService; }
			set { _wizardHostService = value; }
		}

		/// <summary>
		/// Getter for WizardDefinition property
		/// </summary>
		public PublishingServerEventWizardDefinition WizardDefinition => ((Event)(base.DataObject as PublishingServerEvent)).WizardDefinition as PublishingServerEventWizardDefinition;

		public SharePointValidation SharePointValidation
		{
			get
			{
				// The validator is created lazily and only once WizardHost is set. Before that
				// this getter returns null, and callers that dereference it fail.
				if (WizardHost != null && _sharePointValidation == null)
				{
					_sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
				}
				return _sharePointValidation;
			}
			set
			{
				_sharePointValidation = value;
			}
		}

		/// <summary>
		/// Returns instance of a ResourceManager
		/// </summary>
		public WizardFramework.Localization.ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					_resourceManager = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
				}

				return _resourceManager;
			}
		}

		/// <summary>
		/// Gets the CultureInfo of the currently executing thread
		/// </summary>
		public CultureInfo CultureInfo => System.Threading.Thread.CurrentThread.CurrentUICulture;

		/// <summary>
		/// Called when the wizard page is loaded
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		/// <summary>
		/// Called when the wizard page is activated
		/// </summary>
		/// <returns>true is page is activated, false not</returns>
		protected override bool OnActivate()
		{
			// The data is reloaded each time the page is activated, so the controls reflect edits
			// made on other pages.
			LoadData();
			return base.OnActivate();
		}

		/// <summary>
		/// Called when the wizard operation is completed
		/// </summary>
		/// <returns>true if operation is successful, false not</returns>
		protected override bool OnDeactivate()
		{
			// Leaving the page saves without validating, so invalid input is still stored when the
			// user moves away.
			Save();
			return base.OnDeactivate();
		}

		/// <summary>
		/// Called when the wizard is validated before completion
		/// </summary>
		/// <returns>true if validation is successful, false not</returns>
		protected override bool OnValidate()
		{
			string strMessage = ResourceManager.GetString("errorPublishingProcessFieldRequired", CultureInfo);

			// The site is checked with required set to false. The check can still fail, and on
			// failure this page stops and keeps its current state.
			if (!IsValidSharePointSite(false))
			{
				ShowK2Error(K2TxTSharePointSite, SPSharedResources.errorInvalidSite);
				return false;
			}
			HideK2Error(K2TxTSharePointSite);
				
			// An empty process field is rejected only while storing the page in a process field is
			// switched on.
			if (CHKCreateInUserField.IsChecked.Value && K2TxTUserField.IsEmpty)
			{
				ShowK2Error(K2TxTUserField, strMessage);
				return false;
			}
				HideK2Error(K2TxTUserField);

			// Save runs only after both checks pass. base.OnValidate decides the final result.
			Save();
			return base.OnValidate();
		}

		/// <summary>
		/// Called when the wizard needs to update the UI with the regards to the language/culture of the user
		/// </summary>
		protected internal virtual string OnGetInfoTipText()
		{
			return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
		}

		/// <summary>
		/// Called by Beltatia prior to OnWizardStart() to set the PluginConfig property
		/// </summary>
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			InitializePage();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Release event handlers
				Loaded -= new System.Windows.RoutedEventHandler(CMSServerFolderDC_Loaded);
				if (K2TxTUserField != null)
					K2TxTUserField.AddingFieldPart -= new WizardFramework.Controls.AddingPartHandler(K2TxTUserField_AddingFieldPart);
				// The handlers are detached before the windows are disposed, so no callbacks reach
				// this page during teardown.
				if (_modalWindow != null)
				{
					_modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_K2InputWindow_Cancel);
					_modalWindow.WindowClosed -= new EventHandler(_K2InputWindow_OK);
				}
				if (_sharePointBrowserWindow != null)
				{
					_sharePointBrowserWindow.OKClicked -= new EventHandler(MyOK);
					_sharePointBrowserWindow.CancelClicked -= new EventHandler(MyCancel);
				}
				// Dispose ResourceManager object
				if (_resourceManager != null)
					_resourceManager.Dispose();
				// Dispose SharePointValidation
				if (_sharePointValidation != null)
					_sharePointValidation.Dispose();
				// Dispose _inputK2Field object
				if (_inputK2Field != null)
				{
					_inputK2Field.Dispose();
					_inputK2Field = null;
				}
				// Dispose _k2TextBoxWindow object
				if (_k2TextBoxWindow != null)
				{
					_k2TextBoxWindow.Dispose();
					_k2TextBoxWindow = null;
				}
				// Dispose _modalWindow object
				if (_modalWindow != null)
				{
					((IDisposable)_modalWindow).Dispose();
					_modalWindow = null;
				}
				// Dispose _sharePointBrowserWindow object
				if (_sharePointBrowserWindow != null)
				{
					_sharePointBrowserWindow.Dispose();
					_sharePointBrowserWindow = null;
				}
				// Dispose K2TxTSharePointFolder object
				if (K2TxTSharePointFolder != null)
				{
					K2TxTSharePointFolder.Dispose();
					K2TxTSharePointFolder = null;
				}
				// Dispose K2TxTSharePointSite object
				if (K2TxTSharePointSite != null)
				{
					K2TxTSharePointSite.Dispose();
					K2TxTSharePointSite = null;
				}
				// Dispose K2TxTUserField object
				if (K2TxTUserField != null)
				{
					K2TxTUserField.Dispose();
					K2TxTUserField = null;
				}
			}
			// These references are cleared whether or not disposing is true.
			_resourceManager = null;
			_wizardHostService = null;
			TxTDesignTimeValues = null;
			_sharePointValidation = null;
			base.Dispose(disposing);
		}

		#region Event Handlers

		#region Overload CHKSchedulePage
		/// <summary>
		/// Implementation of CHKSchedulePage Checked event handler
		/// </summary>
		/// <param name="sender">The object which fires the event.</param>
		/// <param name="e">Empty EventArgs.</param>
		private void CHKSchedulePage_Checked(object sender, RoutedEventArgs e)
		{
			// Scheduling applies only to create and update. For other actions the checkbox changes
			// nothing in the model.
			switch (EventItem.PublishingAction)
			{
				case PublishingServerEventItem.ePublishingAction.CreateItem:
				case PublishingServerEventItem.ePublishingAction.UpdateItem:
					EventItem.PublishingPage.PublishingSchedule.SchedulePage = true;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Implementation of CHKSchedulePage Unchecked event handler
		/// </summary>
		/// <param name="sender">The object which fires the event.</param>
		/// <param name="e">Empty EventArgs.</param>
		private void CHKSchedulePage_Unchecked(object sender, RoutedEventArgs e)
		{
			switch (EventItem.PublishingAction)
			{
				case PublishingServerEventItem.ePublishingAction.CreateItem:
				case PublishingServerEventItem.ePublishingAction.UpdateItem:
					EventItem.PublishingPage.PublishingSchedule.SchedulePage = false;
					break;
				default:
					break;
			}
		}

		private void CMSServerFolderDC_Loaded(object sender, RoutedEventArgs e)
		{

		}
		#endregion

		#region Overload CHKCreateInUserField
		/// <summary>
		/// Implementation of CHKCreateInUserField Checked event handler
		/// </summary>
		/// <param name="sender">The object which fires the event.</param>
		/// <param name="e">Empty EventArgs.</param>
		private void CHKCreateInUserField_Checked(object sender, RoutedEventArgs e)
		{
			switch (EventItem.PublishingAction)
			{
				case PublishingServerEventItem.ePublishingAction.CreateItem:
				case PublishingServerEventItem.ePublishingAction.UpdateItem:
					// Integrate is set only for create and update. The textbox, its context button
					// and the Create button follow the checkbox state.
					EventItem.PublishingPage.K2FieldIntegration.Integrate = true;
					// Enable ProcessField Textbox
					K2TxTUserField.IsEnabled = true;
					K2TxTUserField.IsRequired = true;
					K2TxTUserField.UpdateLayout();
					// ...Button
					CMDUserFieldCreate.IsEnabled = true;
					CMDK2CTXUserField.IsEnabled = true;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Implementation of CHKCreateInUserField Unchecked event handler
		/// </summary>
		/// <param name="sender">The object which fires the event.</param>
		/// <param name="e">Empty EventArgs.</param>
		private void CHKCreateInUserField_Unchecked(object sender, RoutedEventArgs e)
		{
			switch (EventItem.PublishingAction)
			{
				case PublishingServerEventItem.ePublishingAction.CreateItem:
				case PublishingServerEventItem.ePublishingAction.UpdateItem:
					EventItem.PublishingPage.K2FieldIntegration.Integrate = false;
					// Disable ProcessField Textbox
					K2TxTUserField.IsEnabled = false;
					K2TxTUserField.IsRequired = false;
					K2TxTUserField.UpdateLayout();
					// ...Button
					CMDUserFieldCreate.IsEnabled = false;
					CMDK2CTXUserField.IsEnabled = false;
					break;
				default:
					break;
			}
		}
		#endregion

		#region ButtonHandling

		/// <param name="sender">The object which fires the event.</param>
		/// <param name="e">RoutedEventArgs.</param>
		public void CMDResolvePublishingModerationList_Click(object sender, RoutedEventArgs e)
		{
			bool bSharePointReturner = IsValidSharePointSite(true);
			if (!bSharePointReturner)
			{
				ShowK2Error(K2TxTSharePointSite, SharePointValidation.ErrorMessage);
				return;
			}
			// The moderation list is resolved from the site's design time value, not from its
			// runtime value.
			string SharePointSite = ((K2FieldPart)SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite)).DesignTimeValue;
			ReadModerationList(SharePointSite);
		}

		/// <param name="sender">The object which fires the event.</param>
		/// <param name="e">EventArgs.</param>
		public void MyCancel(object sender, EventArgs e)
		{ }

		/// <summary>
		/// Called when the SharePoint browser window OK button is clicked
		/// </summary>
		/// <param name="sender">The object which fires the event.</param>
		/// <param name="e">EventArgs.</param>
		public void MyOK(object sender, EventArgs e)
		{
			EvaluateDesignTimeLink();
		}

		/// <summary>
		/// implemetation of the CreateField Button Clicked Event Handler - Open UserField Input Window
		/// </summary>
		/// <param name="sender">The object which fires the event.</param>
		/// <param name="e">RoutedEventArgs.</param>
		private void CMDUserFieldCreate_Click(object sender, RoutedEventArgs e)
		{
			// Create a new K2Field
			_inputK2Field = new K2Field(EventItem);

			// An empty type list is passed to SingleTextBox.
			System.Type[] KHTML_T = new System.Type[0];

			_k2TextBoxWindow = new SingleTextBox(WizardHost,
				_inputK2Field,
				ResourceManager.GetString("labelUserProcessFieldLabel", CultureInfo),
				true,
				true,
				false,
				KHTML_T,
				"");

			// Set hight and width for modal window correctly.
			System.Drawing.Size windowSize = new System.Drawing.Size(350, 70);
			_modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _k2TextBoxWindow }, windowSize, false);

			_k2TextBoxWindow.ControlParentWindow = (Window)_modalWindow.AvalonWindowObject;

			_modalWindow.SetTitle(ResourceManager.GetString("labelUserFieldWindowHeading"));
			_modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_K2InputWindow_Cancel);
			_modalWindow.WindowClosed += new EventHandler(_K2InputWindow_OK);
			// WindowClosed fires for both OK and Cancel. This flag is reset before each show so
			// that only the Cancel handler can stop the field from being created.
			_bCreateUserFieldCancelled = false;

			_k2TextBoxWindow.CurrentProcessForProcessFieldNameValidation = EventItem.Event.Activity.Process;
			_k2TextBoxWindow.ShowContextButton = true;
			_modalWindow.ShowButton(ModalWindowButtonTypes.OK);
			_modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
			_modalWindow.Show();
		}

		/// <summary>
		/// Called when the K2 process field input window OK button is pressed
		/// </summary>
		/// <param name="sender">Sender Object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void _K2InputWindow_OK(object sender, EventArgs e)
		{
			// This runs on every close of the modal window. Whether to create the field depends on
			// the cancel flag, not on which button was pressed.
			if (!_bCreateUserFieldCancelled)
				CreateXMLField(_k2TextBoxWindow.ReturnValue);
		}

		/// <summary>
		/// Called when the K2 process field input window Cancel button is pressed
		/// </summary>
		/// <param name="sender">Sender Object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void _K2InputWindow_Cancel(object sender, ModalWindowButtonClickEventArgs e)
		{
			_bCreateUserFieldCancelled = true;
			// The flag is set before Close because closing raises WindowClosed, and that handler
			// reads the flag.
			_modalWindow.Close();
		}
		#endregion

		#region Handling DesignTimeValues

		/// <summary>
		/// Shows the Edit dialog when the link is clicked. TxTDesignTimeValues_MouseDown event handler
		/// </summary>
		/// <param name="sender">Sender Object</param>
		/// <param name="e">Mouse Event arguements</param>
		private void TxTDesignTimeValues_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			K2Field SharePointSite = WizardDefinition.SharePointSite;
			// The definition is updated only when the edit dialog returns OK.
			if (SharePointValidation.EditSharePointSite(K2TxTSharePointSite, ref SharePointSite) == ModalWindowButtonTypes.OK)
			{
				WizardDefinition.SharePointSite = SharePointSite;
			}
		}
		#endregion Handling DesignTimeValues
		#endregion Event Handlers

		#region Information checking

		/// <summary>
		/// This event handler will be called every time the K2TextBox adds a new part (Token)
		/// </summary>
		/// <param name="sender">The sending K2TextBox</param>
		/// <param name="part">The new field part</param>
		private bool K2TxTUserField_AddingFieldPart(object sender, K2FieldPart part)
		{
			bool bReturner = true;


			if (part is Design.XmlFieldPart)
			{
				// A dropped XML field must first match the default field schema, and then be a
				// valid integration field for the start and due date item types. Either failure
				// shows the error and rejects the part.
				bReturner = StandardValidation.EvaluateXmlFieldPartWithSchema(this.EventItem.Event.Activity.Process, part as Design.XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");
				if (!bReturner)
				{
					ShowK2Error(sender as WizardFramework.Controls.K2TextBox, SPSharedResources.errorInvalidContent);
					return false;
				}

				bReturner = StandardValidation.IsValidSPIntegrationField(this.EventItem.Event.Activity.Process, part as Design.XmlFieldPart, new ItemTypes[] { ItemTypes.StartDate, ItemTypes.DueDate });
				if (!bReturner)
				{
					ShowK2Error(sender as WizardFramework.Controls.K2TextBox, SPSharedResources.errorInvalidContent);
					return false;
				}
			}

			// Parts that are not XmlFieldParts are accepted without checks.
			return bReturner;
		}

		#endregion Information checking

		#region Fill/Interact/Validate with SharePoint list/lists or/and CMS templates or/and list templates or/and events Methods
		/// <summary>
		/// Tests the connection to the entered SharePoint site
		/// </summary>
		/// <param name="sender">The object which fires the event.</param>
		/// <param name="e">RoutedEventArgs.</param>
		private void CMDSharePointSiteTest_Click(object sender, RoutedEventArgs e)
		{
			// When the page has no Wizard of its own, the host's current wizard is used. It must
			// be a PropertyWizard, or null is passed on.
			if (Wizard != null)
				WizardHelper.TestConnection(Wizard, K2TxTSharePointSite.DesignTimeValue, EventItem.CredentialCache);
			else
				WizardHelper.TestConnection(WizardHost.CurrentWizard as PropertyWizard, K2TxTSharePointSite.DesignTimeValue, EventItem.CredentialCache);
		}

		private bool IsValidSharePointSite(bool required)
		{
			K2Field SharePointSite = WizardDefinition.SharePointSite;
			bool bReturner = false;
			// On OK the possibly edited site field is written back to the wizard definition. Any
			// other result leaves the definition unchanged and reports the site as invalid.
			if (SharePointValidation.EvaluateDesignTimeSharePointSite(K2TxTSharePointSite, ref SharePointSite, required) == ModalWindowButtonTypes.OK)
			{
				WizardDefinition.SharePointSite = SharePointSite;
				bReturner = true;
			}
			return bReturner;
		}

		private bool IsValidSharePointList(bool required)
		{
			K2Field SharePointSite = WizardDefinition.SharePointSite;
			K2Field SharePointList = WizardDefinition.SharePointList;
			bool bReturner = false;

			if (SharePointValidation.EvaluateDesignTimeSharePointList(K2TxTSharePointSite, ref SharePointSite, K2TxTSharePointFolder, ref SharePointList, required, BrowserType.DocumentLibraries) == ModalWindowButtonTypes.OK)
			{
				WizardDefinition.SharePointSite = SharePointSite;
				WizardDefinition.SharePointList = SharePointList;
				bReturner = true;
			}
			return bReturner;
		}
		#endregion Fill/Interact/Validate with SharePoint list/lists or/and CMS templates or/and list templates or/and events Methods

		#region Common Methods
		private void InitializeResources()
		{
			// load all resources
			ResourceManager.InitializeResources((WizardFramework.WizardPage)this);
		}

		private void InitializePage()
		{
			// InitializeK2 must run before LoadData, because it attaches the context services and
			// browser buttons to the textboxes that LoadData binds and enables. The resources are
			// loaded afterwards so that they are applied to the configured controls.
			PageHelpIndex = "20004";
			InitializeK2();
			LoadData();
			InitializeResources();
			LoadPageContext();
		}

		/// <summary>
		/// Databinding
		/// </summary>
		private void Bind()
		{
			K2TxTSharePointSite.K2Field = EventItem.PublishingPage.PublishingServer.SharePointSite;
			K2TxTUserField.K2Field = EventItem.PublishingPage.K2FieldIntegration.K2Field;
		}

		private void LoadData()
		{
			// perform data binding
			Bind();
			// Hide all undefined parts
			gridCMSServerFolderDC.RowDefinitions[2].Height = new GridLength(0);
			gridCMSServerFolderDC.RowDefinitions[3].Height = new GridLength(0);
			// A delete only needs the site. The schedule row and both content field rows are
			// collapsed for it.
			if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.DeleteItem)
			{
				gridCMSServerFolderDC.RowDefinitions[4].Height = new GridLength(0);
				gridCMSServerFolderDC.RowDefinitions[6].Height = new GridLength(0);
				gridCMSServerFolderDC.RowDefinitions[8].Height = new GridLength(0);
			}
			else if ((EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreateItem) || (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.UpdateItem))
			{
				// Setting IsChecked raises the Checked or Unchecked handler, which writes the same
				// Integrate value back. The explicit enable and disable below repeat that work so
				// the controls are right even when the value did not change and no event fires.
				CHKCreateInUserField.IsChecked = EventItem.PublishingPage.K2FieldIntegration.Integrate;
				gridCMSServerFolderDC.RowDefinitions[6].Height = new GridLength(0, GridUnitType.Auto);
				gridCMSServerFolderDC.RowDefinitions[8].Height = new GridLength(0, GridUnitType.Auto);
				if ((bool)CHKCreateInUserField.IsChecked)
				{
					K2TxTUserField.IsEnabled = true;
					K2TxTUserField.IsRequired = true;
					K2TxTUserField.UpdateLayout();
					// ...Button
					CMDUserFieldCreate.IsEnabled = true;
					CMDK2CTXUserField.IsEnabled = true;
				}
				else
				{
					K2TxTUserField.IsEnabled = false;
					K2TxTUserField.IsRequired = false;
					K2TxTUserField.UpdateLayout();
					// ...Button
					CMDUserFieldCreate.IsEnabled = false;
					CMDK2CTXUserField.IsEnabled = false;
				}
				// The schedule row is shown only in template mode. In event mode it is collapsed,
				// and any other mode keeps the height the row already had.
				if (Wizard.WizardMode == WizardModes.Template)
				{
					gridCMSServerFolderDC.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Auto);
					CHKSchedulePage.IsChecked = EventItem.PublishingPage.PublishingSchedule.SchedulePage;
				}
				else if (Wizard.WizardMode == WizardModes.Event)
				{
					gridCMSServerFolderDC.RowDefinitions[4].Height = new GridLength(0);
				}
			}
			EvaluateDesignTimeLink();
		}

		private void InitializeK2()
		{
			Common.Shared.AddContextService(K2TxTSharePointSite, Wizard, typeof(SharePointURL));
			Common.Shared.SetK2TextboxProperties(K2TxTSharePointSite, true);
			K2TxTSharePointSite.ContextBrowserButton = CMDK2CTXSharePointSite;
			// The process field textbox is set up only for actions other than delete, because its
			// rows are hidden for a delete.
			if (EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.DeleteItem)
			{
				Common.Shared.AddContextService(K2TxTUserField, Wizard);
				Common.Shared.SetK2TextboxProperties(K2TxTUserField, false, true, false, true, Common.FieldFilters.XmlFieldParts);
				K2TxTUserField.ContextBrowserButton = CMDK2CTXUserField;
			}
		}

		/// <summary>
		/// Loading all PageContext
		/// </summary>
		private void LoadPageContext()
		{
			switch (EventItem.PublishingAction)
			{
				case PublishingServerEventItem.ePublishingAction.CreateItem:
				case PublishingServerEventItem.ePublishingAction.UpdateItem:
					// The info bar text depends on the action and, for create or update, on the
					// scheduling setting read at initialization.
					if (EventItem.PublishingPage.PublishingSchedule.SchedulePage)
						base.InfoBarContent = ResourceManager.GetString("pageCMSServerFolderDC_Schedule", CultureInfo);
					else
						base.InfoBarContent = ResourceManager.GetString("pageCMSServerFolderDC_NoSchedule", CultureInfo);
					break;
				case PublishingServerEventItem.ePublishingAction.DeleteItem:
					base.InfoBarContent = ResourceManager.GetString("pageCMSServerFolderDC_URL", CultureInfo);
					break;
			}
		}

		/// <summary>
		/// get a list of document libraries available
		/// </summary>
		/// <param name="sharePointSite"></param>
		private void ReadSharePointFolder(K2Field sharePointSite)
		{
			try
			{
				_sharePointBrowserWindow = new DialogWindow(WizardHost);
				_sharePointBrowserWindow.Type = BrowserType.DocumentLibraries;
				_sharePointBrowserWindow.SiteURL = sharePointSite;
				_sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
				_sharePointBrowserWindow.ResultField = K2TxTSharePointFolder;

				// The browser offers only libraries that use the publishing list template.
				K2SPListTemplateType[] K2SPListTemplateTypeArray = new K2SPListTemplateType[] { K2SPListTemplateType.Publishing };
				_sharePointBrowserWindow.ListTemplateTypes = K2SPListTemplateTypeArray;
				_sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
				_sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
				_sharePointBrowserWindow.ReturnSelectedObject = true;
				_sharePointBrowserWindow.ShowDialog();
			}
			catch
			{
				// Any failure while opening the browser is reported as an invalid site on the
				// folder textbox.
				ShowK2Error(K2TxTSharePointFolder, SPSharedResources.errorInvalidSite);
			}
		}

		/// <summary>
		/// Reads the moderation list of the given site
		/// </summary>
		/// <param name="Uri">ListURI</param>
		private void ReadModerationList(string Uri)
		{
			K2SPPublishingService SharePointPublishingService = null;
			try
			{
				SharePointPublishingService = new K2SPPublishingService();
				DialogResult DlgResult = DialogResult.Cancel;
				WebServices WebServiceMethod = new WebServices();

				// The call is retried only while the credentials dialog returns OK. A call that
				// completes leaves the loop through the break, even when it finds no list.
				do
				{
					try
					{
						K2Uri _K2Uri = new K2Uri(Uri);
						// The service is addressed at the formatted site root plus the fixed asmx
						// path, while the raw Uri string is passed to the method itself.
						WebServiceMethod.SetProperties( SharePointPublishingService, _K2Uri.FormatURI(true), "_vti_bin/K2SPPublishingService.asmx", EventItem.CredentialCache, false, Design.DesignHelper.GetSmartObjectServerConnectionString());
						// Do with WebServiceMethod
						K2SPList result = SharePointPublishingService.GetModerationList2(Uri, false, false, false);
						if (result != null)
						{
							K2Field tmpK2Field = new K2Field(EventItem);
							// Only the list title is kept, as a literal value part. It replaces
							// whatever field the library textbox held before.
							tmpK2Field.Parts.Add(new Design.ValueTypePart(result.Title));
							K2TxTSharePointFolder.K2Field = tmpK2Field;
						}
						else
						{
							ShowK2Error(K2TxTSharePointSite, SPSharedResources.errorInvalidSite);
						}
						break;
					}
					catch (Exception SharePointSiteException)
					{
						// Any failure of the web service call asks the user for new credentials
						// for the service URL. Cancelling the dialog leaves DlgResult at something
						// other than OK, which ends the loop without an error being shown.
						DlgResult = WizardFramework.Authentication.EventAssist.GetCorrectCredentials(SharePointPublishingService.Url, EventItem.CredentialCache, SharePointSiteException.Message, false);
					}
				} while (DlgResult == DialogResult.OK);
			}
			catch
			{
				ShowK2Error(K2TxTSharePointSite, SPSharedResources.errorInvalidSite);
			}
			finally
			{
				if (SharePointPublishingService != null)
					SharePointPublishingService.Dispose();
			}
		}

		/// <summary>
		/// Create field method
		/// </summary>
		private void CreateXMLField(K2Field K2Field)
		{	// With user accepting the used K2Field for creating and also create new processfield
			// Create XmlField in process
			if (!((EventItem)EventItem).Event.Activity.Process.XmlFields.Contains(((K2FieldPart)K2Field).DesignTimeValue))
				DefaultField.CreateXMLField(((EventItem)EventItem).Event.Activity.Process, ((K2FieldPart)K2Field).DesignTimeValue, ItemTypes.StartDate);

			EventItem.PublishingPage.K2FieldIntegration.Name = ((K2FieldPart)K2Field).DesignTimeValue;
			// Any parts already in the textbox are removed first, so the textbox ends up holding
			// exactly one XmlFieldPart that points at the process field.
			K2TxTUserField.K2Field.Parts.Clear();
			K2Field tmpK2Field = new K2Field(EventItem);
			tmpK2Field.Parts.Add(new Design.XmlFieldPart(((EventItem)EventItem).Event.Activity.Process.XmlFields[((K2FieldPart)K2Field).DesignTimeValue], ""));
			K2TxTUserField.K2Field = tmpK2Field;
			// The integration field is pointed at the same K2Field the textbox now holds, not at a
			// copy.
			EventItem.PublishingPage.K2FieldIntegration.K2Field = K2TxTUserField.K2Field;
		}

		/// <summary>
		/// Evaluates the size of the K2FieldCollection and enables/disables the appropriate pieces as needed.
		/// </summary>
		private void EvaluateDesignTimeLink()
		{
			// The Design Time Values link is shown only while the site field has at least one
			// part. It is called again after the browser returns OK so the link follows the new
			// value.
			if (WizardDefinition.SharePointSite.Parts.Count == 0)
			{	// Obsolete
				TxTDesignTimeValues.Visibility = Visibility.Hidden;
				TxTDesignTimeValues.IsEnabled = false;
			}
			else
			{	// Active
				TxTDesignTimeValues.Visibility = Visibility.Visible;
				TxTDesignTimeValues.IsEnabled = true;
			}
		}

		/// <summary>
		/// Save all data, will entered in the wizard page
		/// </summary>
		/// <returns>True if data are save correctly otherwise false</returns>
		private bool Save()
		{
			switch (EventItem.PublishingAction)
			{
				case PublishingServerEventItem.ePublishingAction.Undefined:
					break;
				case PublishingServerEventItem.ePublishingAction.CreateItem:
				case PublishingServerEventItem.ePublishingAction.UpdateItem:
					// Integrate and Name are written here only when the box is checked and the
					// field is not empty. Unchecking writes Integrate = false through the
					// Unchecked handler instead.
					if ((bool)CHKCreateInUserField.IsChecked)
						if (!K2TxTUserField.IsEmpty)
						{
							// UserField
							EventItem.PublishingPage.K2FieldIntegration.Integrate = (bool)CHKCreateInUserField.IsChecked;
							// The stored name is the text of the first part. A non-empty field is
							// assumed to have at least one part.
							EventItem.PublishingPage.K2FieldIntegration.Name = K2TxTUserField.K2Field.Parts[0].Text;
						}
					break;
				case PublishingServerEventItem.ePublishingAction.DeleteItem:
					break;
				default:
					break;
			}

			// The site and the content field are written back for every action, including
			// Undefined and DeleteItem.
			EventItem.PublishingPage.PublishingServer.SharePointSite = K2TxTSharePointSite.K2Field;
			EventItem.PublishingPage.K2FieldIntegration.K2Field = K2TxTUserField.K2Field;

			return true;
		}
		#endregion
	}
}
