/*
 * A wizard page for a publishing event's copy-page-content action. It lets the user name the
 * target page, pick a page layout from a SharePoint site, and see the layout's preview image, then
 * writes these back to the event item. OnSetPluginContext sets the page up and binds both
 * textboxes to the event item's fields; OnActivate binds them again. The read-layout button checks
 * the site, queries the moderation library, then opens a browser dialog whose OK and Cancel
 * handlers set _bWindowOK. That dialog and _bWindowOK outlive the dialog call, and Save and
 * OnValidate read them later to decide what to store or whether to warn about a layout conflict.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Net;
using System.Net.Security;
using System.Windows.Threading;

using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.WizardFramework.Windows;
using SourceCode.Workflow.Wizards.SharePoint.Publishing.ModeratePageFeature;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.Validation;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.SharePoint.Publishing;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageContentFeature
{
    /// <summary>
    /// Interaction logic for CMSPageContentPage.xaml
    /// </summary>
    public partial class CMSPageContentPage : SourceCode.Workflow.WizardFramework.WizardPage
    {
        #region Fields

        /// <summary>
        /// Created on first read by the ResourceManager property and disposed in Dispose.
        /// </summary>
        private ResManager _resourceManager;
        /// <summary>
        /// SharePointValidation is only created once this host reference has been set.
        /// </summary>
        private SourceCode.Framework.IWizardHostService _wizardHostService;
        private IModalWindow _modalWindow;
        private string _sharePointSite = string.Empty;
        /// <summary>
        /// Null until the read-layout button has run; the dialog is kept after it closes so Save
        /// and OnValidate can read its SelectedPageLayout.
        /// </summary>
        DialogWindow _sharePointBrowserWindow;
        /// <summary>
        /// Set true by MyOK and false by MyCancel, and reset to false before each dialog opens; it
        /// decides whether the preview loads and whether Save copies the selected layout.
        /// </summary>
        private bool _bWindowOK;
        private SharePointValidation _sharePointValidation;

        #endregion Fields

        #region Constructors

        public CMSPageContentPage(PersistableContainerObject dataObj)
            : base(dataObj)
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(CMSPageContentPage_Loaded);
        }

        #endregion Constructors


        #region Properties

        /// <summary>
        /// Make the event item that is being configured quickly accessible
        /// </summary>
        private PublishingServerEventItem EventItem
        {
            // The cast assumes DataObject is a PublishingServerEvent; if it is not, `as` yields
            // null and the member access throws NullReferenceException.
            get { return (DataObject as PublishingServerEvent).EventItem; }
        }

        public SourceCode.Framework.IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        /// <summary>
        /// Make the wizard definition quickly accessible
        /// </summary>
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            get { return (((DataObject as PublishingServerEvent).WizardDefinition) as PublishingServerEventWizardDefinition); }
        }

        public SharePointValidation SharePointValidation
        {
            get
            {
                // Created once, and only after WizardHost is set; until then the getter returns
                // null unless a value was assigned through the setter.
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

        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // The argument is the base name of the embedded resource set that strings are
                    // looked up in.
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                }

                return _resourceManager;
            }
        }

        public CultureInfo CultureInfo
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        #endregion Properties

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
        }

        protected override bool OnActivate()
        {
            // The textboxes are bound again and the preview is refreshed every time the page is
            // shown.
            LoadData();
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Saving on deactivation keeps the page name and a confirmed layout even when
            // validation is not run.
            Save();
            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            // The two messages are read here; only sSharePointPageMimeInvalid is shown below, for
            // the layout textbox.
            string sPageLayoutInvalid = ResourceManager.GetString("errorInvalidPublishingSharePointPageMimeType", CultureInfo);
            string sSharePointPageMimeInvalid = ResourceManager.GetString("errorInvalidPublishingSharePointPageLayout", CultureInfo);

            // ASPX is the only accepted page type for the page name check.
            StandardValidation.MimeType[] MimeTypeCollection = new StandardValidation.MimeType[] { StandardValidation.MimeType.ASPX };
            // The page name is checked as a SharePoint list item only when the textbox holds a
            // plain value part; other field content skips this check.
            if (SharePointValidation.IsValueTypePartField(K2TxTCMSPageContentPageName.K2Field))
            {
                if (!IsValidSharePointListItem(true, MimeTypeCollection))
                {
                    ShowK2Error(K2TxTCMSPageContentPageName, SPSharedResources.errorInvalidPageName);
                    return false;
                }
                else
                {
                    HideK2Error(K2TxTCMSPageContentPageName);
                }
            }
            // The layout is rejected when its design-time value is an expression or the textbox is
            // empty, since only a layout chosen in the dialog is accepted.
            if (StandardValidation.EvaluateExpression(K2TxTSharePointPageLayout.DesignTimeValue) || K2TxTSharePointPageLayout.IsEmpty)
            {
                ShowK2Error(K2TxTSharePointPageLayout, sSharePointPageMimeInvalid);
                return false;
            }
            else HideK2Error(K2TxTSharePointPageLayout);
            // The PageLayout can change, so a warning should be given if the user chose a new PageLayout
            if (_sharePointBrowserWindow != null && _sharePointBrowserWindow.SelectedPageLayout != null && _sharePointBrowserWindow.SelectedPageLayout.Name.Length > 0)
            {
                // Every event in every activity of the owning process is scanned for other
                // copy-page-content events that target the same page.
                foreach (SourceCode.Workflow.Authoring.Activity activity in EventItem.Event.Activity.Process.Activities)
                {
                    foreach (SourceCode.Workflow.Authoring.Event evt in activity.Events)
                    {
                        if (evt is PublishingServerEvent)
                        {
                            PublishingServerEvent publishingServerEvent = evt as PublishingServerEvent;
                            if (publishingServerEvent.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CopyPageContent)
                            {
                                // The event being edited is skipped by comparing Guids.
                                if (!publishingServerEvent.Guid.Equals(EventItem.Event.Guid))
                                {
                                    bool bPublishingSharePointSite = false;
                                    bool bPublishingSharePointFolder = false;
                                    bool bSharePointPage = false;
                                    bool bPageLayout = false;
                                    // Site, folder and page are compared upper-cased, so the match
                                    // ignores case.
                                    if (publishingServerEvent.EventItem.PublishingPage.PublishingServer.SharePointSite.DesignTimeValue.ToUpper() == EventItem.PublishingPage.PublishingServer.SharePointSite.DesignTimeValue.ToUpper())
                                    {
                                        bPublishingSharePointSite = true;
                                    }
                                    if (publishingServerEvent.EventItem.PublishingPage.PublishingServer.SharePointFolder.DesignTimeValue.ToUpper() == EventItem.PublishingPage.PublishingServer.SharePointFolder.DesignTimeValue.ToUpper())
                                    {
                                        bPublishingSharePointFolder = true;
                                    }
                                    string sSharePointPage = publishingServerEvent.EventItem.PublishingPage.SharePointPage.DesignTimeValue.ToUpper();
                                    // The other event's page name gets ".ASPX" appended when it is
                                    // missing, e.g. "News" becomes "NEWS.ASPX", so it matches a
                                    // name stored with the extension; this event's own page name
                                    // is only upper-cased.
                                    if (publishingServerEvent.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CopyPageContent && !sSharePointPage.EndsWith(".ASPX"))
                                    {
                                        sSharePointPage = sSharePointPage + ".ASPX";
                                    }
                                    if (sSharePointPage == EventItem.PublishingPage.SharePointPage.DesignTimeValue.ToUpper())
                                    {
                                        bSharePointPage = true;
                                    }
                                    if (_sharePointBrowserWindow != null)
                                    {
                                        // The other event's stored layout name is compared with
                                        // the layout just chosen in the dialog, ignoring case.
                                        if (publishingServerEvent.EventItem.PublishingPage.PageLayout.PageLayout.ToUpper()
                                                == _sharePointBrowserWindow.SelectedPageLayout.Name.ToUpper())
                                        {
                                            bPageLayout = true;
                                        }
                                        // A conflict means the same site, folder and page with a
                                        // different layout; only the first such event found
                                        // triggers the prompt.
                                        if (bPublishingSharePointSite && bPublishingSharePointFolder
                                                && bSharePointPage && !bPageLayout)
                                        {
                                            ModalWindowButtonTypes[] buttons = { ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel };
                                            // OK returns true at once, so Save and base.OnValidate
                                            // do not run on this path; Cancel returns false and
                                            // the page stays open.
                                            if (SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle, "SharePoint Publishing PageLayout(s)", ResourceManager.GetString("errorPublishingSharePointPageLayoutMismatch", CultureInfo), buttons) == ModalWindowButtonTypes.OK)
                                            {
                                                return true;
                                            }
                                            else return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached only when both field checks pass and no conflict prompt was shown.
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
            InitializePage();
        }

        /// <summary>
        /// Owned objects are disposed only when disposing is true; the field resets after this
        /// block run in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
                    (_modalWindow as IDisposable).Dispose();
                    _modalWindow = null;
                }
                if (_sharePointBrowserWindow != null)
                {
                    // The handlers are removed before the dialog is disposed, so the dialog no
                    // longer holds delegates that point at this page.
                    _sharePointBrowserWindow.OKClicked -= MyOK;
                    _sharePointBrowserWindow.CancelClicked -= MyCancel;
                    _sharePointBrowserWindow.Dispose();
                    _sharePointBrowserWindow = null;
                }

                if (K2TxTCMSPageContentPageName != null)
                {
                    K2TxTCMSPageContentPageName.Dispose();
                    K2TxTCMSPageContentPageName = null;
                }
                if (K2TxTSharePointPageLayout != null)
                {
                    K2TxTSharePointPageLayout.Dispose();
                    K2TxTSharePointPageLayout = null;
                }
                Loaded -= CMSPageContentPage_Loaded;
            }
            // These references are cleared even when disposing is false.
            _wizardHostService = null;
            _resourceManager = null;
            txbCMSCopyPageContentPreviewGroup = null;
            _sharePointValidation = null;
            base.Dispose(disposing);
        }
       
        void CMSPageContentPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region Methods
        public void MyCancel(object sender, EventArgs e)
        {
            _bWindowOK = false;
        }

        public void MyOK(object sender, EventArgs e)
        {
            _bWindowOK = true;
        }

        /// <summary>
        /// The site is checked first and may prompt the user. The moderation library is then read,
        /// and the layout browser opens only if that read succeeds.
        /// </summary>
        private void CMDReadSharePointPageLayout_Click(object sender, RoutedEventArgs e)
        {
            bool bValidSharePointSite = IsValidSharePointSite(true);
            if (!bValidSharePointSite)
            {
                // The site error is shown on the layout textbox because the page has no separate
                // site field.
                ShowK2Error(K2TxTSharePointPageLayout, SharePointValidation.ErrorMessage);
                return;
            }
            
            // GetSharePointSite resolves the event's site against the wizard definition's site;
            // its design-time string is the URL passed to the web service.
            if (ReadModerationLibrary(SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue))
            {
                ReadSharePointPageLayout(SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite));
            }
        }

        private bool IsValidSharePointSite(bool required)
        {
            SourceCode.Workflow.Authoring.K2Field sharePointSiteCheck = WizardDefinition.SharePointSite;
            bool bValidSharePointSite = false;

            // EvaluateDesignTimeSharePointSite can replace sharePointSiteCheck through the ref
            // parameter; the replacement is stored on the wizard definition only when the result
            // is OK.
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, ref sharePointSiteCheck, required) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = sharePointSiteCheck;
                bValidSharePointSite = true;
            }
            return bValidSharePointSite;
        }

        private bool IsValidSharePointListItem(bool required, StandardValidation.MimeType[] MimeTypeCollection)
        {
            return SharePointValidation.EvaluateDesignTimeSharePointListItem(K2TxTCMSPageContentPageName, required, MimeTypeCollection);
        }

        /// <summary>
        /// The web service call is retried in a loop. Each failure asks for credentials through
        /// EventAssist.GetCorrectCredentials, and OK repeats the call with the updated credential
        /// cache. Any other answer shows a site error and returns false. On success the moderation
        /// list title becomes the only part of the event's SharePointFolder.
        /// </summary>
        private bool ReadModerationLibrary(string Uri)
        {
            K2SPPublishingService service = null;
            try
            {
                service = new K2SPPublishingService();

                System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.Cancel;
                SourceCode.Workflow.Common.Authentication.WebServices authHelper = new SourceCode.Workflow.Common.Authentication.WebServices();
                do
                {
                    try
                    {
                        K2Uri sURI = new K2Uri(Uri);
                        // The service endpoint is built from the formatted site URI plus the
                        // service's relative path, using the event's credential cache.
                        authHelper.SetProperties(service, sURI.FormatURI(true), "_vti_bin/K2SPPublishingService.asmx", EventItem.CredentialCache, false, DesignHelper.GetSmartObjectServerConnectionString());
                        K2SPList context = service.GetModerationList2(Uri, false, false, false);
                        if (context != null)
                        {
                            // The folder parts are cleared first so the list title replaces any
                            // earlier folder value rather than being appended to it.
                            EventItem.PublishingPage.PublishingServer.SharePointFolder.Parts.Clear();
                            EventItem.PublishingPage.PublishingServer.SharePointFolder.Parts.Add(new ValueTypePart(context.Title));
                        }
                        else
                        {
                            // A null list means the site has no moderation library the service can
                            // report, so the layout cannot be read.
                            ShowK2Error(K2TxTSharePointPageLayout, SPSharedResources.errorInvalidSite);
                            return false;
                        }
                        // After a credential retry dialogResult is OK, so without this break the
                        // do-while would call the service again after it had succeeded.
                        break;
                    }
                    catch (Exception ex)
                    {
                        dialogResult = EventAssist.GetCorrectCredentials(service.Url, EventItem.CredentialCache, ex.Message, false);
                        if (dialogResult != System.Windows.Forms.DialogResult.OK)
                        {
                            ShowK2Error(K2TxTSharePointPageLayout, SPSharedResources.errorInvalidSite);
                            return false;
                        }
                    }
                } while (dialogResult == System.Windows.Forms.DialogResult.OK);
            }
            catch
            {
                // This catch handles failures outside the inner try, such as building the service
                // or the authentication helper.
                ShowK2Error(K2TxTSharePointPageLayout, SPSharedResources.errorInvalidSite);
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns inside the loop.
                if (service != null)
                    service.Dispose();
            }
            return true;
        }

        private void ReadSharePointPageLayout(SourceCode.Workflow.Authoring.K2Field sharePointSite)
        {
            try
            {
                // Reset before the dialog opens so a stale OK from an earlier dialog cannot
                // trigger a preview or a save.
                _bWindowOK = false;
                // A new dialog replaces any earlier one, so Save and OnValidate always see the
                // most recent selection.
                _sharePointBrowserWindow = new DialogWindow(WizardHost);
                _sharePointBrowserWindow.Type = BrowserType.PageLayouts;
                _sharePointBrowserWindow.SiteURL = sharePointSite;
                _sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
                _sharePointBrowserWindow.ResultField = K2TxTSharePointPageLayout;
                _sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
                _sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
                _sharePointBrowserWindow.ReturnSelectedObject = true;
                // ShowDialog blocks until the dialog closes; MyOK or MyCancel has set _bWindowOK
                // by the time it returns.
                _sharePointBrowserWindow.ShowDialog();
                if (_bWindowOK)
                {
                    SharePointContentTypePreview(_sharePointBrowserWindow.SelectedPageLayout.PreviewImageUrl);
                }
            }
            catch
            {
                // Any failure while building or showing the dialog, or while loading the preview,
                // ends with the invalid-layout error.
                ShowK2Error(K2TxTSharePointPageLayout, ResourceManager.GetString("errorInvalidPublishingSharePointPageLayout", CultureInfo));
                return;
            }
        }

        /// <summary>
        /// A non-empty URL downloads the image with the current Windows credentials and sets it on
        /// IMgPreview. A null or empty URL shows the bundled No_Preview image instead. A failed
        /// download leaves the previous preview in place.
        /// </summary>
        private void SharePointContentTypePreview(string PreviewImageUrl)
        {
            if (PreviewImageUrl!=null && PreviewImageUrl.Length > 0)
            {
                BitmapImage bmImg = null;
                Image pImage = null;
                HttpWebRequest request = null;
                HttpWebResponse response = null;
                try
                {
                    bmImg = new BitmapImage();
                    pImage = new Image();
                    // The certificate callback is added only for this request and removed in
                    // finally, so it is not left attached to the process-wide ServicePointManager.
                    ServicePointManager.ServerCertificateValidationCallback += WizardHelper.ValidateServerCertificate;
                    request = (HttpWebRequest)WebRequest.Create(PreviewImageUrl);
                    // The credential cache offers the default Windows credentials for both
                    // Negotiate and NTLM on this URL.
                    request.Credentials = CreateCredential(PreviewImageUrl);
                    ProxyCertification proxyCertification = new ProxyCertification(DesignHelper.GetSmartObjectServerConnectionString());
                    proxyCertification.GetCertificateForSsl(request);
                    response = (HttpWebResponse)request.GetResponse();
                    bmImg.BeginInit();
                    // OnLoad makes EndInit read the whole stream at once, so closing the response
                    // in finally does not affect the decoded image.
                    bmImg.CacheOption = BitmapCacheOption.OnLoad;
                    bmImg.StreamSource = response.GetResponseStream();
                    bmImg.EndInit();
                    pImage.Source = bmImg;
                    pImage.VerticalAlignment = VerticalAlignment.Center;
                    pImage.HorizontalAlignment = HorizontalAlignment.Center;
                    pImage.Visibility = System.Windows.Visibility.Visible;
                    pImage.Margin = new Thickness(5, 5, 5, 5);
                    pImage.RenderSize = new Size(100, 100);
                    pImage.Stretch = System.Windows.Media.Stretch.Uniform;
                    pImage.StretchDirection = StretchDirection.Both;
                    // IMgPreview receives only the decoded bitmap from the temporary Image.
                    IMgPreview.Source = pImage.Source;
                }
                catch (Exception exc)
                {
                    string sSharePointListPreviewFailed = exc.Message;
                }
                finally
                {
                    ServicePointManager.ServerCertificateValidationCallback -= WizardHelper.ValidateServerCertificate;
                    request = null;
                    if (response != null)
                        response.Close();
                    response = null;
                    pImage = null;
                    bmImg = null;
                }
            }
            else
            {
                try
                {
                    // The bundled PNG resource is converted to a WPF image source; any failure is
                    // ignored and the preview stays as it was.
                    IMgPreview.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources.No_Preview, System.Drawing.Imaging.ImageFormat.Png);
                    IMgPreview.RenderSize = new Size(100, 100);
                    IMgPreview.Stretch = System.Windows.Media.Stretch.Uniform;
                    IMgPreview.StretchDirection = StretchDirection.Both;
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds a new cache holding the default credentials under both Negotiate and NTLM for the
        /// given URL. The Uri constructor throws on a malformed URL; the preview method catches
        /// this.
        /// </summary>
        public static CredentialCache CreateCredential(string Url)
        {
            NetworkCredential nc;
            CredentialCache cc = new CredentialCache();
            Uri uri = new Uri(Url);

            nc = CredentialCache.DefaultCredentials.GetCredential(uri, "Negotiate");
            cc.Add(uri, "Negotiate", nc);

            nc = CredentialCache.DefaultCredentials.GetCredential(uri, "NTLM");
            cc.Add(uri, "NTLM", nc);
            return cc;
        }

        /// <summary>
        /// Initialize the localized UI elements on the page (labels, buttons, etc.)
        /// </summary>
        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Runs from OnSetPluginContext. Data is loaded first, then textbox behaviour is set, then
        /// localized text is applied.
        /// </summary>
        private void InitializePage()
        {
            // Load the help index for the page
            PageHelpIndex = "20008";

            LoadData();
            InitializeK2();
            InitializeResources();
        }

        private void Bind()
        {
            // The textboxes edit the event item's K2Field objects directly, so typed changes reach
            // the event item even before Save runs.
            K2TxTCMSPageContentPageName.K2Field = EventItem.PublishingPage.SharePointPage;
            K2TxTSharePointPageLayout.K2Field = EventItem.PublishingPage.PageLayout.Title;
        }

        private void LoadData()
        {
            Bind();

            // PreviewImageUrl must not be null here because Length is read; an empty URL skips the
            // preview.
            if (EventItem.PublishingPage.PageLayout.PreviewImageUrl.Length > 0)
            {
                SharePointContentTypePreview(EventItem.PublishingPage.PageLayout.PreviewImageUrl);
            }
        }

        private void InitializeK2()
        {
            // The only part type accepted by the layout textbox.
            Type[] types = new Type[1] { typeof(ValueTypePart) };

            // The page name textbox gets a context service and a context browser button, so fields
            // can be picked into it.
            SharePoint.Common.Shared.AddContextService(K2TxTCMSPageContentPageName, Wizard);
            SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTCMSPageContentPageName, true, true, true, false);
            K2TxTCMSPageContentPageName.ContextBrowserButton = CMDK2CTXCMSPageContentPageName;

            SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTSharePointPageLayout, true, false, false, true, types);
            // Read-only, so the layout can only be set through the browser dialog and never typed
            // in.
            K2TxTSharePointPageLayout.IsReadOnly = true;
        }

        /// <summary>
        /// The selected layout is copied only when a dialog exists, its layout has a non-empty Name
        /// and Title, and the last dialog closed with OK. The page name is always written back.
        /// Always returns true.
        /// </summary>
        private bool Save()
        {
            if (_sharePointBrowserWindow != null && _sharePointBrowserWindow.SelectedPageLayout != null)
            {
                if (_sharePointBrowserWindow.SelectedPageLayout.Name != null && _sharePointBrowserWindow.SelectedPageLayout.Title != null)
                {
                    if (_sharePointBrowserWindow.SelectedPageLayout.Name.Length > 0 && _sharePointBrowserWindow.SelectedPageLayout.Title.Length > 0)
                    {
                        if (_bWindowOK)
                        {
                            // The title comes from the layout textbox's field, while the name and
                            // preview URL come from the dialog's selection.
                            EventItem.PublishingPage.PageLayout.Title = K2TxTSharePointPageLayout.K2Field;
                            EventItem.PublishingPage.PageLayout.PageLayout = _sharePointBrowserWindow.SelectedPageLayout.Name;
                            EventItem.PublishingPage.PageLayout.PreviewImageUrl = _sharePointBrowserWindow.SelectedPageLayout.PreviewImageUrl;
                        }
                    }
                }
            }
            EventItem.PublishingPage.SharePointPage = K2TxTCMSPageContentPageName.K2Field;
            return true;
        }

        #endregion Methods
    }
}
