/*
 * Lets the user pick where a publishing page converter reads its source from: a SharePoint site,
 * the site's moderation document library, an optional folder and a list item. Each time the page
 * is activated, four K2 text boxes are bound to fields on the event item's converter. Deactivating
 * or validating the page writes those fields back. Validation checks the site first, then looks up
 * and fills in the moderation list, then checks the folder and the list item. Buttons resolve the
 * list, browse for a folder, or test the site connection. The site and list fields on the wizard
 * definition are updated only when a SharePointValidation dialog or check ends with OK.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CreatePageFromConverterFeature
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;

    using System.Globalization;
    using System.Resources;

    using SourceCode.Framework;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.SharePoint.Publishing;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Localization;

    using SourceCode.Workflow.Wizards.Validation;
    using SourceCode.Workflow.Wizards.SharePoint.Browser;
    
    using SourceCode.SharePoint.WebServices;
    
    using SourceCode.Workflow.Wizards.SharePoint.Common;

    using SourceCode.Workflow.Authoring;
	using System.Windows.Controls.Primitives;

    public partial class SharePointConverterSource : WizardPage
    {
        #region Declarations and Constants

        /// <summary>
        /// Holds the converter proxy reference; within this page the backing field is only cleared
        /// in Dispose.
        /// </summary>
        public SourceCode.SharePoint.WebServices.K2SPDocumentConverter K2SPDocumentConverter
        {
            get { return _k2SPDocumentConverter; }
            set { _k2SPDocumentConverter = value; }
        }
        private K2SPDocumentConverter _k2SPDocumentConverter;

        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private IModalWindow _modalWindow;
        /// <summary>
        /// Folder browser created by ReadSharePointFolder; its OK and Cancel handlers are detached
        /// in Dispose before it is disposed.
        /// </summary>
        private DialogWindow _sharePointBrowserWindow;
        private SharePointValidation _sharePointValidation;
        
        private string _sharePointSite = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// The data object should be a PublishingServerEvent, because EventItem and
        /// WizardDefinition cast DataObject to that type with "as" and then dereference the result.
        /// </summary>
        public SharePointConverterSource(PersistableContainerObject dataObj)
            : base(dataObj)
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(SharePointConverterSource_Loaded);
        }

        #endregion

        #region Public Properties

        public IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        /// <summary>
        /// A DataObject of any other type makes this cast null, so reading EventItem then throws a
        /// NullReferenceException.
        /// </summary>
        PublishingServerEventItem EventItem
        {
            get { return (this.DataObject as PublishingServerEvent).EventItem; }
        }

        /// <summary>
        /// Returns null when the event's wizard definition is not a
        /// PublishingServerEventWizardDefinition.
        /// </summary>
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            get { return (this.DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition; }
        }

        public SharePointValidation SharePointValidation
        {
            get
            {
                // Created lazily, and only once WizardHost has been assigned; until then the
                // getter returns null unless a value was set directly. The instance is cached, so
                // it keeps the host, event item and credential cache it was first built with.
                if ((WizardHost != null) && (_sharePointValidation == null))
                {
                    _sharePointValidation = new SharePointValidation
                    (
                        WizardHost
                        , EventItem
                        , EventItem.CredentialCache
                    );
                }
                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }

        public ResManager ResourceManager
        {
            get
            {
                // Built on first use from the publishing resources base name and then shared by
                // validation, the info tip and InitializeResources; Dispose releases it.
                if (_resourceManager == null)
                    _resourceManager = new ResManager
                    (
                        "SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources"
                    );
                return _resourceManager;
            }
        }

        public CultureInfo CultureInfo
        {
            get
            {
                // Read on every call, so resource lookups follow any change to the current UI
                // culture.
                return CultureInfo.CurrentUICulture;
            }
        }

        #endregion

        #region Protected methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        protected override bool OnActivate()
        {
            // Rebinds the text boxes from the event item every time the page is shown, so the
            // boxes show the converter's current fields.
            this.LoadData();
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Writes the text box fields to the event item when the page is left, whether or not
            // OnValidate has run.
            this.Save();
            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            String ErrorInvalidField = ResourceManager.GetString
            (
                "errorPublishingSharePointPageConverter"
                , this.CultureInfo
            	);



            //Document Unit
            //1 - Validate Site and store
            if (this.IsValidSharePointSite(false) == false)
            {
                base.ShowK2Error(K2TxTSharePointSite, SPSharedResources.errorInvalidSite);
                return false;
            }
            // The steps run in order and stop at the first failure; the list lookup below depends
            // on the site that was just resolved.
            base.HideK2Error(K2TxTSharePointSite);
            //2 - Validate List
            ReadModerationList(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);
            // ReadModerationList has just replaced the list box with the site's moderation list
            // title, so the list check with required true runs on that value. A failure is
            // reported on the site box because the list comes from the site.
            if (this.IsValidSharePointList(true) == false)
            {
                base.ShowK2Error(K2TxTSharePointSite, ResourceManager.GetString("errorPublishingModerationSite", this.CultureInfo));
                return false;
            }
            base.HideK2Error(K2TxTSharePointSite);
            //3 - Validate Folder
            if (!K2TxTSharePointFolder.IsEmpty)
            {
                // The folder is optional and is checked only when its box holds something.
                if (this.IsValidSharePointFolder() == false)
                {
                    base.ShowK2Error(K2TxTSharePointFolder, SharePointValidation.ErrorMessage);
                    return false;
                }
                base.HideK2Error(K2TxTSharePointFolder);
            }
            // A single ANY entry, so the list item check accepts any MIME type.
            StandardValidation.MimeType[] MimeTypeCollection = {
                                                                   StandardValidation.MimeType.ANY
                                                               };
            // The list item is checked only when IsValueTypePartField returns true for its field;
            // otherwise this step is skipped.
            if (SharePointValidation.IsValueTypePartField(K2TxTSharePointListItem.K2Field))
            {
                if (this.IsValidSharePointListItem(true, MimeTypeCollection) == false)
                {
                    base.ShowK2Error(K2TxTSharePointListItem, ResourceManager.GetString("errorInvalidConverterSourceName", this.CultureInfo));
                    return false;
                }
                base.HideK2Error(K2TxTSharePointListItem);
            }

            // Saving before base.OnValidate leaves the event item holding the fields that just
            // passed validation.
            this.Save();
            return base.OnValidate();
        }

        /// <summary>
        /// Gets InfoTip texts
        /// </summary>
        /// <returns></returns>
        protected internal virtual String OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
        }

        protected override void OnSetPluginContext()
        {
            // InitializePage runs only after the base has set the plug-in context, because
            // InitializeK2 passes base.Wizard to the context services.
            base.OnSetPluginContext();
            this.InitializePage();
        }
        /// <summary>
        /// Cleans up any resources being held.
        /// </summary>
        /// <param name="disposing">Flags whether method is managed to unmanaged code call.</param>
        protected override void Dispose(Boolean disposing)
        {
            // Managed objects and the four text boxes are disposed and set to null only when
            // disposing is true.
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
                    // The handlers are removed before disposal so the browser window keeps no
                    // reference back to this page.
                    _sharePointBrowserWindow.OKClicked -= MyOK;
                    _sharePointBrowserWindow.CancelClicked -= MyCancel;
                    _sharePointBrowserWindow.Dispose();
                    _sharePointBrowserWindow = null;
                }

                if (K2TxTSharePointSite != null)
                {
                    K2TxTSharePointSite.Dispose();
                    K2TxTSharePointSite = null;
                }
                if (K2TxTSharePointList != null)
                {
                    K2TxTSharePointList.Dispose();
                    K2TxTSharePointList = null;
                }
                if (K2TxTSharePointFolder != null)
                {
                    K2TxTSharePointFolder.Dispose();
                    K2TxTSharePointFolder = null;
                }
                if (K2TxTSharePointListItem != null)
                {
                    K2TxTSharePointListItem.Dispose();
                    K2TxTSharePointListItem = null;
                }

                Loaded -= SharePointConverterSource_Loaded;
            }

            // These references are cleared on both the disposing and the non-disposing path.
            _wizardHostService = null;
            _resourceManager = null;
            _k2SPDocumentConverter = null;
            TxTDesignTimeValues = null;
            _sharePointValidation = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Events

        private void SharePointConverterSource_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void MyCancel(object sender, EventArgs e)
        {
        }

        public void MyOK(object sender, EventArgs e)
        {
            // After an OK in the folder browser, recomputes whether the design-time values link is
            // shown.
            EvaluateDesignTimeLink();
        }

        public void CMDResolvePublishingModerationList_Click(object sender, RoutedEventArgs e)
        {
            // Here required is true, so an empty site fails, and the validator's own message is
            // shown. On success the list box is filled with the site's moderation list title.
            Boolean validStr = IsValidSharePointSite(true);
            if (validStr == false)
            {
                base.ShowK2Error(K2TxTSharePointSite, SharePointValidation.ErrorMessage);
                return;
            }
            ReadModerationList(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);
        }

        private void CMDReadSharePointFolder_Click(object sender, RoutedEventArgs e)
        {
            // Resolves the moderation list first so that the browser's ParentValue, which is read
            // from the list box, matches the current site.
            Boolean validStr = IsValidSharePointSite(true);
            if (validStr == false)
            {
                base.ShowK2Error(K2TxTSharePointSite, SharePointValidation.ErrorMessage);
                return;
            }
            ReadModerationList(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);
            ReadSharePointFolder(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite)); 
        }

        /// <summary>
        /// If the list field has parts, the list (and site) editor opens; otherwise, if the site
        /// field has parts, only the site editor opens. The results are stored on the wizard
        /// definition only when the result is OK. When neither field has parts the result stays OK,
        /// and the unchanged fields are assigned back.
        /// </summary>
        private void TxTDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
        {
            K2Field SharePointSite = this.WizardDefinition.SharePointSite;
            K2Field SharePointList = this.WizardDefinition.SharePointList;
            ModalWindowButtonTypes ModalWindowButtonTypes = ModalWindowButtonTypes.OK;

            if (SharePointList.Parts.Count != 0)
                ModalWindowButtonTypes = SharePointValidation.EditSharePointList
                (
                    K2TxTSharePointSite
                    , ref SharePointSite
                    , K2TxTSharePointList
                    , ref SharePointList
                    , SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.Lists
                );
            else if (SharePointSite.Parts.Count != 0)
                ModalWindowButtonTypes = SharePointValidation.EditSharePointSite
                (
                    K2TxTSharePointSite
                    , ref SharePointSite
                );

           
            if (ModalWindowButtonTypes == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = SharePointSite;
                this.WizardDefinition.SharePointList = SharePointList;
            }
           

        }

        private void CMDSharePointSiteTest_Click(object sender, RoutedEventArgs e)
        {
            // Uses the page's own wizard when there is one; otherwise the host's current wizard
            // cast to PropertyWizard, which is null if it is another type.
            if (base.Wizard != null)
            {
                WizardHelper.TestConnection(base.Wizard,
                                            this.K2TxTSharePointSite.DesignTimeValue, 
                                            this.EventItem.CredentialCache
                                           );
            }
            else
            {
                WizardHelper.TestConnection(WizardHost.CurrentWizard as PropertyWizard,
                                            this.K2TxTSharePointSite.DesignTimeValue, 
                                            this.EventItem.CredentialCache
                                           );
            }
        }

        #endregion
 
        #region Private methods

        private Boolean IsValidSharePointSite(Boolean required)
        {   
            // The field is passed by ref so the validator can replace it. The wizard definition
            // takes the new value only when the result is OK.
            K2Field SharePointSite = WizardDefinition.SharePointSite;
            Boolean IsValidSharePoint = false;

            if (SharePointValidation.EvaluateDesignTimeSharePointSite
                (
                    K2TxTSharePointSite
                    , ref SharePointSite
                    , required
                )
                == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = SharePointSite;
                IsValidSharePoint = true;
            }
            return IsValidSharePoint;
        }

        private Boolean IsValidSharePointList(Boolean required)
        {
            // Site and list are checked together with the document library browser, and both are
            // written back to the wizard definition only on OK.
            K2Field SharePointSite = WizardDefinition.SharePointSite;
            K2Field SharePointList = WizardDefinition.SharePointList;


            Boolean IsValidSharePoint = false;

            if (SharePointValidation.EvaluateDesignTimeSharePointList
                (
                    K2TxTSharePointSite
                    , ref SharePointSite
                    , K2TxTSharePointList
                    , ref SharePointList
                    , required
                    , SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.DocumentLibraries
                )
                == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = SharePointSite;
                this.WizardDefinition.SharePointList = SharePointList;
                IsValidSharePoint = true;
            }
            return IsValidSharePoint;
        }

        private Boolean IsValidSharePointListItem(Boolean required, StandardValidation.MimeType[] MimeTypeCollection)
        {

            // Forwards the list item box, the required flag and the allowed MIME types to
            // SharePointValidation.
            return SharePointValidation.EvaluateDesignTimeSharePointListItem(K2TxTSharePointListItem, required, MimeTypeCollection);
        }
        

        private Boolean IsValidSharePointFolder()
        {
            // Returns SharePointValidation's verdict for the folder box; on failure OnValidate
            // shows its ErrorMessage.
            return SharePointValidation.EvaluateDesignTimeSharePointFolder(K2TxTSharePointFolder);
        }


        /// <summary>
        /// Builds a credential cache that holds the process's default credentials for this URL
        /// under both the Negotiate and NTLM schemes. new Uri throws if the string is not a valid
        /// absolute URI.
        /// </summary>
        public static System.Net.CredentialCache CreateCredential(String Url)
        {

            System.Net.NetworkCredential NetworkCredential;
            System.Net.CredentialCache WebCredentials = new System.Net.CredentialCache();

            Uri _Url = new Uri(Url);
            
            NetworkCredential = System.Net.CredentialCache.DefaultCredentials.GetCredential(_Url, "Negotiate");
            WebCredentials.Add(_Url, "Negotiate", NetworkCredential);

            NetworkCredential = System.Net.CredentialCache.DefaultCredentials.GetCredential(_Url, "NTLM");
            WebCredentials.Add(_Url, "NTLM", NetworkCredential);

            return WebCredentials;
        }

        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        private void InitializePage()
        {
            // LoadData binds the text boxes before InitializeK2 configures the same boxes, and
            // resource strings are applied last.
            this.PageHelpIndex = "20014";
            this.LoadData();
            this.InitializeK2();
            this.InitializeResources();
        }

        /// <summary>
        /// Points each box at the matching field on the event item's converter; Save copies the
        /// fields back in the opposite direction.
        /// </summary>
        private void Bind()
        {
            this.K2TxTSharePointSite.K2Field = this.EventItem.PublishingPageConverter.PublishingServer.SharePointSite;
            this.K2TxTSharePointList.K2Field = this.EventItem.PublishingPageConverter.PublishingServer.SharePointList;
            this.K2TxTSharePointFolder.K2Field = this.EventItem.PublishingPageConverter.PublishingServer.SharePointFolder;
            this.K2TxTSharePointListItem.K2Field = this.EventItem.PublishingPageConverter.SharePointListItem;
        }

        private void LoadData()
        {
            // Rows 2 and 3 of the grid are then collapsed to zero height, so the grid must define
            // at least four rows.
            this.Bind();

            //This is to ensure the grid's rows heights are reset
            gridSharePointConverterSource.RowDefinitions[2].Height = new GridLength(0);
            gridSharePointConverterSource.RowDefinitions[3].Height = new GridLength(0);

            this.EvaluateDesignTimeLink();
        }


        /// <summary>
        /// Each of the four boxes gets a context service from the page's wizard and its own context
        /// browser button. Only the site box is also given the SharePointURL environment setting
        /// type.
        /// </summary>
        private void InitializeK2()
        {
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService
            (
                K2TxTSharePointSite,
                base.Wizard,
                typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL)
            );
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties
            (
                K2TxTSharePointSite, 
                true
            );
            K2TxTSharePointSite.ContextBrowserButton = CMDK2CTXSharePointSite;

            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService
            (
                K2TxTSharePointList,
                base.Wizard
            );
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties
            (
                K2TxTSharePointList,
                true, 
                false, 
                false, 
                true
            );
            K2TxTSharePointList.ContextBrowserButton = CMDK2CTXSharePointList;

            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService
            (
                K2TxTSharePointFolder,
                base.Wizard
            );
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties
            (
                K2TxTSharePointFolder,
                false, 
                true, 
                true, 
                true
            );
            K2TxTSharePointFolder.ContextBrowserButton = CMDK2CTXSharePointFolder;

            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService
            (
                K2TxTSharePointListItem,
                base.Wizard
            );
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties
            (
                K2TxTSharePointListItem,
                true
 
            );
            K2TxTSharePointListItem.ContextBrowserButton = CMDK2CTXSharePointListItem;
        }

        private void ReadModerationList(String Uri)
        {
            SourceCode.SharePoint.WebServices.K2SPPublishingService service = null;
            // Retries in a loop. Success breaks out. A failure asks the user for credentials and
            // tries again only if the answer is OK; any other answer ends the loop with no
            // message. Example: the first call fails on authentication, the user enters
            // credentials and clicks OK, the second call succeeds, and the list box is replaced.
            try
            {
                service = new K2SPPublishingService();
                System.Windows.Forms.DialogResult Res = System.Windows.Forms.DialogResult.Cancel;
                SourceCode.Workflow.Common.Authentication.WebServices ws = new SourceCode.Workflow.Common.Authentication.WebServices();

                do
                {
                    try
                    {
                        SourceCode.Workflow.Common.Validation.K2Uri U = new SourceCode.Workflow.Common.Validation.K2Uri(Uri);

                        // The web service address is the formatted site URI plus the publishing
                        // service path under _vti_bin, using the event item's credential cache.
                        ws.SetProperties(service, U.FormatURI(true), "_vti_bin/K2SPPublishingService.asmx", EventItem.CredentialCache, false, SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());

                        SourceCode.SharePoint.WebServices.K2SPList K2SPDocumentConverterSourceK2SPList = service.GetModerationList2(Uri, false, false, false);

                        // Only the returned list's Title is used; a new one-part field replaces
                        // whatever the list box held before.
                        SourceCode.Workflow.Authoring.K2Field K2FieldS = new SourceCode.Workflow.Authoring.K2Field(EventItem);
                        K2FieldS.Parts.Add((K2SPDocumentConverterSourceK2SPList as SourceCode.SharePoint.WebServices.K2SPList).Title);
                        this.K2TxTSharePointList.K2Field = K2FieldS;

                        break;
                    }
                    catch (System.Exception ex)
                    {
                        // The prompt is shown against the service URL and the exception message,
                        // and may update the event item's credential cache used on the next try.
                        Res = SourceCode.Workflow.WizardFramework.Authentication.EventAssist.GetCorrectCredentials(service.Url, this.EventItem.CredentialCache, ex.Message, false);
                    }
                }
                while (Res == System.Windows.Forms.DialogResult.OK);
            }
            catch
            {
                // Reached for failures outside the retry loop, for example while creating the
                // service or during the credential prompt; the error is shown on the site box.
                base.ShowK2Error(K2TxTSharePointSite, SPSharedResources.errorInvalidSite);
            }
            finally
            {
                // The service is disposed whether the lookup succeeded, was given up or failed.
                if (service != null)
                    service.Dispose(); 
            }
        }

        private void ReadSharePointFolder(SourceCode.Workflow.Authoring.K2Field sharePointSite)
        {
            try
            {
                // A new browser window is created on each call and opened modally in folder mode
                // under the given site. The chosen folder goes into the folder box, with the
                // list's design-time value as the parent.
                this._sharePointBrowserWindow = new SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow(WizardHost); 
                this._sharePointBrowserWindow.Type = BrowserType.Folders;
                this._sharePointBrowserWindow.SiteURL = sharePointSite;
                this._sharePointBrowserWindow.CredentialCache = this.EventItem.CredentialCache;
                this._sharePointBrowserWindow.ResultField = K2TxTSharePointFolder;
                _sharePointBrowserWindow.ParentValue = SharePointValidation.GetSharePointList(K2TxTSharePointList, this.WizardDefinition.SharePointList).DesignTimeValue; 
                this._sharePointBrowserWindow.OKClicked += new EventHandler(this.MyOK);
                this._sharePointBrowserWindow.CancelClicked += new EventHandler(this.MyCancel);
                this._sharePointBrowserWindow.ReturnSelectedObject = true;
                this._sharePointBrowserWindow.ShowDialog();

                // Credentials entered in the browser are copied back to the event item so later
                // service calls use them.
                this.EventItem.CredentialCache = this._sharePointBrowserWindow.CredentialCache;
            }
            catch 
            {
                // Any failure while setting up or showing the browser is reported on the folder
                // box.
                base.ShowK2Error(K2TxTSharePointFolder, SPSharedResources.errorInvalidSite);
            }
        }

        private void EvaluateDesignTimeLink()
        {
            // The link is shown when the site or the list field has at least one part. For
            // example, an empty site with a one-part list still enables it; with both empty it is
            // hidden but still takes up layout space.
            if (WizardDefinition.SharePointSite.Parts.Count != 0)
            {
                this.TxTDesignTimeValues.IsEnabled = true;
                this.TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
            }
            else if (WizardDefinition.SharePointList.Parts.Count != 0)
            {
                this.TxTDesignTimeValues.IsEnabled = true;
                this.TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.TxTDesignTimeValues.IsEnabled = false;
                this.TxTDesignTimeValues.Visibility = System.Windows.Visibility.Hidden;
            }

        }

        /// <summary>
        /// The reverse of Bind; it always returns true, and its callers ignore the return value.
        /// </summary>
        private Boolean Save()
        {
            this.EventItem.PublishingPageConverter.PublishingServer.SharePointSite = K2TxTSharePointSite.K2Field;
            this.EventItem.PublishingPageConverter.PublishingServer.SharePointList = K2TxTSharePointList.K2Field;
            this.EventItem.PublishingPageConverter.PublishingServer.SharePointFolder = K2TxTSharePointFolder.K2Field;
            this.EventItem.PublishingPageConverter.SharePointListItem = K2TxTSharePointListItem.K2Field;
            return true;
        }

        #endregion
    }
}
