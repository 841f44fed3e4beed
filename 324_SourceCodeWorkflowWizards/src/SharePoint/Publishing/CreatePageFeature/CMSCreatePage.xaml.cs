/*
 * Wizard page where the user sets the name, title, description and layout of a SharePoint
 * publishing page. The four text boxes are bound to fields of the event item's PublishingPage and
 * written back to it on deactivation and after validation passes. The layout can only be picked
 * through a browse button. That button first checks the SharePoint site and reads its moderation
 * library over a web service, retrying after credential prompts. It then opens a page-layout
 * browser dialog and shows the chosen layout's preview image, which is downloaded with the current
 * user's default credentials.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SourceCode.Framework;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.Validation;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Wizards;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using Label=System.Windows.Controls.Label;
using DialogResult=System.Windows.Forms.DialogResult;
using System.Windows;

#region SourceCode.Workflow.Wizards.SharePoint.Publishing.CreatePageFeature

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CreatePageFeature
{
    public partial class CMSCreatePage
    {
        #region Fields (7) 

        /// <summary>
        /// Created lazily by the ResourceManager property and disposed in Dispose.
        /// </summary>
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private SourceCode.Framework.IModalWindow _modalWindow;
        /// <summary>
        /// Save copies layout name, preview URL and server-relative URL from this object in Create
        /// mode, but only when it is non-null.
        /// </summary>
        private K2SPPageLayout _k2SPPageLayout;
        /// <summary>
        /// Kept after its dialog closes, so that Save can still read SelectedPageLayout. Each
        /// browse click replaces it with a new window.
        /// </summary>
        private DialogWindow _sharePointBrowserWindow;
        /// <summary>
        /// Set by the MyOK and MyCancel handlers while the browser dialog is open. Save only takes
        /// the browser's selection when this is true.
        /// </summary>
        private bool _bWindowOK;
        /// <summary>
        /// Created on first read of SharePointValidation, and only once WizardHost has been set.
        /// </summary>
        private SharePointValidation _sharePointValidation;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="CMSCreatePage"/> class.
        /// </summary>
        /// <param name="dataObj">The data obj.</param>
        public CMSCreatePage(PersistableContainerObject dataObj)
            : base(dataObj)
        {
            // The Loaded handler is removed again in Dispose.
            InitializeComponent();
            Loaded += CMSCreatePage_Loaded;
        }

        #endregion Constructors 

        #region Properties (6) 

        /// <summary>
        /// Gets the event item.
        /// </summary>
        /// <value>The event item.</value>
        private PublishingServerEventItem EventItem
        {
            // Assumes DataObject is a PublishingServerEvent whose EventItem is a
            // PublishingServerEventItem. If either cast fails, `as` yields null and the member
            // access throws.
            get { return (((DataObject as PublishingServerEvent).EventItem as PublishingServerEventItem)); }
        }

        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        /// <value>The host.</value>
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

        /// <summary>
        /// Gets the wizard definition.
        /// </summary>
        /// <value>The wizard definition.</value>
        public new PublishingServerEventWizardDefinition WizardDefinition
        {
            get
            {
                // Declared with `new`, so it hides the base WizardDefinition only when the page is
                // accessed through this type.
                return ((DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition);
            }
        }

        /// <summary>
        /// Gets the share point validation.
        /// </summary>
        /// <value>The share point validation.</value>
        public SharePointValidation SharePointValidation
        {
            get
            {
                // Until WizardHost is assigned, this getter returns whatever the field holds,
                // which is null unless the setter was used. Once an instance exists it is reused,
                // even if WizardHost changes later.
                if ((WizardHost!=null) && (_sharePointValidation == null))
                {
                    _sharePointValidation = new SharePointValidation(WizardHost, EventItem,
                                                                     EventItem.CredentialCache);
                }
                return _sharePointValidation;
            }
            set
            {
                _sharePointValidation = value;
            }
        }

        /// <summary>
        /// Gets the ResourceManager.
        /// </summary>
        /// <value></value>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // The string is the manifest base name of the publishing resources, so it must
                    // match the embedded resource name.
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// Gets the CultureInfo.
        /// </summary>
        /// <value></value>
        public CultureInfo CultureInfo
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        #endregion Properties 

        #region Methods (24) 

        /// <summary>
        /// OnInitialized event.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// OnActivate event.
        /// </summary>
        protected override bool OnActivate()
        {
            // Rebinding each time the page becomes active keeps the text boxes pointed at the
            // event item's current fields.
            LoadData();
            return (base.OnActivate());
        }

        /// <summary>
        /// OnDeactivate event.
        /// </summary>
        protected override bool OnDeactivate()
        {
            // Leaving the page always writes the controls back to the event item, whether or not
            // validation ran.
            Save();
            return (base.OnDeactivate());
        }

        /// <summary>
        /// OnValidate event.
        /// </summary>
        protected override bool OnValidate()
        {
            // Messages are looked up in the current UI culture before any check runs, even though
            // at most one is shown.
            string pageTitleMessage = ResourceManager.GetString("errorInvalidPublishingSharePointPageTitle", CultureInfo);
            string pageDescriptionMessage = ResourceManager.GetString("errorInvalidPublishingSharePointPageDescription", CultureInfo);
            string pageLayoutMessage = ResourceManager.GetString("errorInvalidPublishingSharePointPageLayout", CultureInfo);
            
            // Only ASPX is accepted as the page name's file type.
            StandardValidation.MimeType[] mimeTypeCollection = new StandardValidation.MimeType[] { StandardValidation.MimeType.ASPX };
            
            // The page name is checked only when its field holds a value-type part. Other part
            // kinds skip the list-item check entirely.
            if (SharePointValidation.IsValueTypePartField(K2TxTCMSPageName.K2Field) == true)
            {
                if (IsValidSharePointListItem(false, mimeTypeCollection) == false)
                {
                    ShowK2Error(K2TxTCMSPageName, SPSharedResources.errorInvalidPageName);
                    return false;
                }
                else
                {
                    HideK2Error(K2TxTCMSPageName);
                }
            }
            
            // Checks run in order and return on the first failure, so fields after the failing one
            // keep whatever error state they had. The title is rejected when
            // K2Regex.CheckForExpression returns true for its design-time text.
            if ((K2TxTCMSPageTitle.IsEmpty == false) && (K2TxTCMSPageTitle.DesignTimeValue.Length > 0))
            {
                if (K2Regex.CheckForExpression(K2TxTCMSPageTitle.DesignTimeValue))
                {
                    ShowK2Error(K2TxTCMSPageTitle, pageTitleMessage);
                    return false;
                }
            }
            else
            {
                HideK2Error(K2TxTCMSPageTitle);
            }

            // Same rule as the title: non-empty text for which CheckForExpression returns true
            // fails validation.
            if ((K2TxTCMSPageDescription.IsEmpty == false) && (K2TxTCMSPageDescription.DesignTimeValue.Length > 0))
            {
                if (K2Regex.CheckForExpression(K2TxTCMSPageDescription.DesignTimeValue))
                {
                    ShowK2Error(K2TxTCMSPageDescription, pageDescriptionMessage);
                    return false;
                }
            }
            else
            {
                HideK2Error(K2TxTCMSPageDescription);
            }

            // Unlike title and description, the layout is required: an empty field fails here, as
            // does a design-time value for which StandardValidation.EvaluateExpression returns
            // true.
            if ((StandardValidation.EvaluateExpression(K2TxTSharePointPageLayout.DesignTimeValue)) || (K2TxTSharePointPageLayout.IsEmpty))
            {
                ShowK2Error(K2TxTSharePointPageLayout, pageLayoutMessage);
                return false;
            }
            else
            {
                HideK2Error(K2TxTSharePointPageLayout);
            }

            // Reached only when every field passed, so a valid page is persisted before the base
            // validation runs.
            Save();
            
            return (base.OnValidate());
        }

        /// <summary>
        /// OnGetInfoTipText event.
        /// </summary>
        /// <returns>System.String.</returns>
        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        /// <summary>
        /// Processes will be done after the PluginContext is set.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            InitializePage();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">Boolean. True releases both managed and unmanaged resources; False releases only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Owned helpers, the browser window and the four text boxes are disposed only on an
            // explicit dispose. Event handlers are detached first so the window no longer calls
            // back into this page.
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
                    ((IDisposable)_modalWindow).Dispose();
                    _modalWindow = null;
                }

                if (_sharePointBrowserWindow != null)
                {
                    _sharePointBrowserWindow.OKClicked -= MyOK;
                    _sharePointBrowserWindow.CancelClicked -= MyCancel;
                    _sharePointBrowserWindow.Dispose();
                    _sharePointBrowserWindow = null;
                }

                if(K2TxTCMSPageDescription != null)
                {
                    K2TxTCMSPageDescription.Dispose();
                    K2TxTCMSPageDescription = null;
                }

                if (K2TxTCMSPageName != null)
                {
                    K2TxTCMSPageName.Dispose();
                    K2TxTCMSPageName = null;
                }

                if (K2TxTCMSPageTitle != null)
                {
                    K2TxTCMSPageTitle.Dispose();
                    K2TxTCMSPageTitle = null;
                }

                if (K2TxTSharePointPageLayout != null)
                {
                    K2TxTSharePointPageLayout.Dispose();
                    K2TxTSharePointPageLayout = null;
                }

                Loaded -= CMSCreatePage_Loaded;
            }
            // These references are cleared on both the disposing and finalizer paths.
            _wizardHostService = null;
            _resourceManager = null;
            _k2SPPageLayout = null;
            txbCMSUpdatePagePreviewGroup = null;
            _sharePointValidation = null;

            base.Dispose(disposing);
        }

        private void CMSCreatePage_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        public void MyCancel(object sender, EventArgs e)
        {
            // Raised by the browser dialog's Cancel button. This leaves Save and the preview
            // ignoring the dialog's selection.
            _bWindowOK = false;
        }

        public void MyOK(object sender, EventArgs e)
        {
            // Raised by the browser dialog's OK button before ShowDialog returns, which lets
            // ReadSharePointPageLayout show the preview.
            _bWindowOK = true;
        }

        /// <summary>
        /// Handles the Click event of the CMDReadSharePointPageLayout control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CMDReadSharePointPageLayout_Click(object sender, RoutedEventArgs e)
        {
            // The site is required here, so an empty or unresolved site stops the browse with the
            // validator's message on the layout field.
            bool blRet = IsValidSharePointSite(true);
            if(blRet == false)
            {
                ShowK2Error(K2TxTSharePointPageLayout,SharePointValidation.ErrorMessage);
                return;
            }

            // The layout browser opens only if the moderation library could be read. That read
            // also stores the library's title in the folder parts. GetSharePointSite resolves the
            // site from the publishing server's site and the wizard's site field.
            if (ReadModerationLibrary(SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue) == true)
            {
                ReadSharePointPageLayout(SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite));
            }
        }

        /// <summary>
        /// Determines whether valid CALRELIO SharePoint site is the specified required.
        /// </summary>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns>
        /// 	<c>true</c> if [is valid share point site] [the specified required]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValidSharePointSite(bool required)
        {
            // A local copy is passed by ref so the validator can replace it. The definition is
            // updated only when the result is OK, so a cancelled prompt leaves it unchanged.
            K2Field sharePointSite = WizardDefinition.SharePointSite;
            bool isValidSite = false;

            // Any result other than OK, such as Cancel, yields false.
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, ref sharePointSite, required) == SourceCode.Framework.ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = sharePointSite;
                isValidSite = true;
            }

            return isValidSite;
        }

        /// <summary>
        /// Determines whether [is valid share point list item] [the specified required].
        /// </summary>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <param name="MimeTypeCollection">The MIME type collection.</param>
        /// <returns>
        /// 	<c>true</c> if [is valid share point list item] [the specified required]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValidSharePointListItem(bool required, StandardValidation.MimeType[] MimeTypeCollection)
        {
            // The validator evaluates the page-name text box itself against the allowed MIME
            // types.
            return SharePointValidation.EvaluateDesignTimeSharePointListItem(K2TxTCMSPageName, required, MimeTypeCollection);
        }

        /// <summary>
        /// Creates a credential cache holding the default credentials for the given URL.
        /// </summary>
        /// <returns>CredentialCache</returns>
        public static CredentialCache CreateCredential(string Url)
        {
            NetworkCredential userCredential;

            CredentialCache credentialCache = new CredentialCache();

            Uri targetUri = new Uri(Url);

            userCredential = CredentialCache.DefaultCredentials.GetCredential(targetUri, "Negotiate");
            credentialCache.Add(targetUri, "Negotiate", userCredential);

            userCredential = CredentialCache.DefaultCredentials.GetCredential(targetUri, "NTLM");
            credentialCache.Add(targetUri, "NTLM", userCredential);

            return (credentialCache);
        }

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Reads the moderation library.
        /// </summary>
        /// <param name="Uri">The URI.</param>
        /// <returns></returns>
        private bool ReadModerationLibrary(string Uri)
        {
            K2SPPublishingService service = null;
            try
            {
                // Created once outside the retry loop, so every attempt reuses the same proxy and
                // its credentials. The finally block disposes it.
                service = new K2SPPublishingService();
                DialogResult userInput = DialogResult.Cancel;
                WebServices authenticationManager = new WebServices();
                // The call is retried for as long as the credentials prompt returns OK. A Cancel
                // shows the error and returns false.
                do
                {
                    try
                    {
                        // The web service endpoint is formed from the formatted site URI plus the
                        // relative .asmx path. The raw Uri string is still what GetModerationList2
                        // receives.
                        K2Uri targetUri = new K2Uri(Uri);
                        authenticationManager.SetProperties(service, targetUri.FormatURI(true), "_vti_bin/K2SPPublishingService.asmx", EventItem.CredentialCache, false, DesignHelper.GetSmartObjectServerConnectionString());
                        // A null result means the site has no usable moderation list. This is
                        // treated as an invalid site and gets no credential retry.
                        K2SPList K2PPsRet = service.GetModerationList2(Uri, false, false, false);
                        if (K2PPsRet != null)
                        {
                            // The folder ends up holding exactly one value part with the list
                            // title, replacing whatever was there.
                            EventItem.PublishingPage.PublishingServer.SharePointFolder.Parts.Clear();
                            EventItem.PublishingPage.PublishingServer.SharePointFolder.Parts.Add(new ValueTypePart(K2PPsRet.Title));
                            break; //jump out from the loop
                        }
                        else
                        {
                            ShowK2Error(K2TxTSharePointPageLayout, SPSharedResources.errorInvalidSite);
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        //prompt if we need credentials
                        userInput = EventAssist.GetCorrectCredentials(service.Url, EventItem.CredentialCache, ex.Message, false);
                        // The credential prompt is shown with the service URL and the exception
                        // text. Only OK leads to another attempt, so the loop ends either on
                        // success or on this return.
                        if (userInput != DialogResult.OK)
                        {
                            ShowK2Error(K2TxTSharePointPageLayout, SPSharedResources.errorInvalidSite);
                            return false;
                        }
                    }
                } while (userInput == DialogResult.OK);
            }
            catch
            {
                // Catches failures outside the inner try, such as the service constructor or the
                // credential prompt itself throwing.
                ShowK2Error(K2TxTSharePointPageLayout, SPSharedResources.errorInvalidSite);
                return false;
            }
            finally
            {
                // Disposal runs on every exit path, including the early returns inside the loop.
                if (service != null)
                    service.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Reads the share point page layout.
        /// </summary>
        /// <param name="sharePointSite">The share point site.</param>
        private void ReadSharePointPageLayout(K2Field sharePointSite)
        {
            try
            {
                // Reset before showing the dialog so a flag from an earlier browse cannot mark
                // this one as OK.
                _bWindowOK = false;
                
                // A new dialog replaces any previous one in the field. Save then reads the latest
                // dialog's selection.
                _sharePointBrowserWindow = new DialogWindow(WizardHost);
                _sharePointBrowserWindow.Type = BrowserType.PageLayouts;
                _sharePointBrowserWindow.SiteURL = sharePointSite;
                _sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
                // The layout text box is handed to the dialog as its result field. This is the
                // only path to a value, since InitializeK2 makes the box read-only.
                _sharePointBrowserWindow.ResultField = K2TxTSharePointPageLayout;

                // These handlers must be attached before ShowDialog, because the flag they set is
                // read as soon as the dialog returns.
                _sharePointBrowserWindow.OKClicked += MyOK;
                _sharePointBrowserWindow.CancelClicked += MyCancel;
                _sharePointBrowserWindow.ReturnSelectedObject = true;

                // Modal: execution waits here until the dialog closes.
                _sharePointBrowserWindow.ShowDialog();

                // SelectedPageLayout is assumed non-null after OK. Any exception from it or from
                // the preview is caught below and shown as a layout error.
                if (_bWindowOK == true)
                {
                    SharePointContentTypePreview(_sharePointBrowserWindow.SelectedPageLayout.PreviewImageUrl);
                }

            }
            catch
            {
                // Any failure while building or showing the browser ends up as the generic
                // invalid-layout message on the layout field.
                ShowK2Error(K2TxTSharePointPageLayout, ResourceManager.GetString("errorInvalidPublishingSharePointPageLayout", CultureInfo));
            }
        }

        private void SharePointContentTypePreview(string PreviewImageUrl)
        {
            // A null or empty URL takes the else branch, which shows the embedded No_Preview image
            // instead of downloading.
            if ((PreviewImageUrl != null) && (PreviewImageUrl.Length > 0))
            {
                BitmapImage objectRender = null;
                Image mgPreviewImage = null;
                HttpWebRequest request = null;
                HttpWebResponse response = null;

                try
                {
                    // A temporary Image is built around the bitmap, but only its Source is copied
                    // to IMgPreview. The layout properties set on it below do not reach the
                    // visible control.
                    objectRender = new BitmapImage();
                    mgPreviewImage = new Image();

                    // The validation callback is added here and removed in the finally block, so it
                    // does not stay on the process-wide ServicePointManager when the request throws.
                    ServicePointManager.ServerCertificateValidationCallback += WizardHelper.ValidateServerCertificate;

                    // WebRequest.Create returns an HttpWebRequest only for http and https URLs.
                    // Other schemes make this cast throw, which the empty catch swallows.
                    request = (HttpWebRequest)WebRequest.Create(PreviewImageUrl);
                    request.Credentials = CreateCredential(PreviewImageUrl);
                    
                    // In case of secure connection, we need to prepare a certificate for the communication
                    var proxyCertification = new ProxyCertification(DesignHelper.GetSmartObjectServerConnectionString());
                    // Certificate setup for SSL is tied to the SmartObject server connection
                    // string.
                    proxyCertification.GetCertificateForSsl(request);
                    
                    // Any network, authentication or decoding failure from here on is swallowed,
                    // leaving the previous preview image in place.
                    response = (HttpWebResponse)request.GetResponse();

                    // StreamSource must be set between BeginInit and EndInit. The bitmap reads the
                    // whole response stream at EndInit, so the response is closed below.
                    objectRender.BeginInit();
                    // OnLoad makes the bitmap copy all pixel data during EndInit, which is why
                    // closing the response in finally does not break the image.
                    objectRender.CacheOption = BitmapCacheOption.OnLoad;
                    objectRender.StreamSource = response.GetResponseStream();
                    objectRender.EndInit();

                    // BitmapImage.EndInit is a well-known WPF requirement to finish before the
                    // image is used as a Source.
                    mgPreviewImage.Source = objectRender;
                    mgPreviewImage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    mgPreviewImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    mgPreviewImage.Visibility = System.Windows.Visibility.Visible;
                    mgPreviewImage.Margin = new System.Windows.Thickness(5, 5, 5, 5);
                    mgPreviewImage.RenderSize = new System.Windows.Size(100, 100);
                    mgPreviewImage.Stretch = System.Windows.Media.Stretch.Uniform;
                    mgPreviewImage.StretchDirection = System.Windows.Controls.StretchDirection.Both;
                        
                    // Only this assignment changes what the page shows.
                    IMgPreview.Source = mgPreviewImage.Source;
                }
                catch (Exception)
                {
                }
                finally
                {
                    ServicePointManager.ServerCertificateValidationCallback -= WizardHelper.ValidateServerCertificate;
                    request = null;
                    if (response != null)
                        response.Close();
                    response = null;
                    mgPreviewImage = null;
                    objectRender = null;
                }
            }
            else
            {
                try
                {
                    // The embedded PNG is converted to a WPF bitmap. Any failure is ignored and
                    // leaves the preview unchanged.
                    IMgPreview.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(Publishing.Resources.Resources.No_Preview, System.Drawing.Imaging.ImageFormat.Png);
                    IMgPreview.RenderSize = new System.Windows.Size(100,100);
                    IMgPreview.Stretch = System.Windows.Media.Stretch.Uniform;
                    IMgPreview.StretchDirection = System.Windows.Controls.StretchDirection.Both;
                }
                catch
                {
                }
            }
        }

        private void InitializePage()
        {
            // Runs once, when the plugin context is set. From then on the page depends on Wizard
            // and WizardHost being available.
            PageHelpIndex = "20012";

            // Binding happens before the text boxes get their context services and properties, and
            // resources are applied last.
            LoadData();
            InitializeK2();
            InitializeResources();
        }

        private void Bind()
        {
            // Each text box is pointed at the event item's own field objects. Save later assigns
            // the boxes' fields back to the same properties.
            K2TxTCMSPageName.K2Field = EventItem.PublishingPage.SharePointPage;
            K2TxTCMSPageTitle.K2Field = EventItem.PublishingPage.Title;
            K2TxTCMSPageDescription.K2Field = EventItem.PublishingPage.Description;
            // The layout box shows the layout's Title field, while the layout name and URLs are
            // kept only on the event item.
            K2TxTSharePointPageLayout.K2Field = EventItem.PublishingPage.PageLayout.Title;
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            Bind();

            // Only a non-empty stored URL triggers a download. A null or empty URL leaves the
            // preview as it is, rather than showing the No_Preview image.
            if ((EventItem.PublishingPage.PageLayout.PreviewImageUrl!=null) && (EventItem.PublishingPage.PageLayout.PreviewImageUrl.Length) > 0)
            {
                SharePointContentTypePreview(EventItem.PublishingPage.PageLayout.PreviewImageUrl);
            }
        }

        /// <summary>
        /// Initializes the CALRELIO.
        /// </summary>
        private void InitializeK2()
        {
            // Restricts the layout box to value-type parts, matching the read-only, dialog-filled
            // nature of that field.
            Type[] valueTypePart = new Type[] { typeof(ValueTypePart) };

            // The three editable boxes get the wizard's context service and their own
            // context-browser buttons. The page name also gets the extra flags passed in the
            // four-flag overload.
            Shared.AddContextService(K2TxTCMSPageName, base.Wizard);
            Shared.SetK2TextboxProperties(K2TxTCMSPageName, true, true, true, false);
            K2TxTCMSPageName.ContextBrowserButton = CMDK2CTXCMSPageName;

            Shared.AddContextService(K2TxTCMSPageTitle, base.Wizard);
            Shared.SetK2TextboxProperties(K2TxTCMSPageTitle, false);
            K2TxTCMSPageTitle.ContextBrowserButton = CMDK2CTXCMSPageTitle;

            Shared.AddContextService(K2TxTCMSPageDescription, base.Wizard);
            Shared.SetK2TextboxProperties(K2TxTCMSPageDescription, false);
            K2TxTCMSPageDescription.ContextBrowserButton = CMDK2CTXCMSPageDescription;

            // The layout box gets no context service or browser button, so context values cannot
            // be dropped into it.
            Shared.SetK2TextboxProperties(K2TxTSharePointPageLayout, true, false, false, true, valueTypePart);            
            // Read-only means the layout is set only through the browse dialog's ResultField.
            K2TxTSharePointPageLayout.IsReadOnly = true;
        }

        /// <summary>
        /// Initializes the wizard mode.
        /// </summary>
        private void InitializeWizardMode()
        {
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <returns></returns>
        private bool Save()
        {
            // The browser selection is taken only if the last dialog closed with OK and its
            // selected layout has a non-empty name and title. A cancelled or empty selection keeps
            // the stored layout details.
            if( 
                    (_sharePointBrowserWindow != null) && (_sharePointBrowserWindow.SelectedPageLayout != null) && 
                    (_sharePointBrowserWindow.SelectedPageLayout.Name != null) && (_sharePointBrowserWindow.SelectedPageLayout.Title != null) &&
                    (_sharePointBrowserWindow.SelectedPageLayout.Name.Length > 0) && (_sharePointBrowserWindow.SelectedPageLayout.Title.Length > 0) &&
                    (_bWindowOK == true)
              )
            {
                EventItem.PublishingPage.PageLayout.Title = K2TxTSharePointPageLayout.K2Field;
                EventItem.PublishingPage.PageLayout.PageLayout = _sharePointBrowserWindow.SelectedPageLayout.Name;
                EventItem.PublishingPage.PageLayout.PreviewImageUrl = _sharePointBrowserWindow.SelectedPageLayout.PreviewImageUrl;
                EventItem.PublishingPage.PageLayout.ServerRelativeUrl = _sharePointBrowserWindow.SelectedPageLayout.ServerRelativeUrl;
            }

            // In Create mode a non-null _k2SPPageLayout is applied after the browser selection, so
            // its name and URLs win when both are present.
            if (Wizard.WizardMode == WizardModes.Create)
            {
                if (_k2SPPageLayout != null)
                {
                    EventItem.PublishingPage.PageLayout.Title = K2TxTSharePointPageLayout.K2Field;
                    EventItem.PublishingPage.PageLayout.PageLayout = _k2SPPageLayout.Name;
                    EventItem.PublishingPage.PageLayout.PreviewImageUrl = _k2SPPageLayout.PreviewImageUrl;
                    EventItem.PublishingPage.PageLayout.ServerRelativeUrl = _k2SPPageLayout.ServerRelativeUrl;
                }
            }

            // The text fields are copied back unconditionally, so an invalid value typed by the
            // user is still saved on deactivation.
            EventItem.PublishingPage.SharePointPage = K2TxTCMSPageName.K2Field;
            EventItem.PublishingPage.Title = K2TxTCMSPageTitle.K2Field;
            EventItem.PublishingPage.Description = K2TxTCMSPageDescription.K2Field;
            // The layout title is written again from the text box regardless of which branch above
            // ran.
            EventItem.PublishingPage.PageLayout.Title = K2TxTSharePointPageLayout.K2Field;

            // Every path returns true. Callers cannot detect a failed save from this result.
            return (true);
        }

        #endregion Methods 

    }
}

#endregion SourceCode.Workflow.Wizards.SharePoint.Publishing.CreatePageFeature
