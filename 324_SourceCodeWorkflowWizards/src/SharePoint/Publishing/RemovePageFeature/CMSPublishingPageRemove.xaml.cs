/*
 * Configures a wizard page for removing a publishing page, which is found either by a fixed site,
 * document library and page, or by a user-supplied field. When the plugin context is set,
 * InitializePage sets up the textboxes. LoadData then binds them to the EventItem's PublishingPage
 * fields and picks the mode from the stored Integrate flag. The checkbox handlers switch modes
 * through EnableContentField. OnValidate checks the inputs for the active mode through a lazily
 * created SharePointValidation, which may rewrite the WizardDefinition's SharePointSite and
 * SharePointList fields. Save copies the control values back to the EventItem, and both OnValidate
 * and OnDeactivate call it.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.RemovePageFeature
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.SharePoint.Publishing;
    using SourceCode.Workflow.Design.EnvironmentSettings;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Workflow.Wizards.SharePoint.Browser;
    using SourceCode.Workflow.Wizards.SharePoint.Common;
    using SourceCode.Workflow.Wizards.Validation;
    using SourceCode.Workflow.Common.SharePoint.ProcessFields;
    using SourceCode.SharePoint.WebServices;

    /// <summary>
    /// Interaction logic for CMSPublishingPageRemove.xaml
    /// </summary>
    public partial class CMSPublishingPageRemove : WizardPage
    {
        #region Fields (5)

        // The resource manager
        private ResManager _resourceManager;

        // Wizard host service reference in the wizard page
        private IWizardHostService _wizardHostService;

        // Modal window
        private IModalWindow _modalWindow;

        // SharePoint Browser Window Instance
        private DialogWindow _sharePointBrowserWindow;

        // SharePoint Validation
        private SharePointValidation _sharePointValidation;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the CMSPublishingPageRemove class.
        /// </summary>
        public CMSPublishingPageRemove(PersistableContainerObject dataObj)
            : base(dataObj)
        {
            // InitializeComponent creates the XAML controls, so it must run before the handler
            // below is attached to K2TxTUserField.
            this.InitializeComponent();

            // The Loaded handler is detached again in Dispose.
            this.Loaded += new RoutedEventHandler(CMSPublishingPageRemove_Loaded);
            // This hook lets K2TxTUserField_AddingFieldPart reject XML field parts before they are
            // added to the user field. Dispose detaches it.
            this.K2TxTUserField.AddingFieldPart += this.K2TxTUserField_AddingFieldPart;
        }

        #endregion Constructors

        #region Properties (6)

        // Gets the Data object.
        private PublishingServerEventItem EventItem
        {
            get
            {
                // The cast uses 'as', so a DataObject that is not a PublishingServerEvent gives a
                // NullReferenceException here rather than an InvalidCastException. Every member
                // that reads EventItem depends on this.
                return (DataObject as PublishingServerEvent).EventItem;
            }
        }

        /// <summary>
        /// Gets or sets the wizard host.
        /// </summary>
        /// <value>The wizard host.</value>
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

        // Gets the wizard definition.
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            get
            {
                // WizardDefinition holds the design-time SharePointSite and SharePointList fields.
                // The validation helpers read these fields and may replace them. The result is
                // null if the definition is of another type.
                return (DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition;
            }
        }

        // Gets the shared SharePointValidation instance.
        public SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation SharePointValidation
        {
            get
            {
                // WizardHost must be assigned before validation members use this property, because
                // until then it returns null unless a value was set directly.
                if (WizardHost != null && _sharePointValidation == null)
                {
                    // The instance is created once and cached, bound to the EventItem and its
                    // credential cache. Dispose releases it.
                    _sharePointValidation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(
                                                WizardHost,
                                                EventItem as PersistableContainerObject,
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
        /// Gets the resource manager.
        /// </summary>
        /// <value>The resource manager.</value>
        /// <remarks>This can be used to retrieve localized content.</remarks>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // The manager is created on first use. This base name serves both the
                    // localized string lookups and InitializeResources.
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// Gets the culture info.
        /// </summary>
        /// <value>The culture info.</value>
        public CultureInfo CultureInfo
        {
            get
            {
                // The culture is read on each access, so lookups follow the UI culture in effect
                // at the time of the call.
                return CultureInfo.CurrentUICulture;
            }
        }

        #endregion Properties

        #region Protected Methods (4)

        /// <summary>
        /// Called when [initialized].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Called when [show].
        /// </summary>
        /// <returns>True if page can display, else false.</returns>
        protected override bool OnActivate()
        {
            // LoadData runs on each activation. It rebinds the controls to the EventItem and
            // resets the mode from the stored Integrate flag before the base call decides whether
            // the page shows.
            this.LoadData();
            return base.OnActivate();
        }

        /// <summary>
        /// Called when [next].
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        protected override bool OnDeactivate()
        {
            // Control values are written back to the EventItem each time the page is left, before
            // the base deactivation runs.
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Called when [validate].
        /// </summary>
        /// <returns>True if page ok, else false.</returns>
        /// <remarks>Allows for the validation of the content in the page by the user.</remarks>
        protected override bool OnValidate()
        {
            string errorFieldMandatory = this.ResourceManager.GetString("errorPublishingProcessFieldRequired", this.CultureInfo);

            // Unchecked means fixed-location mode. The site, library and page are checked in that
            // order, and the first failure shows its error and returns false, so later boxes keep
            // whatever error state they had.
            if (CHKRemoveFromUserField.IsChecked.Value == false)
            {
                // Passing false for required leaves the decision to SharePointValidation. A check
                // that ends in OK may replace WizardDefinition.SharePointSite.
                if (this.IsValidSharePointSite(false) == false)
                {
                    this.ShowK2Error(this.K2TxTCMSSharePointSite, SPSharedResources.errorInvalidSite);
                    return false;
                }

                this.HideK2Error(this.K2TxTCMSSharePointSite);

                // The list check reads both the site box and the folder box and may update both
                // WizardDefinition fields.
                if (this.IsValidSharePointList(false) == false)
                {
                    this.ShowK2Error(this.K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidLibrary);
                    return false;
                }

                this.HideK2Error(this.K2TxTCMSSharePointFolder);

                // ASPX is the only accepted type for the page item.
                StandardValidation.MimeType[] MimeTypeCollection = new StandardValidation.MimeType[] { StandardValidation.MimeType.ASPX };

                // Check for design-time validation.
                if (this.SharePointValidation.IsValueTypePartField(this.K2TxTCMSPage.K2Field))
                {
                    // The page item is checked against the ASPX type only when
                    // IsValueTypePartField reports true for its field. Otherwise no page check is
                    // made at design time.
                    if (this.IsValidSharePointListItem(true, MimeTypeCollection) == false)
                    {
                        this.ShowK2Error(this.K2TxTCMSPage, SPSharedResources.errorInvalidPageName);
                        return false;
                    }

                    this.HideK2Error(this.K2TxTCMSPage);
                }
            }
            else
            {
                // In user-field mode, an empty user field fails with the localized mandatory-field
                // message.
                if ((CHKRemoveFromUserField.IsChecked.Value == true) && (this.K2TxTUserField.IsEmpty == true))
                {
                    this.ShowK2Error(this.K2TxTUserField, errorFieldMandatory);
                    return false;
                }

                this.HideK2Error(this.K2TxTUserField);
            }

            // All Ok, Can save it now
            Save();

            // Save has already run at this point, so the data object is updated even if the base
            // validation returns false.
            return base.OnValidate();
        }

        #endregion Protected Methods

        /// <summary>
        /// Called when [get text for quick info tip].
        /// </summary>
        /// <returns>Helpful text that describes the field.</returns>
        /// <remarks>The info tip will appear when the mouse hovers over the help icon next to the page.</remarks>
        protected internal virtual string OnGetInfoTipText()
        {
            return this.ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
        }

        /// <summary>
        /// Called when the plugin context is set.
        /// </summary>
        /// <remarks>Initializes the page.</remarks>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            // InitializePage runs after the base call sets the plugin context. InitializeK2 passes
            // this.Wizard to each textbox's context service.
            this.InitializePage();
        }

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            // Managed objects are released only when disposing is true. The field resets after
            // this block run in both cases.
            if (disposing)
            {
                #region Dispose UI Elements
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
                    // The page unsubscribes before disposing, so the browser window no longer
                    // holds references to this page's handlers.
                    this._sharePointBrowserWindow.OKClicked -= this.MyOK;
                    this._sharePointBrowserWindow.CancelClicked -= this.MyCancel;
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
                    // The AddingFieldPart handler is detached before the textbox is disposed,
                    // mirroring the subscription in the constructor.
                    this.K2TxTUserField.AddingFieldPart -= this.K2TxTUserField_AddingFieldPart;
                    K2TxTUserField.Dispose();
                    K2TxTUserField = null;
                }
                #endregion
                this.Loaded -= new RoutedEventHandler(CMSPublishingPageRemove_Loaded);
            }

            // These references are cleared whether or not disposing is true.
            this._wizardHostService = null;
            this._resourceManager = null;
            this.TxTDesignTimeValues = null;
            this._sharePointValidation = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Event Handling

        private void CHKRemoveFromUserField_Checked(object sender, RoutedEventArgs e)
        {
            // EnableContentField sets IsChecked back to the same value. Because the value is
            // unchanged, WPF raises no second Checked event.
            this.EnableContentField(true);
        }

        private void CHKRemoveFromUserField_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking switches back to fixed-location mode and clears the Integrate flag on the
            // data object straight away.
            this.EnableContentField(false);
        }

        private void CMSPublishingPageRemove_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void MyCancel(object sender, EventArgs e)
        {
        }

        public void MyOK(object sender, EventArgs e)
        {
            // After OK in the library browser, the link is re-evaluated so its visibility matches
            // the current WizardDefinition fields.
            this.EvaluateDesignTimeLink();
        }

        private void CMDReadSharePointFolder_Click(object sender, RoutedEventArgs e)
        {
            // The site must validate with required set to true before browsing. On failure, the
            // message from SharePointValidation is shown on the site box.
            bool IsValidSiteUrl = this.IsValidSharePointSite(true);

            if (IsValidSiteUrl == false)
            {
                this.ShowK2Error(this.K2TxTCMSSharePointSite, this.SharePointValidation.ErrorMessage);
                return;
            }

            // GetSharePointSite resolves the site from the site box and the stored definition
            // field, and the result seeds the browser.
            this.ReadSharePointFolder(this.SharePointValidation.GetSharePointSite(this.K2TxTCMSSharePointSite, this.WizardDefinition.SharePointSite));
        }

        private void TxTDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Locals are passed by ref to the edit helpers, which may change them.
            K2Field SiteLocation = this.WizardDefinition.SharePointSite;
            K2Field ListLocation = this.WizardDefinition.SharePointList;

            ModalWindowButtonTypes ActionResult = ModalWindowButtonTypes.OK;

            // With a site but no list, only the site is edited. With both, the site and list are
            // edited together. With no site parts, neither branch runs, and ActionResult stays OK,
            // so both fields are written back unchanged.
            if (SiteLocation.Parts.Count != 0 && ListLocation.Parts.Count == 0)
            {
                ActionResult = this.SharePointValidation.EditSharePointSite(this.K2TxTCMSSharePointSite, ref SiteLocation);
            }
            else if (SiteLocation.Parts.Count != 0 && ListLocation.Parts.Count != 0)
            {
                ActionResult = this.SharePointValidation.EditSharePointList(
                                    this.K2TxTCMSSharePointSite,
                                    ref SiteLocation,
                                    this.K2TxTCMSSharePointFolder,
                                    ref ListLocation,
                                    BrowserType.DocumentLibraries);
            }

            // Edited values reach the WizardDefinition only when the user confirms with OK. Any
            // other choice discards the changed locals.
            if (ActionResult == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = SiteLocation;
                this.WizardDefinition.SharePointList = ListLocation;
            }
        }

        private bool K2TxTUserField_AddingFieldPart(object sender, K2FieldPart part)
        {
            // Parts that are not XML field parts are accepted without checks.
            bool ValidXmlField = true;

            if (part is XmlFieldPart)
            {
                // An XML part must first match the schema in the named resource. It must then be
                // an integration field of type SPListItem or SPWeb. Failing either check shows an
                // error on the sending textbox and returns false, which rejects the part.
                ValidXmlField = StandardValidation.EvaluateXmlFieldPartWithSchema(
                                            EventItem.Event.Activity.Process,
                                            part as XmlFieldPart,
                                            "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");

                if (ValidXmlField == false)
                {
                    this.ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                    return false;
                }

                ValidXmlField =
                    StandardValidation.IsValidSPIntegrationField(
                                            EventItem.Event.Activity.Process,
                                            part as XmlFieldPart,
                                            new ItemTypes[] { ItemTypes.SPListItem, ItemTypes.SPWeb });

                if (ValidXmlField == false)
                {
                    this.ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                    return false;
                }
            }

            return true;
        }

        private void CMDSharePointSiteTest_Click(object sender, RoutedEventArgs e)
        {
            // The page's own Wizard is used when it is set. Otherwise the host's current wizard is
            // cast to PropertyWizard. Either way, the site's design-time value and the item's
            // credential cache are tested.
            if (this.Wizard != null)
            {
                WizardHelper.TestConnection(this.Wizard, this.K2TxTCMSSharePointSite.DesignTimeValue, EventItem.CredentialCache);
            }
            else
            {
                WizardHelper.TestConnection(this.WizardHost.CurrentWizard as PropertyWizard, this.K2TxTCMSSharePointSite.DesignTimeValue, EventItem.CredentialCache);
            }
        }

        #endregion Event Handling

        #region Private Methods

        private bool IsValidSharePointSite(bool required)
        {
            // The check works on a local copy, and the definition is updated only when the result
            // is OK.
            K2Field siteLocation = this.WizardDefinition.SharePointSite;
            ModalWindowButtonTypes choice;
            bool IsValidSite = false;

            choice = this.SharePointValidation.EvaluateDesignTimeSharePointSite(this.K2TxTCMSSharePointSite, ref siteLocation, required);

            if (choice == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = siteLocation;
                IsValidSite = true;
            }

            return IsValidSite;
        }

        private bool IsValidSharePointList(bool required)
        {
            // Both the site and list fields are copied to locals. Both are written back only when
            // the result is OK.
            K2Field location = this.WizardDefinition.SharePointSite;
            K2Field listLocation = this.WizardDefinition.SharePointList;
            ModalWindowButtonTypes choice;
            bool IsValidList = false;

            choice = this.SharePointValidation.EvaluateDesignTimeSharePointList(this.K2TxTCMSSharePointSite, ref location, this.K2TxTCMSSharePointFolder, ref listLocation, required, BrowserType.DocumentLibraries);

            if (choice == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = location;
                this.WizardDefinition.SharePointList = listLocation;
                IsValidList = true;
            }

            return IsValidList;
        }

        private bool IsValidSharePointListItem(bool required, StandardValidation.MimeType[] MimeTypeCollection)
        {
            // Unlike the site and list checks, this check writes nothing back to WizardDefinition.
            return this.SharePointValidation.EvaluateDesignTimeSharePointListItem(this.K2TxTCMSPage, required, MimeTypeCollection);
        }

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            // Applies the localized resource strings to this page's elements.
            this.ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Reads the designtime SharePoint Document Library
        /// </summary>
        private void ReadSharePointFolder(K2Field sharePointSite)
        {
            try
            {
                // Each call creates a new dialog and stores it in _sharePointBrowserWindow.
                // Dispose later unhooks and disposes that dialog.
                this._sharePointBrowserWindow = new DialogWindow(this.WizardHost);
                this._sharePointBrowserWindow.Type = BrowserType.DocumentLibraries;
                this._sharePointBrowserWindow.ListTemplateTypes = new K2SPListTemplateType[] { K2SPListTemplateType.Library_Site };
                this._sharePointBrowserWindow.SiteURL = sharePointSite;
                this._sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
                // The selected library is written into the folder textbox. ReturnSelectedObject
                // asks the dialog to return the chosen object.
                this._sharePointBrowserWindow.ResultField = this.K2TxTCMSSharePointFolder;
                this._sharePointBrowserWindow.OKClicked += this.MyOK;
                this._sharePointBrowserWindow.CancelClicked += this.MyCancel;
                this._sharePointBrowserWindow.ReturnSelectedObject = true;

                // ShowDialog is modal. MyOK or MyCancel runs from the dialog's button events.
                this._sharePointBrowserWindow.ShowDialog();
            }
            catch
            {
                // Any exception from building or showing the dialog is reported on the folder box
                // as an invalid site.
                this.ShowK2Error(this.K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidSite);
            }
        }

        private void InitializePage()
        {
            this.PageHelpIndex = "20027";
            // Order matters here: the context services and textbox properties are set up first,
            // then data is bound, and localized resources are applied last.
            this.InitializeK2();

            this.LoadData();
            this.InitializeResources();
        }

        private void Bind()
        {
            // Bind copies the PublishingPage fields into the textboxes, and Save copies the same
            // four values back.
            this.K2TxTCMSSharePointSite.K2Field = this.EventItem.PublishingPage.PublishingServer.SharePointSite;
            this.K2TxTCMSSharePointFolder.K2Field = this.EventItem.PublishingPage.PublishingServer.SharePointFolder;
            this.K2TxTCMSPage.K2Field = this.EventItem.PublishingPage.SharePointPage;
            this.K2TxTUserField.K2Field = this.EventItem.PublishingPage.K2FieldIntegration.K2Field;
        }

        private void LoadData()
        {
            this.Bind();
            // The stored Integrate flag chooses the mode. EnableContentField also syncs the
            // checkbox to it.
            this.EnableContentField(this.EventItem.PublishingPage.K2FieldIntegration.Integrate);
            this.EvaluateDesignTimeLink();
        }

        private void InitializeK2()
        {
            // Setup K2Textbox for sharepoint site..
            Shared.AddContextService(this.K2TxTCMSSharePointSite, this.Wizard, typeof(SharePointURL));
            // Only the site box gets the extra SharePointURL context type.
            Shared.SetK2TextboxProperties(this.K2TxTCMSSharePointSite, true, true, true, false);
            this.K2TxTCMSSharePointSite.ContextBrowserButton = this.CMDK2CTXCMSSharePointSite;

            // Setup K2Textbox for document library..
            Shared.AddContextService(this.K2TxTCMSSharePointFolder, this.Wizard);
            Shared.SetK2TextboxProperties(this.K2TxTCMSSharePointFolder, true, false, false, true);
            this.K2TxTCMSSharePointFolder.ContextBrowserButton = this.CMDK2CTXCMSSharePointFolder;

            // Setup K2Textbox for the page..
            Shared.AddContextService(this.K2TxTCMSPage, this.Wizard);
            Shared.SetK2TextboxProperties(this.K2TxTCMSPage, true);
            this.K2TxTCMSPage.ContextBrowserButton = this.CMDK2CTXCMSPage;

            // Setup K2Textbox for the UserField..
            Shared.AddContextService(this.K2TxTUserField, this.Wizard);
            // The FieldFilters.XmlFieldParts filter matches the XML-part checks in
            // K2TxTUserField_AddingFieldPart.
            Shared.SetK2TextboxProperties(this.K2TxTUserField, false, true, false, true, FieldFilters.XmlFieldParts);
            this.K2TxTUserField.ContextBrowserButton = this.CMDK2CTXUserField;
        }

        private void EnableContentField(bool state)
        {
            // Setting the checkbox here keeps it in step when the mode comes from LoadData rather
            // than a click.
            this.CHKRemoveFromUserField.IsChecked = state;

            if (state)
            {
                // True selects user-field mode. The three location boxes are disabled and no
                // longer required, and the Integrate flag is set on the data object at once,
                // without waiting for Save.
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
                // False restores fixed-location mode. The location boxes become enabled and
                // required, and the user field is disabled.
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
            // The link is shown when either the site or the list field has any parts.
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
            // Hidden, unlike Collapsed, keeps the link's layout space while it is not visible.
            this.TxTDesignTimeValues.Visibility = Visibility.Hidden;
        }

        private bool Save()
        {
            // User-field data is copied only when the checkbox is checked and the field is not
            // empty. The guard means Parts[0] is read only when the box reports content, and that
            // first part's Text becomes the Name.
            if (CHKRemoveFromUserField.IsChecked.Value == true && this.K2TxTUserField.IsEmpty == false)
            {
                EventItem.PublishingPage.K2FieldIntegration.Integrate = CHKRemoveFromUserField.IsChecked.Value;
                EventItem.PublishingPage.K2FieldIntegration.K2Field = this.K2TxTUserField.K2Field;
                EventItem.PublishingPage.K2FieldIntegration.Name = this.K2TxTUserField.K2Field.Parts[0].Text;
            }

            // The location fields are copied in both modes. In user-field mode the disabled boxes
            // still carry their earlier values.
            EventItem.PublishingPage.PublishingServer.SharePointSite = this.K2TxTCMSSharePointSite.K2Field;
            EventItem.PublishingPage.PublishingServer.SharePointFolder = this.K2TxTCMSSharePointFolder.K2Field;
            EventItem.PublishingPage.SharePointPage = this.K2TxTCMSPage.K2Field;

            // The method always returns true, and its callers ignore the result.
            return true;
        }

        #endregion Private Methods
    }
}
