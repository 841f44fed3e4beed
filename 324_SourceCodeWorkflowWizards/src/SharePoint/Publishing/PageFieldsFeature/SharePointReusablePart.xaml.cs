using K2Field = SourceCode.Workflow.Authoring.K2Field;

using System;
using System.Text;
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
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature
{
    /// <summary>
    /// This class provides the functionality for the SharePointReusablePart wizard page.
    /// </summary>
    public partial class SharePointReusablePart : SourceCode.Workflow.WizardFramework.WizardPage
    {
        /// <summary>
        /// Initializes a new instance of the SharePointReusablePart page.
        /// </summary>
        /// <param name="dataObj">A reference to the data.</param>
        public SharePointReusablePart(PersistableContainerObject dataObj) : base(dataObj)
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(SharePointReusablePart_Loaded);
        } 

        #region Class Members

        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private IModalWindow _modalWindow;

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
            get { return (DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition; }
        }

        private SourceCode.Workflow.Design.SharePoint.Publishing.SharePointReusableContent _sharePointReusableContent;

        /// <summary>
        /// Gets or sets the SharePointReusableContent item.
        /// </summary>
        /// <value>The SharePointReusableContent item.</value>
        public SourceCode.Workflow.Design.SharePoint.Publishing.SharePointReusableContent SharePointReusableContent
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
            // All initialization runs on every activation, so the controls are rebound from
            // SharePointReusableContent each time the page is shown.
            InitializePage();

            return base.OnActivate();
        }

        /// <summary>
        /// Deactivate the page. Useful for validation of the page.
        /// This method also saves the page contents while navigating.
        /// </summary>
        protected override bool OnDeactivate()
        {
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Validates the page.
        /// </summary>
        protected override bool OnValidate()
        {
            if (K2TxTSharePointContentReuseItemID.IsEmpty)
            {
                ShowK2Error(K2TxTSharePointContentReuseItemID, SourceCode.Workflow.Wizards.SharePoint.Common.SPSharedResources.errorEmptyField.Replace("{0}", "Item ID"));
                return false;
            }

            // The numeric check applies only when the ID is a literal value; a field reference is
            // resolved later and is not parsed here.
            if (SharePointValidation.IsValueTypePartField(K2TxTSharePointContentReuseItemID.K2Field))
            {
                int id = -1;

                // TryParse uses the current culture and accepts signed values, so "-5" passes as
                // an ID.
                if (!int.TryParse(K2TxTSharePointContentReuseItemID.DesignTimeValue, out id))
                {
                    ShowK2Error(K2TxTSharePointContentReuseItemID, SharePoint.Common.SPSharedResources.errorInvalidListItemID);
                    return false;
                }
            }

            // Writes the controls back only after the ID passes, then lets the base class
            // validate.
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
        /// Disposes necessary ingredients.
        /// </summary>
        /// <param name="disposing">Determines if class is disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resourceManager != null)
                    _resourceManager.Dispose();

                // This page disposes the SharePointReusableContent object assigned to it, so it
                // must not be shared with a page that outlives this one.
                if (_sharePointReusableContent != null)
                    _sharePointReusableContent.Dispose();

                if (_sharePointValidation != null)
                    _sharePointValidation.Dispose();

                if (_modalWindow != null)
                {
                    _modalWindow.Dispose();
                    _modalWindow = null;
                }

                if (K2TxTSharePointContentReuseItemID != null)
                {
                    this.K2TxTSharePointContentReuseItemID.Dispose();
                    this.K2TxTSharePointContentReuseItemID = null;
                }

                Loaded -= new RoutedEventHandler(SharePointReusablePart_Loaded);
            }

            // Cleared even when disposing is false; property getters after this would recreate or
            // return null.
            _wizardHostService = null;
            _resourceManager = null;
            _sharePointValidation = null;
            _sharePointReusableContent = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        void SharePointReusablePart_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Initializes the page.
        /// </summary>
        private void InitializePage()
        {
            // LoadData runs before InitializeK2, so the text box already holds its field when the
            // context service and allowed types are applied.
            PageHelpIndex = "20025";
            LoadData();
            InitializeK2();
            InitializeResources();
        }

        /// <summary>
        /// Binds the data.
        /// </summary>
        private void Bind()
        {
            // SharePointReusableContent must be assigned before activation, or this dereference
            // throws.
            K2TxTSharePointContentReuseItemID.K2Field = SharePointReusableContent.ItemID;
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            Bind();

            CHKSharePointContentReuseUpdate.IsChecked = SharePointReusableContent.AutoUpdate;
        }

        /// <summary>
        /// Initializes the K2 specific elements.
        /// </summary>
        private void InitializeK2()
        {
            // If the current wizard is not a PropertyWizard, the "as" cast passes null to the
            // context service.
            SharePoint.Common.Shared.AddContextService(K2TxTSharePointContentReuseItemID, WizardHost.CurrentWizard as PropertyWizard);
            // Restricts the ID field to DataFieldPart references besides literal text.
            SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTSharePointContentReuseItemID, true, new Type[] { typeof(DataFieldPart)});
            K2TxTSharePointContentReuseItemID.ContextBrowserButton = CMDK2CTXSharePointContentReuseItemID;
        }

        /// <summary>
        /// Saves the page contents.
        /// </summary>
        private bool Save()
        {
            SharePointReusableContent.AutoUpdate = CHKSharePointContentReuseUpdate.IsChecked.Value;
            SharePointReusableContent.ItemID = K2TxTSharePointContentReuseItemID.K2Field;

            return true;
        }
        #endregion
    }
}
