/*
 * Provides a wizard page for a publishing event's page check-in step, where the user picks a minor
 * or major check-in, whether to keep the page checked out, and a check-in comment. LoadData copies
 * the event item's CheckIn settings into the controls on setup and activation, and Save writes
 * them back on deactivation and validation, so the controls and the CheckIn object stay in step
 * across page switches. When the page loads and K2FieldIntegration.Integrate is false, it resolves
 * the SharePoint site and list and fetches the list's details through a web service with a
 * credential retry loop. It then enables controls from the list's moderation and versioning flags,
 * and it disables Major when other major check-in events in the activity exist and process
 * moderation is on.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CheckInFeature
{  
  #region Namespaces.

  using System;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Forms;
  
  using SourceCode.Framework;
  using SourceCode.Workflow.Authoring;
  using SourceCode.Workflow.Design;
  using SourceCode.Workflow.Design.SharePoint.Publishing;
  using SourceCode.Workflow.Wizards.SharePoint.Browser;
  using SourceCode.Workflow.Wizards.SharePoint.Common;
  using SourceCode.Workflow.WizardFramework;
  using SourceCode.Workflow.WizardFramework.Authentication;
  using SourceCode.Workflow.WizardFramework.Localization;

  #endregion. 

  public partial class CMSCheckInPage : WizardPage
  {
    #region Members.

    private global::SourceCode.Workflow.WizardFramework.Localization.ResManager _resourceManager;
    private IWizardHostService _wizardHostService;
    private IModalWindow _modalWindow;
    /// <summary>
    /// List details fetched by ReturnModerationOptions; while it is null, the Loaded handler
    /// enables every input.
    /// </summary>
    public SourceCode.SharePoint.WebServices.K2SPList _k2SPList;

    #endregion

    #region Constructors.

    public CMSCheckInPage (PersistableContainerObject dataObj)
      : base(dataObj)
    {
      this.InitializeComponent();
      this.Loaded += new RoutedEventHandler(this.CMSCheckInPage_Loaded);
      
    }

    #endregion

    #region Properties.

    /// <summary>
    /// Requires the data object to be a PublishingServerEvent; with any other type the as-cast
    /// yields null and this getter throws.
    /// </summary>
    private PublishingServerEventItem EventItem
    {
      get { return (this.DataObject as PublishingServerEvent).EventItem; }
    }

    #region WizardHostService

    public IWizardHostService WizardHost
    {
      get { return _wizardHostService; }
      set { _wizardHostService = value; }
    }

    #endregion

    #region WizardDefinition

    public PublishingServerEventWizardDefinition WizardDefinition
    {
      get { return (this.DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition; }
    }

    #endregion

    #region SharePointValidation

    /// <summary>
    /// Stores the SharPoint Validation functions object.
    /// </summary>
    private SharePointValidation _sharePointValidation;

    /// <summary>
    /// Gets or sets the SharPoint Validation functions object.
    /// </summary>
    public SharePointValidation SharePointValidation
    {
      get
      {
        // Built lazily on first read once WizardHost is set, reusing the event item's credential
        // cache; before that the getter returns whatever was last assigned, null by default.
        if ((WizardHost != null) && (_sharePointValidation == null))
        {
            _sharePointValidation = new SharePointValidation(WizardHost, EventItem, this.EventItem.CredentialCache);
        }

        return _sharePointValidation;
      }
      set { _sharePointValidation = value; }
    }

    #endregion

    #region ResourceManager

    public ResManager ResourceManager
    {
      get
      {
        if (_resourceManager == null)
        {
          // Created once on first use and reused; Dispose releases it.
          _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
        }
        return _resourceManager;
      }
    }

    #endregion

    #region CultureInfo

    public CultureInfo CultureInfo
    {
      get { return CultureInfo.CurrentUICulture; }
    }

    #endregion

    #endregion

    #region Methods.

    #region OnInitialized(EventArgs e)

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
    }

    #endregion

    #region OnActivate()

    protected override bool OnActivate()
    {
      // Reloads the controls from the CheckIn settings each time the page is shown.
      this.LoadData();
      return base.OnActivate();
    }

    #endregion

    #region OnDeactivate()

    protected override bool OnDeactivate()
    {
      // Writes the selections back before leaving the page, so moving away keeps them even without
      // validation.
      this.Save();
      return base.OnDeactivate();
    }

    #endregion

    #region OnValidate()

    protected override bool OnValidate()
    {
      string invalidPagePathMessage =
  ResourceManager.GetString("errorInvalidPublishingSharePointPageCheckIn", CultureInfo);      
 
      // Neither radio checked is rejected, with the error marker placed on the Major radio;
      // otherwise any earlier marker is cleared before saving.
      if (!radCMSCheckInPage_Minor.IsChecked.Value && (radCMSCheckInPage_Major.IsChecked == false))
      {
           this.ShowK2Error(
           radCMSCheckInPage_Major, invalidPagePathMessage);
        return false;

      }
      else
      {              
           this.HideK2Error(
            radCMSCheckInPage_Major);
      }

      // Saving happens only after the choice passed the check above.
      this.Save();

      return base.OnValidate();
    }

    #endregion

    #region OnGetInfoTipText()

    protected internal virtual string OnGetInfoTipText()
    {
      return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
    }

    #endregion

    #region OnSetPluginContext()

    protected override void OnSetPluginContext()
    {
      base.OnSetPluginContext();
      // InitializePage runs after the base sets the plugin context; InitializeK2 passes
      // this.Wizard to the context service.
      this.InitializePage();
    }

    #endregion

    #region Dispose(Boolean disposing)

    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Owned helpers are disposed only when disposing is true; the references below are cleared
        // in both cases.
        if (_resourceManager != null)
        {
          _resourceManager.Dispose();
        }

        if (_sharePointValidation != null)
        {
          _sharePointValidation.Dispose();
        }

          // Close and cleanup the modal windows, if they exist.
          if (_modalWindow != null)
          {
              ((IDisposable)_modalWindow).Dispose();
            _modalWindow = null;
          }         
  
          if (K2TxTCMSCheckInComment != null)
          {
              K2TxTCMSCheckInComment.Dispose();
              K2TxTCMSCheckInComment = null;
          }
        // Detaching the handler stops the list lookup from running for a disposed page.
        this.Loaded -= new RoutedEventHandler(this.CMSCheckInPage_Loaded);  
      }

      // Clearing these means a later read of ResourceManager builds a fresh instance.
      _wizardHostService = null;
      _resourceManager = null;     
      _k2SPList = null;
      txbCheckInMajorNote = null;
        txbCMSCheckInPageComment = null;
      _sharePointValidation = null;

      base.Dispose(disposing);
    }

    #endregion

    #region CMSCheckInPage_Loaded(object sender, RoutedEventArgs e)
 
    private void CMSCheckInPage_Loaded(object sender, RoutedEventArgs e)
    {      
      // The site and list lookup runs only without field integration; the policy count further
      // down runs in both cases.
      if (!this.EventItem.PublishingPage.K2FieldIntegration.Integrate)
      {
        // Local copies are passed by ref so the evaluation can replace them; they go back into the
        // definition only when it returns OK.
        K2Field siteUrl = WizardDefinition.SharePointSite;
        K2Field listPath = WizardDefinition.SharePointList;

        if (SharePointValidation.EvaluateDesignTimeSharePointList(
            EventItem.PublishingPage.PublishingServer.SharePointSite,
            ref siteUrl,
            EventItem.PublishingPage.PublishingServer.SharePointFolder,
            ref listPath,
            true, 
            BrowserType.DocumentLibraries) == ModalWindowButtonTypes.OK)
        {
          WizardDefinition.SharePointSite = siteUrl;
          WizardDefinition.SharePointList = listPath;

          // Resolves site and list to their design-time values and fetches the list details into
          // _k2SPList; if the fetch fails and the user cancels, _k2SPList keeps its earlier value.
          this.ReturnModerationOptions(
            SharePointValidation.GetSharePointSite(
              EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue,
                SharePointValidation.GetSharePointList(EventItem.PublishingPage.PublishingServer.SharePointFolder, 
                WizardDefinition.SharePointList).DesignTimeValue);

        }

        if (_k2SPList != null)
        {
            // With moderation off, every input is disabled.
            if (!_k2SPList.EnableModeration)
            {
                CHKCMSCheckInKeepCheckedOut.IsEnabled = false;
                radCMSCheckInPage_Minor.IsEnabled = false;
                radCMSCheckInPage_Major.IsEnabled = false;
                K2TxTCMSCheckInComment.IsEnabled = false;
                
            }
            else
            {
                CHKCMSCheckInKeepCheckedOut.IsEnabled = true;
                radCMSCheckInPage_Minor.IsEnabled = true;
                radCMSCheckInPage_Major.IsEnabled = true;
                K2TxTCMSCheckInComment.IsEnabled = true;                
            }

            // This block runs after the moderation check and sets the same four controls, so for
            // them the versioning flag decides the final state.
            if (!_k2SPList.EnableVersioning)
            {               
                CHKCMSCheckInKeepCheckedOut.IsEnabled = false;
                radCMSCheckInPage_Minor.IsEnabled = false;
                radCMSCheckInPage_Major.IsEnabled = false;
                K2TxTCMSCheckInComment.IsEnabled = false;

            }
            else
            {               
                CHKCMSCheckInKeepCheckedOut.IsEnabled = true;
                radCMSCheckInPage_Minor.IsEnabled = true;
                radCMSCheckInPage_Major.IsEnabled = true;
                K2TxTCMSCheckInComment.IsEnabled = true;        
            }

            // This runs last among the list checks. When minor versions are off, Minor is disabled
            // even if versioning enabled it just above. Otherwise Major is enabled.
            if (!_k2SPList.EnableMinorVersions)
            {
                radCMSCheckInPage_Minor.IsEnabled = false;
             }
            else
            {              
                  radCMSCheckInPage_Major.IsEnabled = true;
            }

        }
        else
        {
            // With no list details, all inputs are enabled.
            CHKCMSCheckInKeepCheckedOut.IsEnabled = true;
            radCMSCheckInPage_Minor.IsEnabled = true;
            radCMSCheckInPage_Major.IsEnabled = true;
            K2TxTCMSCheckInComment.IsEnabled = true;
        }
    }

      int numberOfPolicies = 0;

      // Counts other page check-in events in this activity that use a major check-in; the Guid
      // test leaves out this page's own event. Example: this event plus two other major check-in
      // events gives a count of 2.
      foreach (Event event1 in this.EventItem.Event.Activity.Events)
      {
          if ((event1 is PublishingServerEvent)
               && (event1 as PublishingServerEvent).EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.PageCheckIn
               &&
               ((((event1 as PublishingServerEvent).EventItem.PublishingPage)).CheckIn.CheckInType ==
                PublishingCheckIn.eCheckInType.Major) &&
               ((event1 as PublishingServerEvent).EventItem.Guid != this.EventItem.Guid))
          {
              numberOfPolicies = numberOfPolicies + 1;
          }
      }

      // Any such event together with process moderation disables Major, overriding the list
      // checks; with a count of 0 or moderation off, Major keeps its state.
      if ((numberOfPolicies >= 1) && this.EventItem.GetSharePointProcessModerationEnabled())
      {
          radCMSCheckInPage_Major.IsEnabled = false;
      }
  }

    #endregion

    #region radCMSCheckInPage_Major_Checked(object sender, RoutedEventArgs e)

    /// <summary>
    /// A major check-in cannot keep the page checked out, so the box is cleared and locked and Save
    /// then stores KeepCheckOutStatus as false.
    /// </summary>
    private void radCMSCheckInPage_Major_Checked(object sender, RoutedEventArgs e)
    {
      CHKCMSCheckInKeepCheckedOut.IsChecked = false;
      CHKCMSCheckInKeepCheckedOut.IsEnabled = false;
    }

    #endregion

    #region radCMSCheckInPage_Minor_Checked(object sender, RoutedEventArgs e)

    private void radCMSCheckInPage_Minor_Checked(object sender, RoutedEventArgs e)
    {
      // Unlocks the box but leaves its checked state alone, so a box cleared by choosing Major
      // stays cleared.
      CHKCMSCheckInKeepCheckedOut.IsEnabled = true;
    }

    #endregion

    #region InitializeResources()

    private void InitializeResources()
    {
      this.ResourceManager.InitializeResources(this);
    }

    #endregion

        #region ReturnModerationOptions()

        private void ReturnModerationOptions(
          string sharePointSite, string sharePointFolder)
        {
            // Declared outside the try so the finally block can dispose the proxy on every exit,
            // including the early return.
            SourceCode.SharePoint.WebServices.K2SPLists k2SPLists = null;
            DialogResult result = DialogResult.Cancel;
            SourceCode.Workflow.Common.Authentication.WebServices webServices = new SourceCode.Workflow.Common.Authentication.WebServices();

            try
            {
                k2SPLists = new SourceCode.SharePoint.WebServices.K2SPLists();

                // Each pass sets the proxy up again with the event item's credential cache and
                // retries while the credentials prompt returns OK.
                do
                {
                    try
                    {

                        SourceCode.Workflow.Common.Validation.K2Uri k2Url = new SourceCode.Workflow.Common.Validation.K2Uri(sharePointSite);
                        // Points the proxy at the K2SPLists.asmx service under the formatted site
                        // URL.
                        webServices.SetProperties(k2SPLists, k2Url.FormatURI(true), "_vti_bin/K2SPLists.asmx", 
          this.EventItem.CredentialCache, false, SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());

                        // On success the details are stored and the method returns at once; the
                        // finally block still disposes the proxy.
                        _k2SPList = k2SPLists.GetListDetail2(sharePointFolder, false, false, false);

                        return;
                    }
                    catch (Exception exc)
                    {
                      // Any failure shows the error message and asks for credentials for the
                      // proxy's URL; a result other than OK ends the loop and leaves _k2SPList
                      // unchanged.
                      result = EventAssist.GetCorrectCredentials(
              k2SPLists.Url, this.EventItem.CredentialCache, exc.Message, false);
                    }
                }
                while (result == DialogResult.OK);
            }
            finally
            {
                if (k2SPLists != null)
                {
                    k2SPLists.Dispose();
                }
            }
        }

        #endregion

    #region InitializePage()

    private void InitializePage()
    {
      this.PageHelpIndex  = "20005";
      // Fills the controls from the CheckIn settings, then configures the comment box and applies
      // localized resources to the page.
      this.LoadData();
      this.InitializeK2();
      this.InitializeResources();
     
    }

    #endregion

    #region Bind()

    private void Bind()
    {
      // Binds the comment box to the CheckIn comment field; Save writes the box's field back.
      this.K2TxTCMSCheckInComment.K2Field = ((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.Comment;
    }

    #endregion

    #region LoadData()

    private void LoadData()
    {
      this.Bind();

      // Any type that is neither Minor nor Major also selects the Minor radio.
      if (((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.CheckInType == PublishingCheckIn.eCheckInType.Minor)
      {
        radCMSCheckInPage_Minor.IsChecked = true;
      }
      else if (((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.CheckInType == PublishingCheckIn.eCheckInType.Major)
      {
        radCMSCheckInPage_Major.IsChecked = true;
      }
      else
      {
        radCMSCheckInPage_Minor.IsChecked = true;
      }

      // The keep-checked-out box is loaded only for non-major check-ins; for Major its current
      // state is left untouched.
      if (((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.CheckInType != PublishingCheckIn.eCheckInType.Major)
      {
        if (((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.KeepCheckOutStatus)
        {
          CHKCMSCheckInKeepCheckedOut.IsChecked = true;
        }
        else
        {
          CHKCMSCheckInKeepCheckedOut.IsChecked = false;
        }
      }
    }

    #endregion

    #region InitializeK2()

    private void InitializeK2()
    {
      Shared.AddContextService(this.K2TxTCMSCheckInComment, this.Wizard);
      Shared.SetK2TextboxProperties(K2TxTCMSCheckInComment, false, true, true, false);
      // Links the context browser button to the box and allows multi-line plain text with tabs.
      this.K2TxTCMSCheckInComment.ContextBrowserButton = CMDK2CTXCMSCheckInComment;
      this.K2TxTCMSCheckInComment.AcceptsReturn = true;
      this.K2TxTCMSCheckInComment.AcceptsTab = true;
      this.K2TxTCMSCheckInComment.EnableFormatting = false;
    }

    #endregion

    #region Save()

    private bool Save()
    {
      // If neither radio is checked, the stored CheckInType is left unchanged.
      if (this.radCMSCheckInPage_Minor.IsChecked.Value)
      {
        ((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.CheckInType = PublishingCheckIn.eCheckInType.Minor;
      }
      else if (this.radCMSCheckInPage_Major.IsChecked.Value)
      {
        ((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.CheckInType= PublishingCheckIn.eCheckInType.Major;
      }

      // The box's checked state is copied as is, so a cleared box stores false.
      if (this.CHKCMSCheckInKeepCheckedOut.IsChecked.Value)
      {
        ((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.KeepCheckOutStatus = true;
      }
      else
      {
        ((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.KeepCheckOutStatus = false;
      }

      ((PublishingPageBase)this.EventItem.PublishingPage).CheckIn.Comment = this.K2TxTCMSCheckInComment.K2Field;

      // The callers here do not use the result.
      return true;
    }

    #endregion

    #endregion
  }
}
