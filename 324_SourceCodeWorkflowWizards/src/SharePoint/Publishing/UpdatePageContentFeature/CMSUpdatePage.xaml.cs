/*
 * Edits the publishing-page settings of a publishing server event in a wizard page: the page name,
 * title, description and page layout. Each time the page is activated, LoadData binds the text
 * boxes to the event's PublishingPage fields. Save writes them back when the page is deactivated
 * and when validation passes. A layout is picked in a browser dialog that opens only after the
 * site is validated and its moderation library is read; the title of that library is stored as the
 * folder, and the chosen layout's preview image is fetched over HTTP. The fields
 * _sharePointBrowserWindow and _bWindowOK carry the dialog's result to Save and OnValidate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.Common.Validation;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Management;
using SourceCode.SmartObjects.Client.Authentication;
using SourceCode.SharePoint.WebServices;
using SourceCode.Environment;
using System.Windows.Interop;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Wizards.SharePoint.Common.Exceptions;
using System.IO;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.UpdatePageContentFeature
{
    public partial class CMSUpdatePage : WizardPage
    {

        #region Fields

        private string _sharePointSite = string.Empty;
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private IModalWindow _modalWindow;
        /// <summary>
        /// Save copies this layout's name, preview URL and server-relative URL into the event item,
        /// but only in Add mode and only when this field is non-null.
        /// </summary>
        private K2SPPageLayout _k2SPPageLayout;
        /// <summary>
        /// Holds the last page-layout browser dialog. It stays alive after it closes so Save and
        /// OnValidate can read SelectedPageLayout, and it is null until the layout button has been
        /// clicked.
        /// </summary>
        private DialogWindow _sharePointBrowserWindow;
        /// <summary>
        /// Set by MyOK or MyCancel while the dialog is open and reset to false before each dialog
        /// is shown. Save copies the dialog's selection only when this is true.
        /// </summary>
        private Boolean _bWindowOK;
        /// <summary>
        /// Built on first use by the SharePointValidation property, or assigned through its setter.
        /// It is disposed and cleared in Dispose.
        /// </summary>
        private SharePointValidation _sharePointValidation;

        #endregion

        #region Constructor

        public CMSUpdatePage(PersistableContainerObject dataObj)
            : base(dataObj)
        {
            InitializeComponent();
            // CMSUpdatePage_Loaded has an empty body. This subscription is removed again in
            // Dispose.
            this.Loaded += new RoutedEventHandler(this.CMSUpdatePage_Loaded);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Requires DataObject to be a PublishingServerEvent. With any other type the as-cast
        /// yields null and reading EventItem throws NullReferenceException.
        /// </summary>
        PublishingServerEventItem EventItem
        {
            get
            {
                PublishingServerEvent ev = this.DataObject as PublishingServerEvent;
                return ev.EventItem;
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
                // Goes through the same cast as EventItem. The result is null when the event's
                // WizardDefinition is not a PublishingServerEventWizardDefinition.
                return ((SourceCode.Workflow.Authoring.Event)(this.DataObject as SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEvent)).WizardDefinition as PublishingServerEventWizardDefinition;
            }
        }

        public SharePointValidation SharePointValidation
        {

            get
            {
                // Created only once WizardHost has been set, so reading this earlier returns null.
                // The instance captures the event item's CredentialCache as it is at creation
                // time.
                if (this.WizardHost != null && _sharePointValidation == null)
                {
                    _sharePointValidation = new SharePointValidation(this.WizardHost, this.EventItem, this.EventItem.CredentialCache);
                }

                return _sharePointValidation;
            }

            set { _sharePointValidation = value; }
        }


        public ResManager ResourceManager
        {
            get
            {
                // Created on first use, then disposed and set to null in Dispose.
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
        #region Overrides

        protected override void OnInitialized(EventArgs e)
        {
            // Always call base to support UIElement InitializedEvent
            base.OnInitialized(e);

        }

        protected override bool OnActivate()
        {
            // Rebinds the text boxes on every activation, so values saved from other pages or an
            // earlier visit are shown again.
            LoadData();
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Saves even when the user moves away without validating, so unvalidated values reach
            // the event item.
            this.Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Runs the checks in order: name, title, description, layout, then the layout conflict.
        /// The first failure marks its text box and returns false, so later fields are not checked
        /// on that pass.
        /// </summary>
        protected override bool OnValidate()
        {
            string InvalidPublishingTitleError = ResourceManager.GetString("errorInvalidPublishingSharePointPageTitle", CultureInfo);
            string InvalidPublishingDescriptionError = ResourceManager.GetString("errorInvalidPublishingSharePointPageDescription", CultureInfo);
            string InvalidPageLayoutError = ResourceManager.GetString("errorInvalidPublishingSharePointPageLayout", CultureInfo);
            StandardValidation.MimeType[] PublishingMimeType = { StandardValidation.MimeType.ASPX };


            //Page Name
            if (SharePointValidation.IsValueTypePartField(this.K2TxTCMSPageName.K2Field) == true)
            {
                // The name is checked as a SharePoint list item of ASPX type only when its field
                // is a value-type part. Names built from other part kinds skip this check.
                if (IsValidSharePointListItem(true, PublishingMimeType) == false)
                {
                    this.ShowK2Error(this.K2TxTCMSPageName, SPSharedResources.errorInvalidPageName);
                    return false;
                }
                else
                {
                    this.HideK2Error(this.K2TxTCMSPageName);
                }
            }

            //Page Title
            if (this.K2TxTCMSPageTitle.IsEmpty == false && this.K2TxTCMSPageTitle.DesignTimeValue.Length > 0)
            {
                // A non-empty title for which CheckForExpression returns true is rejected. An
                // empty title clears any error shown earlier.
                if (K2Regex.CheckForExpression(this.K2TxTCMSPageTitle.DesignTimeValue) == true)
                {
                    this.ShowK2Error(this.K2TxTCMSPageTitle, InvalidPublishingTitleError);
                    return false;
                }
            }
            else
            {
                this.HideK2Error(this.K2TxTCMSPageTitle);
            }

            //Page Description
            if (this.K2TxTCMSPageDescription.IsEmpty == false && this.K2TxTCMSPageDescription.DesignTimeValue.Length > 0)
            {
                // Follows the same rule as the title: the expression check applies only to a
                // non-empty description.
                if (K2Regex.CheckForExpression(this.K2TxTCMSPageDescription.DesignTimeValue) == true)
                {
                    this.ShowK2Error(this.K2TxTCMSPageDescription, InvalidPublishingDescriptionError);
                    return false;
                }
            }
            else
            {
                this.HideK2Error(this.K2TxTCMSPageDescription);
            }

            //Page Layout
            if (K2Regex.CheckForExpression(this.K2TxTSharePointPageLayout.DesignTimeValue) == true ||
                this.K2TxTSharePointPageLayout.IsEmpty == true)
            {
                // The layout is required. Because the text box is read-only, an empty value means
                // no layout has been chosen through the browser.
                this.ShowK2Error(this.K2TxTSharePointPageLayout, InvalidPageLayoutError);
                return false;
            }
            else
            {
                this.HideK2Error(this.K2TxTSharePointPageLayout);
                // The conflict search runs only when a layout with a non-empty name was picked in
                // the dialog during this page's lifetime. Otherwise validation goes straight to
                // Save.
                if (_sharePointBrowserWindow != null && _sharePointBrowserWindow.SelectedPageLayout != null &&
                    _sharePointBrowserWindow.SelectedPageLayout.Name.Length > 0)
                {
                    // Scans every event of every activity in the process for other
                    // create-publishing-page events that target the same page.
                    foreach (Activity a in EventItem.Event.Activity.Process.Activities)
                    {
                        foreach (SourceCode.Workflow.Authoring.Event e in a.Events)
                        {
                            if (e is PublishingServerEvent)
                            {
                                PublishingServerEvent pse = e as PublishingServerEvent;
                                if (pse.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreatePublishingPage)
                                {

                                    //not the page we're editing
                                    if (pse.Guid.Equals(this.EventItem.Event.Guid) == false)
                                    {

                                        // Site, folder and page are compared case-insensitively by
                                        // upper-casing both design-time values.
                                        bool bSameSite = false;
                                        bool bSameFolder = false;
                                        bool bSamePage = false;
                                        bool bSamePageLayout = false;

                                        //same site
                                        if (pse.EventItem.PublishingPage.PublishingServer.SharePointSite.DesignTimeValue.ToUpper() == this.EventItem.PublishingPage.PublishingServer.SharePointSite.DesignTimeValue.ToUpper())
                                        {
                                            bSameSite = true;
                                        }

                                        //same folder
                                        if (pse.EventItem.PublishingPage.PublishingServer.SharePointFolder.DesignTimeValue.ToUpper() == this.EventItem.PublishingPage.PublishingServer.SharePointFolder.DesignTimeValue.ToUpper())
                                        {
                                            bSameFolder = true;
                                        }

                                        //same page

                                        string pageName = pse.EventItem.PublishingPage.SharePointPage.DesignTimeValue.ToUpper();

                                        // Appends the extension to the other event's page name
                                        // before comparing. For example, "News" becomes
                                        // "NEWS.ASPX", which matches "news.aspx" on this page once
                                        // both are upper-cased.
                                        if (pse.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreatePublishingPage)
                                        {
                                            if (pageName.EndsWith(".ASPX") == false)
                                            {
                                                pageName += ".ASPX";
                                            }
                                        }

                                        if (pageName == this.EventItem.PublishingPage.SharePointPage.DesignTimeValue.ToUpper())
                                        {
                                            bSamePage = true;
                                        }
                                        if (_sharePointBrowserWindow != null)
                                        {
                                            // Compares the other event's stored layout name with
                                            // the layout just picked in the dialog, ignoring case.
                                            if (pse.EventItem.PublishingPage.PageLayout.PageLayout.ToUpper() == _sharePointBrowserWindow.SelectedPageLayout.Name.ToUpper())
                                            {
                                                bSamePageLayout = true;
                                            }

                                            //everything else is the same
                                            if (bSameSite && bSameFolder && bSamePage && bSamePageLayout == false)
                                            {
                                                ModalWindowButtonTypes[] buttons = { ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel };
                                                // Reached when site, folder and page all match but
                                                // the layout differs. OK accepts the mismatch and
                                                // returns true right away, without running Save or
                                                // base.OnValidate. Cancel fails validation.
                                                if (VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle, "SharePoint Publishing PageLayout(s)", ResourceManager.GetString("errorPublishingSharePointPageLayoutMismatch", CultureInfo), buttons) ==
                                                    ModalWindowButtonTypes.OK)
                                                {
                                                    return true;
                                                }

                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Saves before base validation so the event item holds the values that have just been
            // checked.
            this.Save();

            return base.OnValidate();
        }

        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        protected override void OnSetPluginContext()
        {
            // Always call base to get Wizard, DataObject, and PluginContext
            base.OnSetPluginContext();

            // Runs after the base call because InitializePage reads Wizard and DataObject, which
            // that call supplies.
            InitializePage();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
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
                    // Detaching with a new delegate works because delegates compare equal when
                    // they have the same target and method. The handlers are removed before the
                    // dialog is disposed.
                    _sharePointBrowserWindow.OKClicked -= new EventHandler(MyOK);
                    _sharePointBrowserWindow.CancelClicked -= new EventHandler(MyCancel);
                    _sharePointBrowserWindow.Dispose();
                    _sharePointBrowserWindow = null;
                }
                // Disposes each bound text box and clears the reference, so later code sees null
                // rather than a disposed control.
                if (K2TxTCMSPageDescription != null)
                {
                    this.K2TxTCMSPageDescription.Dispose();
                    K2TxTCMSPageDescription = null;
                }

                if (K2TxTCMSPageName != null)
                {
                    this.K2TxTCMSPageName.Dispose();
                    K2TxTCMSPageName = null;
                }
                if (K2TxTCMSPageTitle != null)
                {
                    this.K2TxTCMSPageTitle.Dispose();
                    K2TxTCMSPageTitle = null;
                }
                if (K2TxTSharePointPageLayout != null)
                {
                    this.K2TxTSharePointPageLayout.Dispose();
                    K2TxTSharePointPageLayout = null;
                }

                this.Loaded -= new RoutedEventHandler(this.CMSUpdatePage_Loaded);
            }

            // These references are cleared whether or not disposing is true.
            _wizardHostService = null;
            _resourceManager = null;
            _k2SPPageLayout = null;
            this.txbCMSUpdatePagePreviewGroup = null;
            _sharePointValidation = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Events

        private void CMSUpdatePage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void MyCancel(object sender, EventArgs e)
        {
            _bWindowOK = false;
        }

        public void MyOK(object sender, EventArgs e)
        {
            _bWindowOK = true;
        }

        /// <summary>
        /// Validates the site first; this may prompt the user and replace
        /// WizardDefinition.SharePointSite. Next it reads the moderation library, which also sets
        /// the folder. The layout browser opens only if both steps succeed.
        /// </summary>
        private void CMDReadSharePointPageLayout_Click(object sender, EventArgs e)
        {
            bool validSite = IsValidSharePointSite(true);
            if (!validSite)
            {
                this.ShowK2Error(this.K2TxTSharePointPageLayout, SharePointValidation.ErrorMessage);
                return;
            }
            // The moderation library is read from the design-time URL of the resolved site field,
            // and the same resolved field is then passed to the layout browser.
            if (ReadModerationLibrary(SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue))
            {
                ReadSharePointPageLayout(SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Passes the wizard definition's site field by ref so the evaluation can replace it. The
        /// possibly updated field is stored back only when the result is OK, and any other button
        /// gives false.
        /// </summary>
        private bool IsValidSharePointSite(bool required)
        {
            K2Field sharePointSite = WizardDefinition.SharePointSite;
            bool success = false;

            if (SharePointValidation.EvaluateDesignTimeSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, ref sharePointSite, required) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = sharePointSite;
                success = true;
            }

            return success;
        }

        private bool IsValidSharePointListItem(bool required, StandardValidation.MimeType[] MimeTypeCollection)
        {
            // Checks the page-name text box against the given MIME types. The required flag
            // decides whether an empty name passes.
            return SharePointValidation.EvaluateDesignTimeSharePointListItem(this.K2TxTCMSPageName, required, MimeTypeCollection);
        }
        /// <summary>
        /// Builds a CredentialCache for the URL that holds the process's default credentials under
        /// both Negotiate and NTLM. A relative or malformed URL makes the Uri constructor throw.
        /// </summary>
        public static System.Net.CredentialCache CreateCredential(string Url)
        {
            System.Net.NetworkCredential defaultCred;
            System.Net.CredentialCache cache = new System.Net.CredentialCache();

            //Create a URI object from the URL.
            Uri myUri = new Uri(Url);

            //Get the credential for the Url, we are looking for Negotiate
            defaultCred = System.Net.CredentialCache.DefaultCredentials.GetCredential(myUri, "Negotiate");

            //Add the credentials to the cache
            cache.Add(myUri, "Negotiate", defaultCred);

            //Get the credential for the Url, we are looking for NTLM
            defaultCred = System.Net.CredentialCache.DefaultCredentials.GetCredential(myUri, "NTLM");

            //Add the credentials to the cache
            cache.Add(myUri, "NTLM", defaultCred);

            return cache;
        }
        private void InitializeResources()
        {
            // Applies the localized strings from the Publishing resource set to this page.
            ResourceManager.InitializeResources(this);
        }

        #region Initialization code

        #region readPageLayout

        #region Methods

        #region ReadModerationLibrary

        /// <summary>
        /// Calls GetModerationList2 on the site's publishing web service and stores the title of
        /// the returned list as the only part of SharePointFolder. It returns true on success. It
        /// returns false with a site error when the list is null, when the user declines new
        /// credentials, or when anything outside the retry loop throws. The service is disposed in
        /// every case.
        /// </summary>
        private bool ReadModerationLibrary(string Uri)
        {
            K2SPPublishingService pubService = null;
            try
            {
                pubService = new K2SPPublishingService();

                System.Windows.Forms.DialogResult res = System.Windows.Forms.DialogResult.Cancel;
                WebServices ws = new WebServices();
                // Retries while the user supplies new credentials and confirms with OK; any other
                // dialog result shows the error and returns false.
                do
                {
                    try
                    {
                        K2Uri secureSite = new K2Uri(Uri);
                        // The service endpoint is the fixed asmx path under the formatted site
                        // URI. The call reuses the event item's credential cache and the
                        // SmartObject server connection string.
                        ws.SetProperties(pubService, secureSite.FormatURI(true), "_vti_bin/K2SPPublishingService.asmx", this.EventItem.CredentialCache, false, DesignHelper.GetSmartObjectServerConnectionString());

                        K2SPPublishingService test = pubService;
                        K2SPList toplevel = test.GetModerationList2(Uri, false, false, false);

                        if (toplevel != null)
                        {
                            // Clearing before adding leaves the folder with exactly one value-type
                            // part.
                            this.EventItem.PublishingPage.PublishingServer.SharePointFolder.Parts.Clear();
                            this.EventItem.PublishingPage.PublishingServer.SharePointFolder.Parts.Add(new ValueTypePart(toplevel.Title));
                        }
                        else
                        {
                            ShowK2Error(this.K2TxTSharePointPageLayout, SPSharedResources.errorInvalidSite);
                            return false;
                        }
                        // Leaves the retry loop after a successful read.
                        break;//Continue
                    }
                    catch (Exception ex)
                    {
                        // Shows the error message and asks for credentials, which go into the
                        // event item's credential cache. OK loops back and retries the call, and
                        // any other result ends with false.
                        res = SourceCode.Workflow.WizardFramework.Authentication.EventAssist.GetCorrectCredentials(pubService.Url, this.EventItem.CredentialCache, ex.Message, false);
                        if (res != System.Windows.Forms.DialogResult.OK)
                        {
                            ShowK2Error(this.K2TxTSharePointPageLayout, SPSharedResources.errorInvalidSite);
                            return false;
                        }
                    }
                } while (res == System.Windows.Forms.DialogResult.OK);
            }
            catch
            {
                ShowK2Error(this.K2TxTSharePointPageLayout, SPSharedResources.errorInvalidSite);
                return false;
            }
            finally
            {
                if (pubService != null)
                {
                    pubService.Dispose();
                    pubService = null;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Opens the page-layout browser modally against the given site. Afterwards it copies the
        /// dialog's credential cache back to the event item so credentials entered there are kept.
        /// When OK was clicked, it shows the preview of the chosen layout. Any exception marks the
        /// layout text box invalid.
        /// </summary>
        private void ReadSharePointPageLayout(K2Field sharePointSite)
        {
            try
            {
                // Cleared first so an OK from an earlier dialog cannot make a cancelled one count
                // as accepted.
                _bWindowOK = false;
                this._sharePointBrowserWindow = new DialogWindow(this.WizardHost);
                _sharePointBrowserWindow.Type = BrowserType.PageLayouts;
                this._sharePointBrowserWindow.SiteURL = sharePointSite;
                this._sharePointBrowserWindow.CredentialCache = this.EventItem.CredentialCache;
                // Gives the dialog the layout text box as its ResultField and asks it to return
                // the selected object, which Save and OnValidate later read through
                // SelectedPageLayout.
                this._sharePointBrowserWindow.ResultField = this.K2TxTSharePointPageLayout;
                this._sharePointBrowserWindow.OKClicked += new System.EventHandler(this.MyOK);
                this._sharePointBrowserWindow.CancelClicked += new System.EventHandler(this.MyCancel);
                this._sharePointBrowserWindow.ReturnSelectedObject = true;
                this._sharePointBrowserWindow.ShowDialog();
                this.EventItem.CredentialCache = this._sharePointBrowserWindow.CredentialCache;
                if (_bWindowOK)
                {
                    SharePointContentTypePreview(_sharePointBrowserWindow.SelectedPageLayout.PreviewImageUrl);
                }

            }
            catch
            {
                this.ShowK2Error(this.K2TxTSharePointPageLayout, ResourceManager.GetString("errorInvalidPublishingSharePointPageLayout", CultureInfo));
            }
        }
        #endregion
        private void SharePointContentTypePreview(string PreviewImageUrl)
        {
            // For a non-empty URL, downloads the image and shows it in IMgPreview. For a null or
            // empty URL, shows the embedded No_Preview PNG instead.
            if (PreviewImageUrl != null && PreviewImageUrl.Length > 0)
            {
                System.Windows.Media.Imaging.BitmapImage bi = null;
                System.Windows.Controls.Image img = null;
                System.Net.HttpWebRequest req = null;
                System.Net.HttpWebResponse resp = null;

                // Any failure while fetching or decoding leaves IMgPreview showing its previous
                // image.
                try
                {
                    bi = new System.Windows.Media.Imaging.BitmapImage();
                    img = new System.Windows.Controls.Image();   
               
                    // This certificate callback is added only for this request and removed in the
                    // finally block; the removal works through delegate equality.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += (new System.Net.Security.RemoteCertificateValidationCallback(WizardHelper.ValidateServerCertificate));

                    req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(PreviewImageUrl);
                    // The request authenticates with the process's default credentials via
                    // CreateCredential and gets its SSL certificate through ProxyCertification.
                    req.Credentials = CreateCredential(PreviewImageUrl);
                    SourceCode.Workflow.Common.SharePoint.ProxyCertification cert = new SourceCode.Workflow.Common.SharePoint.ProxyCertification(DesignHelper.GetSmartObjectServerConnectionString());
                    cert.GetCertificateForSsl(req);
                    resp = (System.Net.HttpWebResponse)req.GetResponse();

                    bi.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the response can be closed
                    // in the finally block without losing the image.
                    bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bi.StreamSource = resp.GetResponseStream();
                    bi.EndInit();

                    img.Source = bi;
                    img.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    img.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    img.Visibility = Visibility.Visible;
                    img.Margin = new Thickness(5, 5, 5, 5);
                    img.RenderSize = new Size(100, 100);
                    img.Stretch = System.Windows.Media.Stretch.Uniform;
                    img.StretchDirection = System.Windows.Controls.StretchDirection.Both;
                    this.IMgPreview.Source = img.Source;
                }
                catch (Exception e)
                {
                    string s = e.Message;
                }
                finally
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= (new System.Net.Security.RemoteCertificateValidationCallback(WizardHelper.ValidateServerCertificate));
                    req = null;
                    if (resp != null)
                    {
                        resp.Close();
                    }
                    resp = null;
                    img = null;
                    bi = null;
                }
            }
            else
            {
                try
                {
                    // Any failure to build the placeholder image is ignored.
                    IMgPreview.Source = CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources.No_Preview, System.Drawing.Imaging.ImageFormat.Png);
                    IMgPreview.RenderSize = new Size(100, 100);
                    IMgPreview.Stretch = System.Windows.Media.Stretch.Uniform;
                    IMgPreview.StretchDirection = System.Windows.Controls.StretchDirection.Both;
                }
                catch { }
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// LoadData binds the fields before InitializeK2 configures the same text boxes, and
        /// resources are applied last.
        /// </summary>
        private void InitializePage()
        {
            this.PageHelpIndex = "20028";
            LoadData();
            InitializeK2();
            InitializeResources();
        }

        /// <summary>
        /// Points each text box at the matching field of the event's PublishingPage. Save later
        /// writes the text boxes' fields back the other way.
        /// </summary>
        private void Bind()
        {

            this.K2TxTCMSPageName.K2Field = this.EventItem.PublishingPage.SharePointPage;
            this.K2TxTCMSPageTitle.K2Field = this.EventItem.PublishingPage.Title;
            this.K2TxTCMSPageDescription.K2Field = this.EventItem.PublishingPage.Description;
            this.K2TxTSharePointPageLayout.K2Field = this.EventItem.PublishingPage.PageLayout.Title;
  

        }

        private void LoadData()
        {
            Bind();
     
            //Load Preview
            if (this.EventItem.PublishingPage.PageLayout.PreviewImageUrl.Length > 0)
            {
                this.SharePointContentTypePreview(this.EventItem.PublishingPage.PageLayout.PreviewImageUrl);
            }


        }


        private void InitializeK2()
        {

            // Limits the layout text box to value-type parts.
            Type[] cleanTypes = { typeof(ValueTypePart)
            };

            //Update Page Name
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTCMSPageName, this.Wizard);
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTCMSPageName, true, true, true, false);
            K2TxTCMSPageName.ContextBrowserButton = CMDK2CTXCMSPageName;

            //Page Title
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTCMSPageTitle, this.Wizard);
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTCMSPageTitle, false);
            K2TxTCMSPageTitle.ContextBrowserButton = CMDK2CTXCMSPageTitle;

            //Page Description
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTCMSPageDescription, this.Wizard);
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTCMSPageDescription, false);
            K2TxTCMSPageDescription.ContextBrowserButton = CMDK2CTXCMSPageDescription;

            //PageLayout
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTSharePointPageLayout, true, false, false, true, cleanTypes);
            // Read-only, so the layout can only be set through the browser dialog.
            K2TxTSharePointPageLayout.IsReadOnly = true;
        }
        private void InitializeWizardMode()
        {
        }

        /// <summary>
        /// Copies the dialog's layout only when OK was clicked and the layout's name and title are
        /// both non-empty. In Add mode a non-null _k2SPPageLayout then overrides the name and both
        /// URLs. Name, title, description and layout title are always copied back from the text
        /// boxes, and the method always returns true.
        /// </summary>
        private bool Save()
        {
            if (_sharePointBrowserWindow != null && _sharePointBrowserWindow.SelectedPageLayout != null &&
                _sharePointBrowserWindow.SelectedPageLayout.Name != null && _sharePointBrowserWindow.SelectedPageLayout.Title != null &&
                _sharePointBrowserWindow.SelectedPageLayout.Name.Length > 0 && _sharePointBrowserWindow.SelectedPageLayout.Title.Length > 0 && _bWindowOK)
            {
                this.EventItem.PublishingPage.PageLayout.Title = this.K2TxTSharePointPageLayout.K2Field;
                this.EventItem.PublishingPage.PageLayout.PageLayout = _sharePointBrowserWindow.SelectedPageLayout.Name;
                this.EventItem.PublishingPage.PageLayout.PreviewImageUrl = _sharePointBrowserWindow.SelectedPageLayout.PreviewImageUrl;
                this.EventItem.PublishingPage.PageLayout.ServerRelativeUrl = _sharePointBrowserWindow.SelectedPageLayout.ServerRelativeUrl;
            }
            if (this.Wizard.WizardMode == WizardModes.Add && _k2SPPageLayout != null)
            {
                this.EventItem.PublishingPage.PageLayout.Title = this.K2TxTSharePointPageLayout.K2Field;
                this.EventItem.PublishingPage.PageLayout.PageLayout = _k2SPPageLayout.Name;
                this.EventItem.PublishingPage.PageLayout.PreviewImageUrl = _k2SPPageLayout.PreviewImageUrl;
                this.EventItem.PublishingPage.PageLayout.ServerRelativeUrl = _k2SPPageLayout.ServerRelativeUrl;
            }


            //Update Page Name
            this.EventItem.PublishingPage.SharePointPage = this.K2TxTCMSPageName.K2Field;
       

            //Page Title
            this.EventItem.PublishingPage.Title = this.K2TxTCMSPageTitle.K2Field;

            //Page Description
            this.EventItem.PublishingPage.Description = this.K2TxTCMSPageDescription.K2Field;

            // Sets the layout title from the text box on every save, including when neither layout
            // branch above ran.
            this.EventItem.PublishingPage.PageLayout.Title = K2TxTSharePointPageLayout.K2Field;
            return true;
        }

        #endregion
    }
}
