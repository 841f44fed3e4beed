/*
 * Edits where a publishing page is copied to: a SharePoint site, a document library and a page
 * name, held on the event item's PublishingPageMapping. LoadData points the three text boxes at
 * the mapping's fields and runs when the plugin context is set and again on each activation, and
 * Save writes the boxes' fields back on deactivation and after validation passes. Validation
 * checks site, then library, then page, and stores the checked site and list in the
 * WizardDefinition destination fields. Those destination fields decide whether the
 * TxTDesignTimeValues link is shown, and clicking the link opens an editor for them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.ServiceModel;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigner;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;
using SourceCode.Framework.Core;

using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Design.DataModels;

using SourceCode.HostClientAPI;
using SourceCode.Workflow.Design.HostServer;
using SourceCode.Workflow.Design.EnvironmentSettings;

using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;

using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageFeature
{
    public partial class CMSPublishingPageCopyTo : WizardPage
    {
     
		#region Fields

		/// <summary>
		/// Created on first use by ResourceManager; disposed and cleared in Dispose.
		/// </summary>
		private ResManager _resourceManager = null;
        private IWizardHostService _wizardHostService = null;
        private IModalWindow _modalWindow = null;
 
        /// <summary>
        /// Holds the library browser opened by ReadSharePointFolder; each folder click replaces it,
        /// and Dispose detaches MyOK and MyCancel before disposing it.
        /// </summary>
        private Browser.DialogWindow _sharePointBrowserWindow;
        private SharePointValidation _sharePointValidation = null;


		#endregion Fields


        #region constructor

		/// <summary>
		/// dataObj must be a PublishingServerEvent, since EventItem and WizardDefinition cast
		/// DataObject to that type.
		/// </summary>
		public CMSPublishingPageCopyTo(PersistableContainerObject dataObj)
			: base(dataObj)
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(CMSPublishingPageCopyTo_Loaded);
		}

		#endregion constructor


		#region Properties

		PublishingServerEventItem EventItem
		{
			// If DataObject is not a PublishingServerEvent, the as-cast yields null and reading
			// EventItem throws.
			get { return (this.DataObject as PublishingServerEvent).EventItem; }
		}

		public IWizardHostService WizardHost
		{
			get { return _wizardHostService; }
			set { _wizardHostService = value; }
		}

		public PublishingServerEventWizardDefinition WizardDefinition
		{
			// Yields null when the event's wizard definition is not a
			// PublishingServerEventWizardDefinition.
			get { return (((SourceCode.Workflow.Authoring.Event)(this.DataObject as PublishingServerEvent)).WizardDefinition as PublishingServerEventWizardDefinition); }
		}

        public SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation SharePointValidation
        {
            get
            {
                // Stays null until WizardHost is assigned, unless set directly; once built, it
                // keeps the EventItem and credential cache it was given.
                if (WizardHost != null && _sharePointValidation == null)
                {
                    _sharePointValidation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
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
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                }
                return _resourceManager;

			}
		}

		public System.Globalization.CultureInfo CultureInfo
		{
			get { return System.Globalization.CultureInfo.CurrentUICulture; }
		}

        #endregion Properties


        #region Methods

        protected override void  OnInitialized(EventArgs e)
        {
 	        base.OnInitialized(e);
        }

		/// <summary>
		/// Rebinds the boxes and refreshes the design-time link each time the page becomes active.
		/// </summary>
		protected override bool OnActivate()
		{
            LoadData();
            return base.OnActivate();
		}

		protected override bool OnDeactivate()
		{
            // Writes the boxes' fields back whenever the page is left, whether or not validation
            // ran.
            Save();
			return base.OnDeactivate();
		}

        /// <summary>
        /// Checks stop at the first failure, whose error is shown on that box; an earlier box's
        /// error is hidden as soon as it passes.
        /// </summary>
        protected override bool OnValidate()
        {
			if (!IsValidSharePointSite(false))
			{
                
				ShowK2Error(K2TxTCMSSharePointSite, SPSharedResources.errorInvalidSite);
				return false;
			}
			HideK2Error(K2TxTCMSSharePointSite);

			if (!IsValidSharePointList(false))
			{
                
				ShowK2Error(K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidLibrary);
                return false;
			}
            HideK2Error(K2TxTCMSSharePointFolder);


            // With field integration on, LoadData disables the page box, so the page name is not
            // checked.
            if (!EventItem.PublishingPage.K2FieldIntegration.Integrate)
            {
                // Only .aspx pages are accepted as the page name.
                Validation.StandardValidation.MimeType[] MimeTypeCollection = { Validation.StandardValidation.MimeType.ASPX };

                // The page is checked only when IsValueTypePartField reports true for the page
                // box's field.
                if (SharePointValidation.IsValueTypePartField(K2TxTCMSPage.K2Field))
                {
                    if (!IsValidSharePointListItem(true, MimeTypeCollection))
                    {
                        ShowK2Error(K2TxTCMSPage, SPSharedResources.errorInvalidPageName);
                        return false;
                    }
                    HideK2Error(K2TxTCMSPage);
                }

            }

            // Runs only after every check above has passed.
            Save();

            return base.OnValidate();
        }

        internal protected virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();
			// InitializePage needs this.Wizard for the context services, so it runs after the base
			// sets the context.
			InitializePage();
		}

		/// <summary>
		/// Owned objects are disposed only when disposing is true; the host, resource and
		/// validation references are cleared in both cases.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resourceManager != null) { _resourceManager.Dispose(); }
                if (_sharePointValidation != null) { _sharePointValidation.Dispose(); }

                if (_modalWindow != null) { _modalWindow.Dispose(); _modalWindow = null; }
                if (_sharePointBrowserWindow != null)
                {
                    // Removing with new delegate instances works because delegate equality
                    // compares target and method.
                    this._sharePointBrowserWindow.OKClicked -= new EventHandler(MyOK);
                    this._sharePointBrowserWindow.CancelClicked -= new EventHandler(MyCancel);
                    _sharePointBrowserWindow.Dispose(); this._sharePointBrowserWindow = null;
                }


				if (K2TxTCMSPage != null) { K2TxTCMSPage.Dispose(); K2TxTCMSPage = null; }
				if (K2TxTCMSSharePointFolder != null) { K2TxTCMSSharePointFolder.Dispose(); K2TxTCMSSharePointFolder = null; }
				if (K2TxTCMSSharePointSite != null) { K2TxTCMSSharePointSite.Dispose(); K2TxTCMSSharePointSite = null; }

				this.Loaded -= new RoutedEventHandler(CMSPublishingPageCopyTo_Loaded);
			}

			this._wizardHostService = null;
			this._resourceManager = null;
            this._sharePointValidation = null;

			base.Dispose(disposing);
		}

        #endregion Methods


        #region Eventhandlers

        private void CMSPublishingPageCopyTo_Loaded(object sender, RoutedEventArgs e)
		{
			
		}

        public void MyCancel(object sender, EventArgs e)
        {
        }

        public void MyOK(object sender, EventArgs e)
        {
            // Refreshes the design-time link once the library browser closes with OK.
            EvaluateDesignTimeLink();
        }

        private void CMDReadSharePointFolder_Click(object sender, RoutedEventArgs e)
        {
            // The site is required here, unlike the site check in OnValidate.
            bool result = IsValidSharePointSite(true);
            if (!result)
            { ShowK2Error(K2TxTCMSSharePointSite, SharePointValidation.ErrorMessage); return; }

            // The site resolved from the box and the definition's destination site becomes the
            // browser's SiteURL.
            ReadSharePointFolder(SharePointValidation.GetSharePointSite(K2TxTCMSSharePointSite, WizardDefinition.DestinationSharePointSite));
        }

        private void TxTDesignTimeValues_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Local copies go to the editors by ref, and the definition is updated only when the
            // result is OK.
            K2Field sharePointSite = WizardDefinition.DestinationSharePointSite;
            K2Field sharePointList = WizardDefinition.DestinationSharePointList;

            ModalWindowButtonTypes result = ModalWindowButtonTypes.OK;

            // Example: site has 1 part and list 0, so only the site editor opens; both non-empty
            // opens the list editor; with an empty site neither opens, result stays OK and the
            // unchanged values are written back.
            if (sharePointSite.Parts.Count != 0 && sharePointList.Parts.Count == 0)
            {
                result = SharePointValidation.EditSharePointSite(K2TxTCMSSharePointSite, ref sharePointSite);
            }
            else if (sharePointSite.Parts.Count != 0 && sharePointList.Parts.Count != 0)
            {
                result = SharePointValidation.EditSharePointList(K2TxTCMSSharePointSite, ref sharePointSite, K2TxTCMSSharePointFolder, ref sharePointList, Browser.BrowserType.DocumentLibraries);
            }

            if (result == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.DestinationSharePointSite = sharePointSite;
                WizardDefinition.DestinationSharePointList = sharePointList;
            }
        }

        private void CMDSharePointSiteTest_Click(object sender, RoutedEventArgs e)
        {
        	// Uses the page's own Wizard when set, otherwise the host's current wizard cast to
        	// PropertyWizard.
        	if(this.Wizard != null)
			{
				// Tests the design-time value typed in the site box with the event item's
				// credentials.
				WizardHelper.TestConnection(this.Wizard, K2TxTCMSSharePointSite.DesignTimeValue, EventItem.CredentialCache);
				return;
			}

			WizardHelper.TestConnection(WizardHost.CurrentWizard as PropertyWizard, K2TxTCMSSharePointSite.DesignTimeValue, EventItem.CredentialCache);
        }
        #endregion Eventhandlers


        #region Helpermethods

        private bool IsValidSharePointSite(bool required)
        {
            K2Field sharePointSite = WizardDefinition.DestinationSharePointSite;

            bool result = false;
            // The evaluator may replace sharePointSite; it is stored only on OK, so a failed check
            // leaves the definition unchanged.
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(K2TxTCMSSharePointSite, ref sharePointSite, required) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.DestinationSharePointSite = sharePointSite;
                result = true;
            }
            return result;
        }

        private bool IsValidSharePointList(bool required)
        {
            K2Field sharePointSite = WizardDefinition.DestinationSharePointSite;
            K2Field sharePointList = WizardDefinition.DestinationSharePointList;

            bool result = false;
            // Site and list are evaluated together for document libraries, and both are stored on
            // OK.
            if (SharePointValidation.EvaluateDesignTimeSharePointList(K2TxTCMSSharePointSite, ref sharePointSite, K2TxTCMSSharePointFolder, ref sharePointList, required, Browser.BrowserType.DocumentLibraries) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.DestinationSharePointSite = sharePointSite;
                WizardDefinition.DestinationSharePointList = sharePointList;
                result = true;
            }
            return result;
        }

        private bool IsValidSharePointListItem(bool required, Validation.StandardValidation.MimeType[] MimeTypeCollection)
        {
            return SharePointValidation.EvaluateDesignTimeSharePointListItem(K2TxTCMSPage, required, MimeTypeCollection);
        }

		private void InitializeResources()
		{
			ResourceManager.InitializeResources(this);    
		}
        
		/// <summary>
		/// Any exception while building or showing the browser is reported as an invalid site on
		/// the folder box.
		/// </summary>
		private void ReadSharePointFolder(K2Field sharePointSite)
		{
			try
			{

                _sharePointBrowserWindow = new Browser.DialogWindow(WizardHost);
                _sharePointBrowserWindow.Type = Browser.BrowserType.DocumentLibraries;
                // Limits the browser to pages libraries.
                _sharePointBrowserWindow.ListTemplateTypes = new SourceCode.SharePoint.WebServices.K2SPListTemplateType[] { 
	            																SourceCode.SharePoint.WebServices.K2SPListTemplateType.PagesLibrary};
                _sharePointBrowserWindow.SiteURL = sharePointSite;
                _sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
                // The chosen library is written into the folder box.
                _sharePointBrowserWindow.ResultField = K2TxTCMSSharePointFolder;
				_sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
                _sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
                _sharePointBrowserWindow.ReturnSelectedObject = true;
                // Blocks until the dialog closes; OK raises MyOK, which refreshes the link.
                _sharePointBrowserWindow.ShowDialog();

			}
			catch
			{
                ShowK2Error(K2TxTCMSSharePointFolder, SPSharedResources.errorInvalidSite);
			}
		}

		private void InitializePage()
		{
			this.PageHelpIndex = "20011";
			
			// Fields are bound by LoadData before InitializeK2 applies context services and box
			// settings; resources load last.
			LoadData();

			InitializeK2();
			InitializeResources();
		}
        
        private void Bind()
        {
			// Points each box at its field in the event item's page mapping.
			K2TxTCMSSharePointSite.K2Field = EventItem.PublishingPageMapping.PublishingServer.SharePointSite;
            K2TxTCMSSharePointFolder.K2Field = EventItem.PublishingPageMapping.PublishingServer.SharePointFolder;
            K2TxTCMSPage.K2Field = EventItem.PublishingPageMapping.SharePointPage;
        }
        
		private void LoadData()
        {
            Bind();

            // With integration on the page box is read-only; with it off the box is editable and
            // an empty mapped page is filled from the publishing page.
            if (EventItem.PublishingPage.K2FieldIntegration.Integrate)
            {
                K2TxTCMSPage.IsEnabled = false;
            }
            else
            {
                this.K2TxTCMSPage.IsEnabled = true;

                if (EventItem.PublishingPageMapping.SharePointPage.Parts.Count == 0)
                {
                    // Example: the mapping has 0 parts and the publishing page has 2, so the
                    // mapping gets those 2 and the box is rebound to show them; a mapping that
                    // already has parts is left as it is.
                    EventItem.PublishingPageMapping.SharePointPage.Parts.AddRange(((PublishingPageBase)EventItem.PublishingPage).SharePointPage.Parts.ToArray());
                    K2TxTCMSPage.K2Field = EventItem.PublishingPageMapping.SharePointPage;
                }
            }
			
            EvaluateDesignTimeLink();
        }
        
		private void InitializeK2()
		{
			// Only the site box registers the SharePointURL context service type.
			Shared.AddContextService(K2TxTCMSSharePointSite, this.Wizard, typeof(SharePointURL));
			Shared.SetK2TextboxProperties(K2TxTCMSSharePointSite, true, true, true, false);
			// Ties each box to its context browser button; the folder and page boxes below follow
			// the same pattern.
			K2TxTCMSSharePointSite.ContextBrowserButton = CMDK2CTXCMSSharePointSite;

			Shared.AddContextService(K2TxTCMSSharePointFolder, this.Wizard);
			Shared.SetK2TextboxProperties(K2TxTCMSSharePointFolder, true, false, false, true);
			K2TxTCMSSharePointFolder.ContextBrowserButton = CMDK2CTXCMSSharePointFolder;

			Shared.AddContextService(K2TxTCMSPage, this.Wizard);
            Shared.SetK2TextboxProperties(K2TxTCMSPage, true);
            K2TxTCMSPage.ContextBrowserButton = CMDK2CTXCMSPage;

		}

        private void EvaluateDesignTimeLink()
        {
            // Either destination site or destination list having any part shows the link.
            if (WizardDefinition.DestinationSharePointSite.Parts.Count != 0)
            {
                TxTDesignTimeValues.IsEnabled = true;
                TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            if (WizardDefinition.DestinationSharePointList.Parts.Count != 0)
            {
                TxTDesignTimeValues.IsEnabled = true;
                TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            TxTDesignTimeValues.IsEnabled = false;
            // Hidden keeps the link's layout space while it is not shown, unlike Collapsed.
            TxTDesignTimeValues.Visibility = System.Windows.Visibility.Hidden;
        }
      
		/// <summary>
		/// Always returns true.
		/// </summary>
		private bool Save()
		{
			// Copies each box's current field back into the event item's page mapping.
			EventItem.PublishingPageMapping.PublishingServer.SharePointSite = K2TxTCMSSharePointSite.K2Field;
            EventItem.PublishingPageMapping.PublishingServer.SharePointFolder = K2TxTCMSSharePointFolder.K2Field;
            EventItem.PublishingPageMapping.SharePointPage = K2TxTCMSPage.K2Field;
			return true;
		}


        #endregion Helpermethods
    }
}
