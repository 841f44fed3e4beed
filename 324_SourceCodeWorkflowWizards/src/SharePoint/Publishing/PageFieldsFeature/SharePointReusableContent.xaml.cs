/*
 * Edits the reusable content settings of a publishing server event item: title, comment, content,
 * category and auto-update. When the page is activated, it first asks SharePoint for the choices
 * of the list's "ContentCategory" field to fill the category combo box. LoadData then binds the
 * event item's stored values into the controls and sets up the layout, title bar and help index
 * for the create or update action. Save writes the control values back to the event item when the
 * page is left and when validation passes. SharePointValidation is created once WizardHost is set,
 * and the site, list and loading steps all reuse that instance.
 */
using K2Field = SourceCode.Workflow.Authoring.K2Field;
using SharePointSharedResources = SourceCode.Workflow.Wizards.SharePoint.Common.SPSharedResources;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Resources;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;

using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature
{
    /// <summary>
    /// This class provides the functionality for the SharePointReusableContent wizard page.
    /// </summary>
    public partial class SharePointReusableContent : SourceCode.Workflow.WizardFramework.WizardPage
    {
        /// <summary>
        /// Initializes a new instance of the SharePointReusableContent page.
        /// </summary>
        /// <param name="dataObj">A reference to the data.</param>
        public SharePointReusableContent(PersistableContainerObject dataObj) : base(dataObj)
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(SharePointReusableContent_Loaded);
        } 

        #region Class Members

        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private IModalWindow _modalWindow;

        /// <summary>
        /// Casts DataObject again on every access. If DataObject is not a PublishingServerEvent,
        /// the `as` cast yields null and reading EventItem throws a NullReferenceException.
        /// </summary>
        private PublishingServerEventItem EventItem
        {
            get { return ((DataObject as PublishingServerEvent).EventItem as PublishingServerEventItem); }
        }

        /// <summary>
        /// Gets or sets the Wizard Host.
        /// </summary>
        /// <value>The Wizard Host.</value>
        public IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        /// <summary>
        /// Gets the Wizard Definition.
        /// </summary>
        /// <value>The Wizard Definition.</value>
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            // Uses the same cast chain as EventItem, so it returns null when the definition is not
            // a PublishingServerEventWizardDefinition.
            get { return (DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition; }
        }

        private SourceCode.Workflow.Design.SharePoint.Publishing.SharePointReusableContent _sharePointReusableContent;

        /// <summary>
        /// Gets or sets the SharePointReusableContent item.
        /// </summary>
        /// <value>The SharePointReusableContent item.</value>
        public SourceCode.Workflow.Design.SharePoint.Publishing.SharePointReusableContent SharePointReusableContentItem
        {
            get { return _sharePointReusableContent; }
            set { _sharePointReusableContent = value; }
        }

        private SharePointValidation _sharePointValidation;

        /// <summary>
        /// Gets the SharePointValidation object.
        /// </summary>
        /// <value>The SharePointValidation object.</value>
        public SharePointValidation SharePointValidation
        {
            get
            {
                // Returns null until WizardHost is assigned. After that, the first read builds one
                // instance from the host, the event item and its credential cache, and later reads
                // reuse it until the setter replaces it.
                if (WizardHost != null)
                    if (_sharePointValidation == null)
                        _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);

                return _sharePointValidation;
            }

            set { _sharePointValidation = value; }
        }

        /// <summary>
        /// Gets the Resource Manager.
        /// </summary>
        /// <value>The Resource Manager.</value>
        public ResManager ResourceManager
        {
            get
            {
                // Created on first use and kept until Dispose, so every string lookup on this page
                // shares one manager.
                if (_resourceManager == null)
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");

                return _resourceManager;
            }
        }

        /// <summary>
        /// Gets the culture information used for localization.
        /// </summary>
        /// <value>The culture information.</value>
        public CultureInfo CultureInfo
        {
            // Read on each call, so lookups follow the UI culture that is current at that moment.
            get { return CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// Initializes the page.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Activates the page.
        /// </summary>
        protected override bool OnActivate()
        {
            // Categories are filled before LoadData runs. QueryContentCategoryCollection clears
            // the combo box and selects the first choice, and Bind then restores the saved
            // category over that default. In the reverse order, the saved selection would be lost.
            QueryContentCategoryCollection();
            LoadData();

            return base.OnActivate();
        }

        /// <summary>
        /// Deactivate the page. Useful for validation of the page.
        /// This method also saves the page contents while navigating.
        /// </summary>
        protected override bool OnDeactivate()
        {
            // Saves on every navigation away, whether or not OnValidate ran, so entries persist
            // when moving back through the wizard.
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Validates the page.
        /// </summary>
        protected override bool OnValidate()
        {
            // The title is required and checked only for the create action. For update, the title
            // is not examined at all.
            if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreateReusableContentServer)
            {
                if (K2TxTSharePointContentReuseTitle.IsEmpty)
                {
                    ShowK2Error(K2TxTSharePointContentReuseTitle, SharePointSharedResources.errorEmptyValue);
                    return false;
                }

                // A true result from EvaluateExpression on the design-time value counts as an
                // invalid title and blocks the page.
                if (StandardValidation.EvaluateExpression(K2TxTSharePointContentReuseTitle.DesignTimeValue))
                {
                    ShowK2Error(K2TxTSharePointContentReuseTitle, SharePointSharedResources.errorInvalidTitle);
                    return false;
                }

                HideK2Error(K2TxTSharePointContentReuseTitle);
            }

            // The comment is optional. A non-empty comment is checked the same way as the title,
            // and an empty one simply clears any earlier error.
            if (!K2TxTSharePointContentReuseComment.IsEmpty)
            {
                if (StandardValidation.EvaluateExpression(K2TxTSharePointContentReuseComment.DesignTimeValue))
                {
                    ShowK2Error(K2TxTSharePointContentReuseComment, SharePointSharedResources.errorInvalidContent);
                    return false;
                }
            }
            else
                HideK2Error(K2TxTSharePointContentReuseComment);

            if (K2TxTSharePointContentReuseContent.IsEmpty)
            {
                // The "{0}" placeholder is replaced with the literal field name, so the message
                // reads as the shared empty-field text for "Content".
                ShowK2Error(K2TxTSharePointContentReuseContent, SharePointSharedResources.errorEmptyField.Replace("{0}", "Content"));
                return false;
            }

            HideK2Error(K2TxTSharePointContentReuseContent);

            // Values are written back only after every check has passed. Any failed check returns
            // false first and leaves the event item untouched.
            Save();

            return base.OnValidate();
        }

        /// <summary>
        /// Returns the information specialized for the class properly.
        /// </summary>
        /// <returns>The informational text</returns>
        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        /// <summary>
        /// Set plugin-context to the page.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            // The base call runs first because InitializePage uses the Wizard context for the text
            // boxes' context services. As a result, LoadData runs here and again on each
            // activation.
            InitializePage();
        }

        /// <summary>
        /// Disposes necessary ingredients.
        /// </summary>
        /// <param name="disposing">Determines if class is disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // Child objects and the three K2 text boxes are disposed only when disposing is true.
            // The cached fields below are cleared in both cases.
            if (disposing)
            {
                if (_resourceManager != null)
                    _resourceManager.Dispose();

                if (_sharePointValidation != null)
                    _sharePointValidation.Dispose();

                if (_modalWindow != null)
                {
                    _modalWindow.Dispose();
                    _modalWindow = null;
                }

                if (_sharePointReusableContent != null)
                    _sharePointReusableContent.Dispose();

                if (K2TxTSharePointContentReuseComment != null)
                {
                    this.K2TxTSharePointContentReuseComment.Dispose();
                    this.K2TxTSharePointContentReuseComment = null;
                }
                if (K2TxTSharePointContentReuseContent != null)
                {
                    this.K2TxTSharePointContentReuseContent.Dispose();
                    this.K2TxTSharePointContentReuseContent = null;
                }
                if (K2TxTSharePointContentReuseTitle != null)
                {
                    this.K2TxTSharePointContentReuseTitle.Dispose();
                    this.K2TxTSharePointContentReuseTitle = null;
                }
                // Removing a new delegate instance still detaches the handler, because delegate
                // equality compares target and method.
                Loaded -= new RoutedEventHandler(SharePointReusableContent_Loaded);
            }

            _wizardHostService = null;
            _resourceManager = null;
            _sharePointValidation = null;
            _sharePointReusableContent = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        void SharePointReusableContent_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Validation

        private bool IsValidSharePointSite(bool required)
        {
            // The site field is passed by reference because the evaluation may replace it, for
            // example after the user picks a site in the modal window.
            K2Field sharePointSite = WizardDefinition.SharePointSite;

            bool isvalid = false;

            // Only an OK result stores the resolved site back into the definition. The method then
            // succeeds only if that resolved site is a top-level site, so an OK result alone is
            // not enough.
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(EventItem.SharePointReusableContent.PublishingServer.SharePointSite, ref sharePointSite, required) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = sharePointSite;
                isvalid = true;

                return SharePointValidation.IsTopLevelSite(
                    SharePointValidation.GetSharePointSite(EventItem.SharePointReusableContent.PublishingServer.SharePointSite, WizardDefinition.SharePointSite));
            }
            else
                return false;
        }

        private bool IsValidSharePointList(bool required)
        {
            K2Field sharePointSite = WizardDefinition.SharePointSite;
            K2Field sharePointList = WizardDefinition.SharePointList;

            bool isvalid = false;

            // Site and list are both passed by reference and written back to the definition only
            // on an OK result. Any other button result returns false and leaves the definition as
            // it was.
            if (SharePointValidation.EvaluateDesignTimeSharePointList(
                EventItem.SharePointReusableContent.PublishingServer.SharePointSite, ref sharePointSite,
                EventItem.SharePointReusableContent.PublishingServer.SharePointList, ref sharePointList,
                required, SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.Lists) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = sharePointSite;
                WizardDefinition.SharePointList = sharePointList;
                isvalid = true;
            }

            return isvalid;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            // Applies localized resource strings to this page's elements, including resetting the
            // content label to its default text.
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Initializes the page.
        /// </summary>
        private void InitializePage()
        {
            // Order of setup: context services and text box properties, then localized text, then
            // bound values and the action-specific title bar.
            InitializeK2();
            InitializeResources();
            LoadData();
            LoadPageContext();
        }

   

        /// <summary>
        /// Binds the data.
        /// </summary>
        private void Bind()
        {
            // Setting SelectedItem only matches an existing entry, which is why the category
            // choices are loaded before Bind runs.
            CHKSharePointContentReuseUpdate.IsChecked = EventItem.SharePointReusableContent.AutoUpdate;
            CMBSharePointContentReuseCategory.SelectedItem = EventItem.SharePointReusableContent.Category;
            K2TxTSharePointContentReuseComment.K2Field = EventItem.SharePointReusableContent.Comment;
            K2TxTSharePointContentReuseTitle.K2Field = EventItem.SharePointReusableContent.Title;
            K2TxTSharePointContentReuseContent.K2Field = EventItem.SharePointReusableContent.Content;
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            InitializeWizardMode();

            Bind();

            // The content label shows the resolved content type's design-time value only when the
            // type has parts and is a value-type part field. Otherwise, or if any step throws,
            // InitializeResources restores the default localized label.
            try
            {
                if (EventItem.SharePointReusableContent.SharePointContentType.Parts.Count > 0 &&
                    SharePointValidation.IsValueTypePartField(EventItem.SharePointReusableContent.SharePointContentType))
                    lblSharePointContentReuseContent.Content = SharePointValidation.GetSharePointContentType(EventItem.SharePointReusableContent.SharePointContentType, WizardDefinition.SharePointContentType).DesignTimeValue;
                else InitializeResources();
            }
            catch { InitializeResources(); }

            try
            {
                // Row 0 is sized to its content for create and collapsed to zero height for
                // update. Other actions leave it unchanged, and an exception falls back to sizing
                // it to its content.
                if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreateReusableContentServer)
                    this.gridSharePointReusableContent.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Auto);
                else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.UpdateReusableContentServer)
                    this.gridSharePointReusableContent.RowDefinitions[0].Height = new GridLength(0);
            }
            catch { this.gridSharePointReusableContent.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Auto); }
            
            // The tooltip is reapplied on each load because InitializeResources may have reset the
            // control's resources just before.
            CHKSharePointContentReuseUpdate.ToolTip = ResourceManager.GetString("labelReusableContentTypeTip", CultureInfo);

            this.LoadPageContext();

            // Help topics differ by action. Any other action keeps whatever PageHelpIndex was
            // already set.
            if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreateReusableContentServer)
                this.PageHelpIndex = "20015";
            else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.UpdateReusableContentServer)
                this.PageHelpIndex = "20007";
        }

        /// <summary>
        /// Configures the page heading dynamically for the user.
        /// </summary>
        private void LoadPageContext()
        {
            // The title bar text is chosen per action. Other actions leave the existing text in
            // place.
            if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreateReusableContentServer)
                this.pageSharePointReusableContent.TitleBarContent = ResourceManager.GetString("labelSharePointReusableContentCreateTitleBarContent", CultureInfo);
            else if (EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.UpdateReusableContentServer)
                this.pageSharePointReusableContent.TitleBarContent = ResourceManager.GetString("labelSharePointReusableContentUpdateTitleBarContent", CultureInfo);
        }

        private void QueryContentCategoryCollection()
        {
            // Both checks require a value, and `&&` short-circuits, so the list is not evaluated
            // when the site check fails or the site is not top-level. No web service call is made
            // unless both checks pass.
            if (IsValidSharePointSite(true) && IsValidSharePointList(true))
            {
                // The Lists service is constructed with the resolved site's design-time value,
                // which combines the event item's site with the definition's site.
                Lists sharePointSiteListService = new Lists(SharePointValidation.GetSharePointSite(EventItem.SharePointReusableContent.PublishingServer.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);

                // List fields are fetched for the resolved list name, using the event item's
                // credential cache for authentication.
                K2SPField[] fields = sharePointSiteListService.GetListFields(SharePointValidation.GetSharePointList(EventItem.SharePointReusableContent.PublishingServer.SharePointList, WizardDefinition.SharePointList).DesignTimeValue, false, false, EventItem.CredentialCache);

                // Every field whose internal name is "ContentCategory" replaces the combo box
                // items with its choices and selects the first one. If no such field exists, the
                // combo box keeps its current items.
                foreach (K2SPField field in fields)
                    if (field.InternalName == "ContentCategory")
                    {
                        string[] choices = field.Choices;

                        this.CMBSharePointContentReuseCategory.Items.Clear();

                        foreach (string choice in choices)
                            this.CMBSharePointContentReuseCategory.Items.Add(choice);

                        this.CMBSharePointContentReuseCategory.SelectedItem = this.CMBSharePointContentReuseCategory.Items[0];
                    }
            }
        }

        /// <summary>
        /// Initializes the K2 specific elements.
        /// </summary>
        private void InitializeK2()
        {
            // Each text box is wired to the wizard's context service and given its context-browser
            // button. The second argument of SetK2TextboxProperties is true for title and content
            // and false for comment.
            SharePoint.Common.Shared.AddContextService(K2TxTSharePointContentReuseTitle, Wizard);
            SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTSharePointContentReuseTitle, true);
            K2TxTSharePointContentReuseTitle.ContextBrowserButton = CMDK2CTXSharePointContentReuseTitle;

            SharePoint.Common.Shared.AddContextService(K2TxTSharePointContentReuseComment, Wizard);
            SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTSharePointContentReuseComment, false);
            // Comment and content accept Enter for multi-line text, while the title stays
            // single-line.
            K2TxTSharePointContentReuseComment.AcceptsReturn = true;
            K2TxTSharePointContentReuseComment.ContextBrowserButton = CMDK2CTXSharePointContentReuseComment;

            SharePoint.Common.Shared.AddContextService(K2TxTSharePointContentReuseContent, Wizard);
            SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTSharePointContentReuseContent, true);
            K2TxTSharePointContentReuseContent.AcceptsReturn = true;
            K2TxTSharePointContentReuseContent.ContextBrowserButton = CMDK2CTXSharePointContentReuseContent;
        }

        /// <summary>
        /// Initializes the wizard mode.
        /// </summary>
        private void InitializeWizardMode()
        {
            WizardMode wizardMode = Wizard.WizardMode;
        }

        /// <summary>
        /// Saves the page contents.
        /// </summary>
        private bool Save()
        {
            // Assumes a two-state checkbox, because reading Value when IsChecked is null would
            // throw an InvalidOperationException.
            EventItem.SharePointReusableContent.AutoUpdate = CHKSharePointContentReuseUpdate.IsChecked.Value;

            // When nothing is selected, the previously stored category is kept rather than
            // cleared.
            if (this.CMBSharePointContentReuseCategory.SelectedItem != null)
                EventItem.SharePointReusableContent.Category = this.CMBSharePointContentReuseCategory.SelectedItem.ToString();

            // Stores the text boxes' K2Field objects directly, which is the reverse of Bind, so a
            // round trip of Bind and then Save leaves the item consistent.
            EventItem.SharePointReusableContent.Comment = this.K2TxTSharePointContentReuseComment.K2Field;
            EventItem.SharePointReusableContent.Title = this.K2TxTSharePointContentReuseTitle.K2Field;
            EventItem.SharePointReusableContent.Content = this.K2TxTSharePointContentReuseContent.K2Field;

            return true;
        }
        #endregion
    }
}
