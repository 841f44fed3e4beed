using System;
using System.Globalization;
using System.Windows.Forms;
using Framework = SourceCode.Framework;
using FrameworkUI = SourceCode.Framework;
using K2Authoring = SourceCode.Workflow.Authoring;
using ZenlaNix = SourceCode.Workflow.Design;
using SPShared = SourceCode.Workflow.Design.SharePoint.Publishing;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework.Design;
using sspb = SourceCode.Workflow.Design.SharePoint.Publishing;
using SharePointPublishingWebService = SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature
{
  /// <summary>
  /// The host will construct the wizard page and assign the WizardHost.
  /// </summary>
  /// <seealso cref="SourceCode.Workflow.WizardFramework.WizardPage"/>
  public partial class CMSPublishingWebPart : WizardPage
  {
    #region Fields

    #region Public

    /// <summary>
    /// Represents reference to the PublishingPageWebPart that is configured by this page.
    /// </summary>
    public SPShared.PublishingPageWebPart _PublishingPageWebPart = null;

    #endregion

    #region Private

    private string _sharePointSite = string.Empty;
    private ResManager _resourceManager = null;
    private FrameworkUI.IWizardHostService _wizardHostService = null;
    private FrameworkUI.IModalWindow _modalWindow = null;
    private DialogWindow _sharePointBrowserWindow = null;
    private SharePointPublishingWebService.K2SPListItem _webPart = null;
    private string _zone = null;
    private SharePointValidation _sharePointValidation = null;

    #endregion Private
    #endregion Fields

    #region Constructor(s)

    /// <summary>
    /// The constructor for <see cref="CMSPublishingWebPart"/>.
    /// </summary>
    /// <param name="dataObj"></param>
    public CMSPublishingWebPart(SourceCode.Framework.PersistableContainerObject dataObj)
      : base(dataObj)
    {
      InitializeComponent();

      this.Loaded += new RoutedEventHandler(CMSPublishingWebPart_Loaded);
    }

    #endregion Constructor(s)

    #region Properties

    /// <summary>
    /// Represents the event item of the <see cref="WizardPage.DataObject"/> cast to <see cref="sspb.PublishingServerEvent"/>.
    /// </summary>
    private SPShared.PublishingServerEventItem EventItem
    {
      get
      {
        // Throws if the data object is not a PublishingServerEvent, since the as-cast result is
        // dereferenced without a check.
        return (this.DataObject as SPShared.PublishingServerEvent).EventItem;
      }
    }

    /// <summary>
    /// The <see cref="FrameworkUI.IWizardHostService"/> that is hosting this wizard page.
    /// </summary>
    public FrameworkUI.IWizardHostService WizardHost
    {
      set { _wizardHostService = value; }
      get { return _wizardHostService; }
    }

    /// <summary>
    /// The Wizard Definition
    /// </summary>
    public sspb.PublishingServerEventWizardDefinition WizardDefinition
    {
      get
      {
        return (this.DataObject as SPShared.PublishingServerEvent).WizardDefinition as SPShared.PublishingServerEventWizardDefinition;
      }
    }

    /// <summary>
    /// A Publishing Page WebPart
    /// </summary>
    public SPShared.PublishingPageWebPart PublishingPageWebPart
    {
      get { return _PublishingPageWebPart; }
      set { _PublishingPageWebPart = value; }
    }

    /// <summary>
    /// The Zone
    /// </summary>
    public string Zone
    {
      get { return _zone; }
      set { _zone = value; }
    }

    /// <summary>
    /// An instance of <see cref="SharePointValidation"/> used for SharePoint validation methods.
    /// </summary>
    public SharePointValidation SharePointValidation
    {
      get 
      {
        // Built lazily and only once a host is set, because it needs the host and the event item's
        // credentials; before that the getter returns null.
        if (WizardHost != null && _sharePointValidation == null)
        {
					_sharePointValidation = new SharePointValidation(WizardHost, this.EventItem, this.EventItem.CredentialCache);
        }
        return _sharePointValidation; 
      }
      set { _sharePointValidation = value; }
    }

    /// <summary>
    /// The resource manager for the page
    /// </summary>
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

    /// <summary>
    /// The cultureInfo
    /// </summary>
    public CultureInfo CultureInfo
    {
      get
      {
        return CultureInfo.CurrentUICulture;
      }
    }

    #endregion Properties

    #region Methods

    #region Virtual

    /// <summary>  
    /// This method is called by the container control when this window is initialized.  
    /// </summary>  
    /// <param name="e"></param>  
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
    }

    /// <summary>
    /// This method is called everytime this wizard page is activated.
    /// </summary>
    protected override bool OnActivate()
    {
      // Runs on every activation, so the text boxes are rebound to the web part's current fields
      // each time the page is shown.
      InitializePage();
      return base.OnActivate();
    }

    /// <summary>
    /// This method is called everytime this wizard page is deactivated.
    /// </summary>
    protected override bool OnDeactivate()
    {
      // The result of Save is ignored here, so leaving the page is never blocked; only validation
      // through OnValidate stops on a failed save.
      Save();
      return base.OnDeactivate();
    }

    /// <summary>
    /// This method is called when a user clicks the Next, Finish, or OK button.  The click is bubbled to the PropertyWizard control.  
    /// </summary>
    protected override Boolean OnValidate()
    {
      // Next, Finish and OK are refused while the zone index or web part choice is invalid.
      if (!Save()) return false;

      return base.OnValidate();
    }

    /// <summary>
    /// Gets the InfoTip Text
    /// </summary>
    /// <returns>Current InfoTip Text</returns>
    protected internal virtual string OnGetInfoTipText()
    {
      return this.ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
    }

    /// <summary>
    /// Managed resources dispose method
    /// </summary>
    /// <param name="disposing">Indicates when we're releasing managed resources</param>
    protected virtual void Dispose(Boolean disposing)
    {
      if (disposing)
      {
        if (_resourceManager != null)
        {
          _resourceManager.Dispose();
        }

        if (_PublishingPageWebPart != null)
        {
          _PublishingPageWebPart.Dispose();
          _PublishingPageWebPart = null;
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
          _sharePointBrowserWindow.OKClicked -= new EventHandler(MyWebPartOK);
          _sharePointBrowserWindow.CancelClicked -= new EventHandler(MyWebPartCancel);
          _sharePointBrowserWindow.Dispose();
          _sharePointBrowserWindow = null;
        }
        if (K2TxTWebPart != null)
        {
          K2TxTWebPart.Dispose();
          K2TxTWebPart = null;
        }
        if (K2TxTWebPartZone != null)
        {
          K2TxTWebPartZone.Dispose();
          K2TxTWebPartZone = null;
        }        
        if (K2TxTWebPartZoneIndex != null)
        {
          K2TxTWebPartZoneIndex.Dispose();
          K2TxTWebPartZoneIndex = null;
        }              

        // The handler is removed with a new delegate instance, which works because delegate
        // removal matches on target and method.
        this.Loaded -= new RoutedEventHandler(CMSPublishingWebPart_Loaded);
      }

      // These references are cleared even when disposing is false, so the page cannot be used
      // again after either kind of dispose.
      _wizardHostService = null;
      _resourceManager = null;
      _webPart = null;      
      _sharePointValidation = null;      
      base.Dispose(disposing);
    }

    #endregion Virtual

    #region Events

    /// <summary>
    /// The CMSPublishingWebPart Loaded event
    /// </summary>
    private void CMSPublishingWebPart_Loaded(Object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// OnClick event for the CMDBrowseWebPartCatalog control
    /// </summary>
    private void CMDBrowseWebPartCatalog_Click(object sender, RoutedEventArgs e)
    {
      Boolean isValidSite = IsValidSharePointSite(true);
      if (!isValidSite)
      {
        this.ShowK2Error(this.K2TxTWebPart, SharePointValidation.ErrorMessage);
        return;
      }

      ReadSharePointWebPartCatalog(SharePointValidation.GetSharePointSite(((SPShared.PublishingPageBase)EventItem.PublishingPage).PublishingServer.SharePointSite, WizardDefinition.SharePointSite));
    }

    /// <summary>
    /// OnOK event for Open SharePoint WebPart window.
    /// </summary>
    public void MyWebPartOK(Object sender, EventArgs e)
    {
      if (_sharePointBrowserWindow != null && _sharePointBrowserWindow.SelectedWebPart != null)
      {

        _webPart = _sharePointBrowserWindow.SelectedWebPart;
        // The result of the site check is not used here; the call still runs and may prompt the
        // user and replace the wizard's site field.
        Boolean isValidSite = IsValidSharePointSite(true);
        // Call the service to get the underlying web part
        PublishingService publishingService = new PublishingService(SharePointValidation.GetSharePointSite(((SPShared.PublishingPageBase)EventItem.PublishingPage).PublishingServer.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);
        // The web part is looked up against the page layout of the publishing page, so the page
        // must be a PublishingPageContentBase or the cast throws.
        SharePointPublishingWebService.K2SPWebPart spwebpart = publishingService.GetWebPart(EventItem.CredentialCache, _webPart.UniqueID, ((SPShared.PublishingPageContentBase)EventItem.PublishingPage).PageLayout.PageLayout);
        PublishingPageWebPart.IsValueType = spwebpart.IsValueType;
        PublishingPageWebPart.UniqueId = spwebpart.UniqueID;
        PublishingPageWebPart.ListItemUniqueId = _webPart.UniqueID;  // The reference to uniqueid of the detailsview webpart element node object
        PublishingPageWebPart.TypeAsString = spwebpart.TypeAsString;
        PublishingPageWebPart.Url = _webPart.Url;
        // Properties held for a previously chosen web part are replaced by those of the new one.
        PublishingPageWebPart.PublishingPageWebPartProperties.Clear();
        foreach (SourceCode.SharePoint.WebServices.K2SPWebPartProperty prop in spwebpart.Properties)
        {
          SPShared.PublishingPageWebPartProperty wpp = new SPShared.PublishingPageWebPartProperty(PublishingPageWebPart);
          wpp.Name = prop.Name;
          wpp.TypeAsString = prop.TypeAsString;
          PublishingPageWebPart.PublishingPageWebPartProperties.Add(wpp);
        }

      }

    }

    /// <summary>
    /// OnCancel event for Open SharePoint WebPart window.
    /// </summary>
    public void MyWebPartCancel(Object sender, EventArgs e)
    {

    }
    #endregion Events

    #region Private

    private Boolean IsValidSharePointSite(Boolean required)
    {
      // The wizard's site field is passed by reference and only written back when the user
      // confirms with OK, so a cancelled prompt leaves the definition unchanged.
      K2Authoring.K2Field k2FieldNew = WizardDefinition.SharePointSite;
      Boolean replace = false;
      if (SharePointValidation.EvaluateDesignTimeSharePointSite(((SPShared.PublishingPageBase)EventItem.PublishingPage).PublishingServer.SharePointSite, ref k2FieldNew, required) == FrameworkUI.ModalWindowButtonTypes.OK)
      {
        WizardDefinition.SharePointSite = k2FieldNew;
        replace = true;
      }
			// True means the site was confirmed with OK; any other button counts as an invalid
			// site.
			return replace;
    }

    /// <summary>
    /// Initialize the resources of the page.
    /// </summary>
    private void InitializeResources()
    {
      this.ResourceManager.InitializeResources(this);
    }

    /// <summary>
    /// Initialize the datasource.
    /// </summary>
    private void InitializePage()
    {
      // Help topic identifier for this page in the wizard's help.
      this.PageHelpIndex = "20029";

      K2TxTWebPartZoneIndex.K2Field = PublishingPageWebPart.ZoneIndex;
      // The zone box gets a new field built from the Zone string on each activation, so edits made
      // in that box are not stored back into Zone.
      Authoring.K2Field tempField = new Authoring.K2Field(EventItem);
      tempField.Parts.Add(new Design.ValueTypePart(Zone));
      K2TxTWebPartZone.K2Field = tempField;
      K2TxTWebPart.K2Field = PublishingPageWebPart.Title;
      LoadData();
      InitializeK2();
      InitializeResources();
    }

    /// <summary>
    /// Load the data from the parent node.
    /// </summary>
    private void LoadData()
    {
    }
    /// <summary>
    /// Initialize the controls
    /// </summary>
    private void InitializeK2()
    {
      // Context and Rich Text Editor initialization for the Input control.
      Wizards.SharePoint.Common.Shared.AddContextService(this.K2TxTWebPartZone, this.WizardHost.CurrentWizard as PropertyWizard);
      // The zone and web part boxes accept only value type parts, and both are read only, so their
      // content is set by code or the browse dialog.
      Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this.K2TxTWebPartZone, true, false, false, typeof(Design.ValueTypePart));

      // Required and Lock After Design properties should be set through the IDE.
      this.K2TxTWebPartZone.IsReadOnly = true;
			this.K2TxTWebPartZone.ContextBrowserButton = this.CMDK2CTXWebPartZone;

      // Context and Rich Text Editor initialization for the Input control.
      Wizards.SharePoint.Common.Shared.AddContextService(this.K2TxTWebPartZoneIndex, this.WizardHost.CurrentWizard as PropertyWizard);
      Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this.K2TxTWebPartZoneIndex, true);
			this.K2TxTWebPartZoneIndex.ContextBrowserButton = this.CMDK2CTXWebPartZoneIndex;

      // Context and Rich Text Editor initialization for the Input control.
      Wizards.SharePoint.Common.Shared.AddContextService(this.K2TxTWebPart, this.WizardHost.CurrentWizard as PropertyWizard);
			Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this.K2TxTWebPart, true, false, false, typeof(Design.ValueTypePart));

      // Render it readonly
      this.K2TxTWebPart.IsReadOnly = true;
    }

    /// <summary>
    /// Called when the CMDBrowser button is clicked.
    /// This will read the web part catalog of the SharePoint site.
    /// </summary>
    /// <param name="sharePointSite"></param>
    private void ReadSharePointWebPartCatalog(K2Authoring.K2Field sharePointSite)
    {
      try
      {
        //To get the parent title of PublishingPage WebPart Catalog
        _sharePointBrowserWindow = new DialogWindow(this.WizardHost);
        _sharePointBrowserWindow.Type = Wizards.SharePoint.Browser.BrowserType.WebParts;
        _sharePointBrowserWindow.SiteURL = sharePointSite;
        using (SharePointPublishingWebService.K2SPWebs k2spWebs = new SharePointPublishingWebService.K2SPWebs())
        {
          DialogResult result = DialogResult.Cancel;
          SourceCode.Workflow.Common.Authentication.WebServices wsAuth = new SourceCode.Workflow.Common.Authentication.WebServices();
          do
          {
            try
            {
              Workflow.Common.Validation.K2Uri k2UriSite = new Workflow.Common.Validation.K2Uri(sharePointSite.DesignTimeValue);
              // The service proxy is pointed at the site's own web service path, so the URL must
              // be the site root formatted by K2Uri rather than the raw design time value.
              wsAuth.SetProperties(k2spWebs, k2UriSite.FormatURI(true), "_vti_bin/K2SPWebs.asmx", this.EventItem.CredentialCache, false, SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());
              SourceCode.SharePoint.WebServices.K2SPList k2spList = k2spWebs.GetWebPartCatalogList2(true, false, false);
              // A null list means the site gave no web part catalog, so the browser is never
              // opened and the error is shown on the web part box.
              if (k2spList != null)
              {
                this._sharePointBrowserWindow.ParentValue = k2spList.Title;
                this._sharePointBrowserWindow.SiteCollectionURL = k2spList.ParentWeb.Url;
              }
              else
              {
                this.ShowK2Error(this.K2TxTWebPart, SPSharedResources.errorInvalidSite);
                return;
              }
              break;
            }
            catch (Exception webexp)
            {
              // Any failure in the call is treated as a credentials problem: the user is asked for
              // new credentials for the service URL and the same request is retried with them.
              result = WizardFramework.Authentication.EventAssist.GetCorrectCredentials(k2spWebs.Url, this.EventItem.CredentialCache, webexp.Message, false);
            }
          } while (result == DialogResult.OK);
        }

        // These settings come after the catalog lookup so that the handlers are attached only once
        // the dialog has a parent title and site collection to browse.
        _sharePointBrowserWindow.CredentialCache = this.EventItem.CredentialCache;
        _sharePointBrowserWindow.ResultField = this.K2TxTWebPart;
        // Each browse creates a new dialog and attaches handlers to it; Dispose detaches them only
        // from the last one stored in the field.
        _sharePointBrowserWindow.OKClicked += new EventHandler(MyWebPartOK);
        _sharePointBrowserWindow.CancelClicked += new EventHandler(MyWebPartCancel);
        _sharePointBrowserWindow.ReturnSelectedObject = true;
        _sharePointBrowserWindow.ShowDialog();
      }
      catch
      {
        this.ShowK2Error(this.K2TxTWebPart, SPSharedResources.errorInvalidSite);
      }
    }

    /// <summary>
    /// Assign the values to WebPart from contained controls.
    /// </summary>
    private Boolean Save()
    {
      // An empty zone index is rejected before any type check.
      if (K2TxTWebPartZoneIndex.IsEmpty)
      {
				this.ShowK2Error(this.K2TxTWebPartZoneIndex, this.ResourceManager.GetString("errorWebPartZoneIndex"));
        return false;
      }
      // Only a plain value must parse as an integer, for example "2"; a field made of other parts
      // such as a context reference is accepted as is, since its value is known only at run time.
      if (SharePointValidation.IsValueTypePartField(K2TxTWebPartZoneIndex.K2Field))
      {
        int number = 0;
        if (Int32.TryParse(K2TxTWebPartZoneIndex.DesignTimeValue, out number) == false)
        {
					this.ShowK2Error(this.K2TxTWebPartZoneIndex, this.ResourceManager.GetString("errorWebPartZoneIndex"));
          return false;
        }
      }
      else
      {
        this.HideK2Error(this.K2TxTWebPartZoneIndex);
      }
      // A web part must have been picked in this page's browse dialog during the current session,
      // or, when the dialog was not opened, a web part must already be stored.
      if (_sharePointBrowserWindow != null)
      {
        if (_sharePointBrowserWindow.SelectedWebPart != null)
        {
          _webPart = _sharePointBrowserWindow.SelectedWebPart;
          this.PublishingPageWebPart.Name = _webPart.Name;
          this.PublishingPageWebPart.Url = _webPart.Url;

          this.PublishingPageWebPart.ListItemUniqueId = _webPart.UniqueID;
        }
        else
        {
					this.ShowK2Error(this.K2TxTWebPart, this.ResourceManager.GetString("errorWebPartConfigurationInvalid"));
          return false;
        }
      }
      else if (K2TxTWebPart.IsEmpty)
      {
				this.ShowK2Error(this.K2TxTWebPart, this.ResourceManager.GetString("errorWebPartConfigurationInvalid"));
        return false;
      }
      this.HideK2Error(this.K2TxTWebPart);
      // Assign the database value types.
      this.PublishingPageWebPart.ZoneIndex = K2TxTWebPartZoneIndex.K2Field;
      this.PublishingPageWebPart.Title = K2TxTWebPart.K2Field;
      return true;
    }
    #endregion Private
    #endregion Methods
  }
}
