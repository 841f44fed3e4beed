/*
 * Lets the user pick where a publishing page is moved from: either a SharePoint site, document
 * library and .aspx page, or a single XML process field chosen through a checkbox. Four K2 text
 * boxes are bound to the event item's publishing page fields when the plugin context is set and
 * again on each activation. Deactivation and successful validation write those fields back.
 * Design-time site and list values are kept on the wizard definition and updated through a
 * SharePointValidation helper, which is created on first use once a wizard host is set. The
 * document library browser is kept in a field so Dispose can unhook and release it.
 */
#region "Using"
using System;
using System.Data;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Plugins;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using DialogWindow = SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow;
#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.MovePageFeature
{
  /// <summary>
  /// Interaction logic for CMSPublishingPageMoveFrom.xaml
	/// </summary>
	public partial class CMSPublishingPageMoveFrom : WizardPage
	{
		#region Private Fields

    /// <summary>
    /// Created on first read of ResourceManager; disposed and cleared in Dispose.
    /// </summary>
    private ResManager _resourceManager;
    private IWizardHostService _wizardHostService;
    private IModalWindow _modalWindow;
    /// <summary>
    /// Holds the most recently opened library browser so Dispose can detach MyOK and MyCancel from
    /// it.
    /// </summary>
    private DialogWindow _sharePointBrowserWindow;
	  /// <summary>
	  /// Stays null until SharePointValidation is read while WizardHost is set.
	  /// </summary>
	  private SharePointValidation _sharePointValidation;

		#endregion

		#region Constructor

    public CMSPublishingPageMoveFrom(PersistableContainerObject dataObj): base(dataObj)
    {
      InitializeComponent();

      this.Loaded += new RoutedEventHandler(CMSPublishingPageMoveFrom_Loaded);

      // Every part dropped into the user field goes through K2TxTUserField_AddingFieldPart, which
      // can reject it by returning false.
      K2TxTUserField.AddingFieldPart += new AddingPartHandler(K2TxTUserField_AddingFieldPart);
    }

		#endregion

		#region Internal Properties

		/// <summary>
		/// Uses an "as" cast, so if DataObject is not a PublishingServerEvent the member access
		/// throws NullReferenceException.
		/// </summary>
		private PublishingServerEventItem EventItem
		{
			get { return (DataObject as PublishingServerEvent).EventItem; }
		}

    public IWizardHostService WizardHost
    {
      get { return _wizardHostService; }
      set { _wizardHostService = value; }
    }

    public PublishingServerEventWizardDefinition WizardDefinition
    {
			// Design-time site and list fields live here, apart from the event item's fields that
			// Bind puts in the text boxes.
			get { return (DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition; }
    }

    public SharePointValidation SharePointValidation
    {
      get
      {
        // The helper needs the host, so a read before WizardHost is assigned returns null and
        // later reads build it once.
        if (WizardHost != null && _sharePointValidation == null)
        {
          _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
        }
		return _sharePointValidation;
      }
      set { _sharePointValidation = value; }
    }

    public ResManager ResourceManager
    {
      get
      {
        if (_resourceManager == null)
        {
          // Base name of the embedded resource set used for every string lookup on this page.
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

		#region Protected Methods



		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

        /// <summary>
        /// Rebinds each time the page is shown, so changes made to the event item elsewhere show up
        /// here.
        /// </summary>
        protected override bool OnActivate()
        {
            this.LoadData();
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Saves on leaving the page whether or not the inputs are valid.
            Save();

            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            // Looked up before branching but only used when the user field option is checked.
            string errorPublishingProcessFieldRequired = ResourceManager.GetString("errorPublishingProcessFieldRequired", CultureInfo);

            // Unchecked mode validates site, then library, then page; the first failure shows its
            // error on that box and stops, so boxes after it are not rechecked.
            if (!CHKMoveFromUserField.IsChecked.Value)
            {
                if (!IsValidSharePointSite(false))
                {
                    this.ShowK2Error(this.K2TxTCMSSharePointSite, SPSharedResources.errorInvalidSite);
                    return false;
                }
                this.HideK2Error(this.K2TxTCMSSharePointSite);

                if (!IsValidSharePointList(false))
                {
                    this.ShowK2Error(this.K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidLibrary);
                    return false;
                }
                this.HideK2Error(this.K2TxTCMSSharePointFolder);

                StandardValidation.MimeType[] mimeType = new StandardValidation.MimeType[] { 
                    StandardValidation.MimeType.ASPX,
                };

                // The page is validated only when the helper reports its field as a value-type
                // part field; then it is required and must match the ASPX mime type.
                if (SharePointValidation.IsValueTypePartField(K2TxTCMSPage.K2Field))
                {
                    if (!IsValidSharePointListItem(true, mimeType))
                    {
                        this.ShowK2Error(this.K2TxTCMSPage, SPSharedResources.errorInvalidPageName);
                        return false;
                    }
                    this.HideK2Error(this.K2TxTCMSPage);
                }
            }
            else
            {
                // Checked mode needs only a non-empty user field; the site, library and page boxes
                // are not checked.
                if (CHKMoveFromUserField.IsChecked.Value && this.K2TxTUserField.IsEmpty)
                {
                    this.ShowK2Error(this.K2TxTUserField, errorPublishingProcessFieldRequired);
                    return false;
                }
                this.HideK2Error(this.K2TxTUserField);
            }

            // Reached only when all checks above pass, so the event item is written after a valid
            // state.
            this.Save();

            return base.OnValidate();
        }
        
        protected internal virtual string OnGetInfoTipText()
        {
          // Info tip text comes from a resource key, in the current UI culture.
          return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

		protected override void OnSetPluginContext()
		{
            base.OnSetPluginContext();
			// InitializePage needs the plugin context, since it wires context services to the text
			// boxes and binds them.
			this.InitializePage();
		}


    /// <summary>
    /// Releases the browser, the validator and the text boxes, and detaches event handlers before
    /// disposing their sources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        //dispose managed resources
        if (_resourceManager != null)
          _resourceManager.Dispose();
		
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
          // Detached before disposing so the dialog no longer holds references to this page's
          // handlers.
          _sharePointBrowserWindow.OKClicked -= MyOK;
          _sharePointBrowserWindow.CancelClicked -= MyCancel;
          _sharePointBrowserWindow.Dispose();
          _sharePointBrowserWindow = null;
        }

        // Each text box is set to null after Dispose, so a second Dispose call skips it.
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

        this.Loaded -= new RoutedEventHandler(CMSPublishingPageMoveFrom_Loaded);
      }

      // Cleared whether or not disposing is true.
      _wizardHostService = null;
      _resourceManager = null;
      this.TxTDesignTimeValues = null;
	  _sharePointValidation = null;

      base.Dispose(disposing);
    }

		#endregion


		#region Private Methods

    /// <summary>
    /// WPF raises Checked only when IsChecked changes, so EnableContentField setting the same value
    /// again does not call back into this handler.
    /// </summary>
    private void CHKMoveFromUserField_Checked(object sender, RoutedEventArgs e)
    {
        this.EnableContentField(true);
    }

    private void CHKMoveFromUserField_Unchecked(object sender, RoutedEventArgs e)
    {
        this.EnableContentField(false);
    }

    private void CMSPublishingPageMoveFrom_Loaded(Object sender, RoutedEventArgs e)
    {
    }

    private void CMDReadSharePointFolder_Click(object sender, EventArgs e)
    {
        // Passes required = true, since browsing needs a site to start from.
        bool isValidSharePointSite = this.IsValidSharePointSite(true);

        if (!isValidSharePointSite)
        {
            this.ShowK2Error(this.K2TxTCMSSharePointSite, SharePointValidation.ErrorMessage);
            return;
        }

        // The site used for browsing is resolved from the site text box together with the
        // design-time site on the wizard definition.
        this.ReadSharePointFolder(this.SharePointValidation.GetSharePointSite(this.K2TxTCMSSharePointSite, this.WizardDefinition.SharePointSite));
    }

    public void MyCancel(object sender, EventArgs e)
    {
    }

    public void MyOK(object sender, EventArgs e)
    {
      // A browse may have changed the design-time site or list, so the link's visibility is
      // checked again.
      this.EvaluateDesignTimeLink();
    }

    /// <summary>
    /// Opens an editor matching the stored design-time values: site parts only edits the site, site
    /// and list parts edits both, and when the site has no parts modalResult stays OK and both
    /// fields are written back unchanged.
    /// </summary>
    private void TxTDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
    {
        K2Field k2field = this.WizardDefinition.SharePointSite;
        K2Field k2field2 = this.WizardDefinition.SharePointList;
        ModalWindowButtonTypes modalResult = ModalWindowButtonTypes.OK;

        if (k2field.Parts.Count != 0 && k2field2.Parts.Count == 0)
        {
            modalResult = this.SharePointValidation.EditSharePointSite(this.K2TxTCMSSharePointSite, ref k2field);
        }
        else if (k2field.Parts.Count != 0 && k2field2.Parts.Count != 0)
        {
            modalResult = this.SharePointValidation.EditSharePointList(this.K2TxTCMSSharePointSite, ref k2field, this.K2TxTCMSSharePointFolder, ref k2field2, BrowserType.DocumentLibraries);
        }

        if (modalResult == ModalWindowButtonTypes.OK)
        {
            this.WizardDefinition.SharePointSite = k2field;
            this.WizardDefinition.SharePointList = k2field2;
        }
    }

    /// <summary>
    /// Returning false rejects the part. Parts that are not XmlFieldPart are accepted without
    /// checks. An XML part must first validate against the embedded DefaultField.xml schema and
    /// then pass IsValidSPIntegrationField for the SharePoint item and publishing server item
    /// types; either failure shows an invalid content error on the sending text box.
    /// </summary>
    private bool K2TxTUserField_AddingFieldPart(object sender, K2FieldPart part)
    {
        bool result = true;
        if (part is XmlFieldPart)
        {
            result = StandardValidation.EvaluateXmlFieldPartWithSchema(EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");
            if (!result)
            {
                this.ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                return false;
            }

            result = StandardValidation.IsValidSPIntegrationField(EventItem.Event.Activity.Process, part as XmlFieldPart, ItemTypes.SharePointItem, ItemTypes.PublishingServer);
            if (!result)
            {
                this.ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                return false;
            }
        }

        return true;
    }

    private void CMDSharePointSiteTest_Click(object sender, RoutedEventArgs e)
    {
        // Uses the page's own wizard when set; otherwise the host's current wizard cast with "as",
        // which gives null if it is not a PropertyWizard.
        if (this.Wizard != null)
        {
            WizardHelper.TestConnection(this.Wizard, this.K2TxTCMSSharePointSite.DesignTimeValue, this.EventItem.CredentialCache);
        }
        else
        {
            WizardHelper.TestConnection(this.WizardHost.CurrentWizard as PropertyWizard, this.K2TxTCMSSharePointSite.DesignTimeValue, this.EventItem.CredentialCache);
        }
    }

    /// <summary>
    /// The helper may update the design-time site by ref; it is stored back only on an OK result,
    /// and any other result returns false and leaves the definition as it was.
    /// </summary>
    private bool IsValidSharePointSite(bool required)
    {
      bool result = false;
		K2Field designTimeSharePointSite = this.WizardDefinition.SharePointSite;

		if (this.SharePointValidation.EvaluateDesignTimeSharePointSite(this.K2TxTCMSSharePointSite, ref designTimeSharePointSite, required) == ModalWindowButtonTypes.OK)
        {
			this.WizardDefinition.SharePointSite = designTimeSharePointSite;
	result =  true;
        }


      return result;
    }

    /// <summary>
    /// Same pattern as IsValidSharePointSite, but site and list are evaluated together and the list
    /// is limited to document libraries.
    /// </summary>
    private bool IsValidSharePointList(bool required)
    {
      bool result = false;
      K2Field designTimeSharePointSite = this.WizardDefinition.SharePointSite;
	  K2Field designTimeSharePointList = this.WizardDefinition.SharePointList;

        if (this.SharePointValidation.EvaluateDesignTimeSharePointList(this.K2TxTCMSSharePointSite, ref designTimeSharePointSite, this.K2TxTCMSSharePointFolder, ref designTimeSharePointList, required, BrowserType.DocumentLibraries) == ModalWindowButtonTypes.OK)
        {
			this.WizardDefinition.SharePointSite = designTimeSharePointSite;
			this.WizardDefinition.SharePointList = designTimeSharePointList;
	result =  true;
        }


      return result;
    }

    private bool IsValidSharePointListItem(bool required, StandardValidation.MimeType[] MimeTypeCollection)
    {
      bool valid = false;

      // The page box is checked against the allowed mime types; the helper's bool is returned as
      // is.
      valid = this.SharePointValidation.EvaluateDesignTimeSharePointListItem(this.K2TxTCMSPage, required, MimeTypeCollection);

      return valid;
    }



    private void InitializeResources()
    {
      this.ResourceManager.InitializeResources(this);
    }

    /// <summary>
    /// Each call builds a new browser limited to publishing libraries; the selected library is
    /// written into the folder box through ResultField. Any exception during setup or display is
    /// shown as an invalid site error on the folder box.
    /// </summary>
    private void ReadSharePointFolder(K2Field sharePointSite)
    {
        try
        {
            _sharePointBrowserWindow = new DialogWindow(this.WizardHost);
            _sharePointBrowserWindow.Type = BrowserType.DocumentLibraries;
            _sharePointBrowserWindow.ListTemplateTypes = new K2SPListTemplateType[] { K2SPListTemplateType.PublishingLibrary };
            _sharePointBrowserWindow.SiteURL = sharePointSite;
            _sharePointBrowserWindow.CredentialCache = this.EventItem.CredentialCache;
            _sharePointBrowserWindow.ResultField = this.K2TxTCMSSharePointFolder;
            _sharePointBrowserWindow.OKClicked += MyOK;
            _sharePointBrowserWindow.CancelClicked += MyCancel;
            _sharePointBrowserWindow.ReturnSelectedObject = true;

            _sharePointBrowserWindow.ShowDialog();
        }
        catch
        {
            this.ShowK2Error(this.K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidSite);
        }
    }

		private void InitializePage()
		{
			// Help topic index for this page.
			PageHelpIndex = "20017";

			// Context services and text box options are set before binding and loading data, and
			// resources are applied last.
			this.InitializeK2();
			this.LoadData();
			this.InitializeResources();
		}

    private void Bind()
    {
            // Binds to the event item's own fields; Save writes the same four properties back.
            this.K2TxTCMSSharePointSite.K2Field = this.EventItem.PublishingPage.PublishingServer.SharePointSite;
            this.K2TxTCMSSharePointFolder.K2Field = this.EventItem.PublishingPage.PublishingServer.SharePointFolder;
            this.K2TxTCMSPage.K2Field = this.EventItem.PublishingPage.SharePointPage;
            this.K2TxTUserField.K2Field = EventItem.PublishingPage.K2FieldIntegration.K2Field;
    }

    private void LoadData()
    {
        this.Bind();

        // Restores the checkbox and which input group is enabled from the stored Integrate flag.
        this.EnableContentField(EventItem.PublishingPage.K2FieldIntegration.Integrate);

        this.EvaluateDesignTimeLink();
    }

    private void InitializeK2()
    {
        // Only the site box gets the SharePoint URL environment setting as a context type.
        Shared.AddContextService(this.K2TxTCMSSharePointSite, this.Wizard, typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL));
        Shared.SetK2TextboxProperties(this.K2TxTCMSSharePointSite, true, true, true, false);
        this.K2TxTCMSSharePointSite.ContextBrowserButton = CMDK2CTXCMSSharePointSite;

        Shared.AddContextService(this.K2TxTCMSSharePointFolder, this.Wizard);
        Shared.SetK2TextboxProperties(this.K2TxTCMSSharePointFolder, true, false, false, true);
        this.K2TxTCMSSharePointFolder.ContextBrowserButton = CMDK2CTXCMSSharePointFolder;

        Shared.AddContextService(this.K2TxTCMSPage, this.Wizard);
        Shared.SetK2TextboxProperties(this.K2TxTCMSPage, true);
        this.K2TxTCMSPage.ContextBrowserButton = CMDK2CTXCMSPage;

        Shared.AddContextService(this.K2TxTUserField, this.Wizard);
        // The user field's browser offers only XML field parts, matching the check in
        // K2TxTUserField_AddingFieldPart.
        Shared.SetK2TextboxProperties(this.K2TxTUserField, false, true, false, true, FieldFilters.XmlFieldParts);
        this.K2TxTUserField.ContextBrowserButton = CMDK2CTXUserField;
    }

    private void EnableContentField(bool state)
    {
        // Keeps the checkbox in step when this runs from LoadData rather than from a click.
        this.CHKMoveFromUserField.IsChecked = state;

        // Checked: site, folder and page become disabled and optional while the user field and its
        // browse button are enabled and required; unchecked reverses every setting. Integrate is
        // written to the event item at once, not only on Save.
        if (state)
        {
            this.K2TxTCMSSharePointSite.IsEnabled = false;
            this.K2TxTCMSSharePointFolder.IsEnabled = false;
            this.K2TxTCMSPage.IsEnabled = false;
            this.K2TxTCMSSharePointSite.IsRequired = false;
            this.K2TxTCMSSharePointFolder.IsRequired = false;
            this.K2TxTCMSPage.IsRequired = false;
            this.EventItem.PublishingPage.K2FieldIntegration.Integrate = true;
            this.K2TxTUserField.IsEnabled = true;
            this.K2TxTUserField.IsRequired = true;
            this.CMDK2CTXUserField.IsEnabled = true;
        }
        else
        {
            this.K2TxTCMSSharePointSite.IsEnabled = true;
            this.K2TxTCMSSharePointFolder.IsEnabled = true;
            this.K2TxTCMSPage.IsEnabled = true;
            this.K2TxTCMSSharePointSite.IsRequired = true;
            this.K2TxTCMSSharePointFolder.IsRequired = true;
            this.K2TxTCMSPage.IsRequired = true;
            this.EventItem.PublishingPage.K2FieldIntegration.Integrate = false;
            this.K2TxTUserField.IsEnabled = false;
            this.K2TxTUserField.IsRequired = false;
            this.CMDK2CTXUserField.IsEnabled = false;
        }
    }

    private void EvaluateDesignTimeLink()
    {
      // The design-time link shows when either the design-time site or list has any parts, and is
      // hidden otherwise.
      if (this.WizardDefinition.SharePointSite.Parts.Count != 0)
      {
        this.TxTDesignTimeValues.IsEnabled = true;
        this.TxTDesignTimeValues.Visibility = Visibility.Visible;
        return;
      }

      if (this.WizardDefinition.SharePointList.Parts.Count != 0)
      {
        this.TxTDesignTimeValues.IsEnabled = true;
        this.TxTDesignTimeValues.Visibility = Visibility.Visible;
        return;
      }

      this.TxTDesignTimeValues.IsEnabled = false;
      // Hidden keeps the link's layout space, unlike Collapsed.
      this.TxTDesignTimeValues.Visibility = Visibility.Hidden;
    }

    private bool Save()
    {
        // Integration details are written only when checked and non-empty; the name is the first
        // part's text. Unchecking leaves an earlier K2Field in place, though EnableContentField
        // has already set Integrate to false.
        if (CHKMoveFromUserField.IsChecked.Value && !this.K2TxTUserField.IsEmpty)
        {
            this.EventItem.PublishingPage.K2FieldIntegration.Integrate = this.CHKMoveFromUserField.IsChecked.Value;
            this.EventItem.PublishingPage.K2FieldIntegration.K2Field = this.K2TxTUserField.K2Field;
            this.EventItem.PublishingPage.K2FieldIntegration.Name = this.K2TxTUserField.K2Field.Parts[0].Text;
        }
        
        // Site, folder and page are written back in both modes, even when the user field option is
        // checked.
        EventItem.PublishingPage.PublishingServer.SharePointSite = this.K2TxTCMSSharePointSite.K2Field;
        EventItem.PublishingPage.PublishingServer.SharePointFolder = this.K2TxTCMSSharePointFolder.K2Field;
        EventItem.PublishingPage.SharePointPage = this.K2TxTCMSPage.K2Field;
        return true;
    }



		#endregion

	}
}
