/*
 * Wizard page where the user picks a SharePoint site and, depending on the target type, a list, a
 * content type or a publishing site's moderation list, plus the forms technology, forms source and
 * default form type for the association and instantiation forms. OnSetPluginContext and OnActivate
 * copy values from the property wizard definition into the controls through LoadData, with
 * isLoading set so selection handlers don't write back. OnDeactivate writes the values back
 * through SaveData and rebuilds metadata. OnValidate checks the site and then the list, content
 * type or moderation list through SharePoint validation helpers, showing errors on the offending
 * text box. A browser dialog fills the list or content type box, and combo box changes push
 * choices into the definition and have the wizard's ProcessCommon switch pages.
 */
#region Using Directives

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.Mail.Resources;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
	/// <summary>
	/// Interaction logic for ConnectionSettingsPage.xaml
	/// </summary>
	public partial class ConnectionSettingsPage : WizardPage
    {
        #region member variables...

        /// <summary>
        /// Set from outside through the ProcessCommon property. SaveData calls UpdateMetadata on it
        /// for each target type, so it needs to be assigned before the page is left.
        /// </summary>
        private ProcessCommon _processCommon;
        private ResManager _resMngr;
        private WizardStatus _wizardStatus;
        /// <summary>
        /// Created in InitializeResources and recreated on every ShowSPBrowser call. Its OKClicked
        /// handler copies the chosen item back into txtList or txtContentType.
        /// </summary>
        private DialogWindow _browserDialog;

        /// <summary>
        /// RefreshDefaultFormTypes replaces this list with the one from WICommon.GetDefaultForms,
        /// so the initial capacity of 3 only matters until then.
        /// </summary>
        private System.Collections.Generic.List<DefaultForm> _defaultForms = new System.Collections.Generic.List<DefaultForm>(3);

        /// <summary>
        /// Remembers the forms source index separately for each technology.
        /// GetSelectedFormsTechnology restores it when the source combo has lost its selection
        /// after its items were rebuilt.
        /// </summary>
        private int _selectedASPIndex;
        private int _selectedIPIndex;
        /// <summary>
        /// True while OnSetPluginContext or OnActivate loads the page. The technology handler,
        /// ClearFormsSourceVariables and the Get helpers for source and default type return early
        /// while it is set, so programmatic selections are not written into the definition.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Set just before cboFormsTechnology_SelectionChanged reverts the selection itself. The
        /// SelectionChanged raised by that revert sees the flag, clears it and returns, so the
        /// revert is swallowed exactly once.
        /// </summary>
        private bool isReseting = false;
        /// <summary>
        /// Copied from the definition in LoadData. When true, changing the forms technology first
        /// shows a warning prompt.
        /// </summary>
        private bool wizardHasExecuted = false;
        /// <summary>
        /// Copied into the associated content type ID and list ID by SaveData.
        /// </summary>
        private string _contentTypeId = string.Empty;
        private System.Guid _listId = System.Guid.Empty;

        /// <summary>
        /// Design-time values for the site, list and content type. LoadData replaces them with
        /// fields bound to the property wizard definition. GetSharePointSite reads
        /// DesignTimeSiteURL, and IsValidContentType passes the site and content type fields by ref
        /// so the validator can replace them. Dispose releases all three.
        /// </summary>
        K2Field DesignTimeSiteURL = new K2Field();
        K2Field DesignTimeList = new K2Field();
        K2Field DesignTimeContentType = new K2Field();

        #endregion
		
		#region properties...

        internal ProcessCommon ProcessCommon
        {
            get { return _processCommon; }
            set { this._processCommon = value; }
        }

        /// <summary>
        /// The as cast yields null when the wizard's definition is of another type.
        /// </summary>
        private WFIntegrationWizardDefinition WizardDefinition
        {
            get
            {
                return Wizard.Definition as WFIntegrationWizardDefinition;
            }
        }

        /// <summary>
        /// Every data method reads and writes through this cast of DataObject. If DataObject is
        /// another type, the result is null and member access on it throws; inside LoadData that
        /// exception lands in the catch, which closes the wizard.
        /// </summary>
        private WFIntegrationPropertyWizardDefinition PropertyWizardDefinition
        {
            get
            {
                return DataObject as WFIntegrationPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// Created lazily on first access and disposed in Dispose. The string names the resource
        /// set that GetResString and InitializeResources read.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (this._resMngr == null)
                {
                    this._resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
                }
                return this._resMngr;
            }
        }

        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// Checks the two wizard types that can host this page; any other host gives null. The
        /// credential cache used by validation, browsing and SaveData is read from this value.
        /// </summary>
        public WizardData WizardData
        {
            get
            {
                if (this.Wizard is WorkflowIntegrationWizard)
                    return (this.Wizard as WorkflowIntegrationWizard).WizardData;
                else if (this.Wizard is WorkflowIntegrationPropertyWizard)
                    return (this.Wizard as WorkflowIntegrationPropertyWizard).WizardData;
                return null;
            }
        }

        public WizardStatus WizardStatus
        {
            get { return this._wizardStatus; }
            set { this._wizardStatus = value; }
        }
        #endregion

        #region constructor...

		/// <summary>
		/// Selection and click handlers are wired once, after InitializeComponent has created the
		/// controls. The help index set here is later replaced in LoadData according to the target
		/// type.
		/// </summary>
		public ConnectionSettingsPage(PersistableContainerObject obj)
            : base(obj)
		{
			this.InitializeComponent();

            // Wizard Help 
            PageHelpIndex = "06038";

            this.cboFormsTechnology.SelectionChanged += new SelectionChangedEventHandler(cboFormsTechnology_SelectionChanged);
            this.cboFormsSource.SelectionChanged += new SelectionChangedEventHandler(cboFormsSource_SelectionChanged);
            this.cboDefaultFormType.SelectionChanged += new SelectionChangedEventHandler(cboDefaultFormType_SelectionChanged);
            this.btnList.Click += new RoutedEventHandler(btnList_OnClick);
            this.btnContentType.Click += new RoutedEventHandler(btnContentType_OnClick);
            this.btnTestSiteURL.Click += new RoutedEventHandler(btnTestSiteURL_Click);
		}
		#endregion

        #region functions...

        #region wizard functions
        /// <summary>
        /// First setup of the page. InitializePage builds the combo items with ignoreExisting true,
        /// the list and content type rows are laid out, the design-time link is updated, and
        /// LoadData fills in the values. isLoading brackets all of it so the SelectionChanged
        /// events raised while filling the combos don't write back.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            isLoading = true;
            base.OnSetPluginContext();
            InitializePage();
            ToggleListOrContentType();
            CheckDesignTimeValuesForLink();
            LoadData();
            this.isLoading = false;
        }

        /// <summary>
        /// Reloads values each time the page is shown. isLoading covers only the layout and
        /// LoadData; the checkbox and button updates below come after it.
        /// </summary>
        protected override bool OnActivate()
        {
        	this.isLoading = true;

            ToggleListOrContentType();
            LoadData();
            AddHelpContext();

            this.isLoading = false;

            this.CheckDesignTimeValuesForLink();
            
            // The generate-forms checkbox defaults to checked but is cleared when the definition
            // reports that the wizard has already executed.
            this.chkGenerateForms.IsChecked = true;
            if (this.PropertyWizardDefinition.WizardHasExecuted)
            {
                this.chkGenerateForms.IsChecked = false;
            }

            // The context browse buttons that InitializeK2Controls attached to the list and
            // content type boxes start hidden. Each is shown only for the action that creates its
            // item: NewList for the list button, InheritNewContentType for the content type
            // button.
            this._btnContextList.Visibility = Visibility.Hidden;
            this._btnContentType.Visibility = Visibility.Hidden;
            if (this.PropertyWizardDefinition.SelectedAction == ActionTaken.NewList)
            {
                this._btnContextList.Visibility = Visibility.Visible;
            }

            if (this.PropertyWizardDefinition.SelectedAction == ActionTaken.InheritNewContentType)
            {
                this._btnContentType.Visibility = Visibility.Visible;
            }

            return true;
        }

        /// <summary>
        /// Writes the controls back into the definition before leaving. SaveData shows its own
        /// errors instead of throwing, so the page still returns true.
        /// </summary>
        protected override bool OnDeactivate()
        {
            SaveData();

            this._browserDialog.Dispose();
            return true;
        }

        /// <summary>
        /// Collects failures instead of stopping at the first, so a site error and a list or
        /// content type error can both be shown in one pass. For WorkflowGeneratedList, the
        /// moderation list lookup runs only after the site is valid, because it queries that site.
        /// </summary>
        protected override bool OnValidate()
        {
            bool isNotValid = false;

            if (!this.IsValidSite(false))
            {
                isNotValid = true;
            }

            if (this.PropertyWizardDefinition.TargetType == TargetTypes.ContentType)
            {
                if (!this.IsValidContentType())
                {
                    isNotValid = true;
                }
            }
            else if (this.PropertyWizardDefinition.TargetType == TargetTypes.List)
            {
                if (!this.IsValidList())
                {
                    isNotValid = true;
                }
            }
            else
            {
                if (!isNotValid && !this.VerifyModerationList())
                {
                    isNotValid = true;
                }
            }
            return !isNotValid;
        }


        /// <summary>
        /// K2 text box setup runs before base.OnInitialized, once per page instance. Dispose
        /// removes the AddingFieldPart handlers added there.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            // Initialize K2 controls
            this.InitializeK2Controls();
            base.OnInitialized(e);
        }

        /// <summary>
        /// The dialog's OKClicked handler is removed before the dialog is disposed. Each released
        /// member is then set to null, so ResMngr would build a new resource manager if it were
        /// read again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._browserDialog != null)
                {
                    this._browserDialog.OKClicked -= new System.EventHandler(_browserDialog_OKClicked);
                }

                // Browser
                if (this._browserDialog != null)
                {
                    this._browserDialog.Dispose();
                }
                this._browserDialog = null;

                // ResourceManager
                if (this._resMngr != null)
                {
                    this._resMngr.Dispose();
                }
                this._resMngr = null;

                if (this.DesignTimeSiteURL != null)
                {
                    this.DesignTimeSiteURL.Dispose();
                }
                this.DesignTimeSiteURL = null;

                if (this.DesignTimeContentType != null)
                {
                    this.DesignTimeContentType.Dispose();
                }
                this.DesignTimeContentType = null;

                if (this.DesignTimeList != null)
                {
                    this.DesignTimeList.Dispose();
                }
                this.DesignTimeList = null;

                // Removes the filters that InitializeK2Controls attached to the three SharePoint
                // text boxes.
                this.txtSiteURL.AddingFieldPart -= this.Textbox_AddingFieldPart;
                this.txtList.AddingFieldPart -= this.Textbox_AddingFieldPart;
                this.txtContentType.AddingFieldPart -= this.Textbox_AddingFieldPart;
            }
            base.Dispose(disposing);
        }

        #endregion // wizard functions
        
        #region data functions

        /// <summary>
        /// Fills the controls from the property wizard definition, and the order matters. The
        /// technology index is selected before RefreshFormsSources, which builds the source items
        /// from that index. The source is selected before ToggleDefaultFormsControls, which reads
        /// the source index. RefreshDefaultFormTypes(false) leaves the items built by
        /// InitializePage untouched.
        /// </summary>
        internal void LoadData()
        {
            try
            {
                // New design-time fields bound to the current definition are created on every
                // load.
                this.DesignTimeSiteURL = new K2Field(PropertyWizardDefinition);
                this.DesignTimeList = new K2Field(PropertyWizardDefinition);
                this.DesignTimeContentType = new K2Field(PropertyWizardDefinition);

                // The target type picks the info bar text and the help index. A type outside these
                // three leaves both unchanged.
                switch (this.PropertyWizardDefinition.TargetType)
                {
                    case TargetTypes.ContentType:
                        this.pageConnection.InfoBarContent = this.GetResString("pageConnectionContentType_InfoBarContent");
                        PageHelpIndex = "04013";
                        break;
                    case TargetTypes.List:
                        this.pageConnection.InfoBarContent = this.GetResString("pageConnectionPublish_InfoBarContent");
                        PageHelpIndex = "04003";
                        break;
                    case TargetTypes.WorkflowGeneratedList:
                        this.pageConnection.InfoBarContent = this.GetResString("pageConnectionList_InfoBarContent");
                        PageHelpIndex = "04012";
                        break;
                }

                // Only the site URL box is given the SharePointURL environment setting type; the
                // list and content type boxes get plain context services.
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.txtSiteURL, this.Wizard, typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL));
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.txtList, this.Wizard);
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.txtContentType, this.Wizard);

                this.txtSiteURL.K2Field = this.PropertyWizardDefinition.SiteURL;

                // Only the box for the active target is loaded, with a clone of the definition's
                // name or title field. SaveData assigns the text box field back.
                if (this.PropertyWizardDefinition.TargetType == TargetTypes.ContentType)
                {
                    this.txtContentType.K2Field = this.PropertyWizardDefinition.AssociatedContentType.Name.Clone<K2Field>();
                }
                else // List or WorkflowGeneratedList
                {
                    this.txtList.K2Field = this.PropertyWizardDefinition.AssociatedList.Title.Clone<K2Field>();
                }

                this.chkUpdateSiteAndContentTypes.IsChecked = this.PropertyWizardDefinition.UpdateInheritedContentTypes;

                // Technology, then source, then default type: each step reads the combo set by the
                // step before it.
                this.RefreshFormsTechnologies(false);
                this.SetSelectedFormsTechnology();
                this.RefreshFormsSources(false);
                this.SetSelectedFormsSource();

                this.ToggleDefaultFormsControls();
                this.RefreshDefaultFormTypes(false);
                this.SetSelectedDefaultFormsType();

                if (this.PropertyWizardDefinition != null) 
                    this.wizardHasExecuted = this.PropertyWizardDefinition.WizardHasExecuted;
            }
            catch
            {
                // Display error
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle, Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorLoadAction), ModalWindowButtonTypes.Close);
                // Any failure while loading shows a generic load error and closes the wizard host,
                // passing false.
                Wizard.Host.Close(false);
            }
        }

        /// <summary>
        /// Writes the text boxes back according to the target type. For List and ContentType, the
        /// metadata XML is rebuilt only when SharePoint confirms the item exists, but
        /// ProcessCommon.UpdateMetadata runs either way with whatever MetaData holds. The forms
        /// selections are written last for every target type.
        /// </summary>
        private void SaveData()
        {
            try
            {
                this.PropertyWizardDefinition.SiteURL = this.txtSiteURL.K2Field;

                if (this.PropertyWizardDefinition.TargetType == TargetTypes.ContentType)
                {
                    this.PropertyWizardDefinition.AssociatedContentType.Name = this.txtContentType.K2Field;
                    this.PropertyWizardDefinition.AssociatedContentType.ID = this._contentTypeId;

                    // look up the metadata and store it
                    using (SharePointValidation sv = new SharePointValidation(this.WizardData.GlobalCredentialCache))
                    {
                        if (sv.IsContentType(this.PropertyWizardDefinition.SiteURL, this.PropertyWizardDefinition.AssociatedContentType.Name))
                        {
                            this.PropertyWizardDefinition.BuildMetaDataXML();
                        }
                    }

                    this.ProcessCommon.UpdateMetadata(this.PropertyWizardDefinition.MetaData);

                    // GetValueOrDefault(false) turns an indeterminate checkbox, whose value is
                    // null, into false.
                    this.PropertyWizardDefinition.UpdateInheritedContentTypes = this.chkUpdateSiteAndContentTypes.IsChecked.GetValueOrDefault(false);
                }

                if (this.PropertyWizardDefinition.TargetType == TargetTypes.List)
                {
                    this.PropertyWizardDefinition.AssociatedList.Title = this.txtList.K2Field;
                    this.PropertyWizardDefinition.AssociatedList.ID = this._listId;
                    using (SharePointValidation sv = new SharePointValidation(this.WizardData.GlobalCredentialCache))
                    {
                        if (sv.IsList(this.PropertyWizardDefinition.SiteURL, this.PropertyWizardDefinition.AssociatedList.Title))
                        {
                            this.PropertyWizardDefinition.BuildMetaDataXML();
                        }
                    }

                    this.ProcessCommon.UpdateMetadata(this.PropertyWizardDefinition.MetaData);
                }

                if (this.PropertyWizardDefinition.TargetType == TargetTypes.WorkflowGeneratedList)
                {
                    // For the moderation library target, the list title is a fresh field holding a
                    // single value part from the resource, not the list text box. Metadata is
                    // rebuilt without any SharePoint check.
                    var moderationLib = new K2Field();
                    moderationLib.Parts.Add(new ValueTypePart(Resource.varModerationLib));
                    this.PropertyWizardDefinition.AssociatedList.Title = moderationLib.Clone<K2Field>();

                    this.PropertyWizardDefinition.BuildMetaDataXML();

                    this.ProcessCommon.UpdateMetadata(this.PropertyWizardDefinition.MetaData);
                }

                // These three run for every target. The source and default type helpers return
                // early if isLoading is set.
                this.GetSelectedFormsTechnology();
                this.GetSelectedFormsSource();
                this.GetSelectedDefautFormsSource();
            }
            catch (System.Exception ex)
            {
                // Save errors include the full exception text and are only displayed; nothing is
                // rethrown, so OnDeactivate still completes.
                string errorText = string.Format(Resource.errorUnknownErrorLoadingData, Resource.errorSaveAction, ex.ToString());
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle, errorText, ModalWindowButtonTypes.Close);
            }
        }

        /// <summary>
        /// After the forms source changes, resets the association and instantiation forms and their
        /// ASP.NET page generation properties: collections are emptied, strings set to null, the
        /// source set to None and the technology to ASP.NET. Skipped during loading and when the
        /// source combo has no selected item.
        /// </summary>
        private void ClearFormsSourceVariables()
        {
            if (isLoading)
                return;

            if (((ComboBox)cboFormsSource).SelectedItem == null)
                return;

            PropertyWizardDefinition.ASPNETAssociationPageGenerationProperties.DataFields.Clear();
            PropertyWizardDefinition.ASPNETAssociationPageGenerationProperties.XmlFields.Clear();
            PropertyWizardDefinition.ASPNETAssociationPageGenerationProperties.SmartObjects.Clear();
            PropertyWizardDefinition.ASPNETAssociationPageGenerationProperties.WorkflowName = null;
            PropertyWizardDefinition.ASPNETAssociationPageGenerationProperties.WebSitePath = null;
            PropertyWizardDefinition.ASPNETAssociationPageGenerationProperties.Service = null;
            PropertyWizardDefinition.ASPNETAssociationPageGenerationProperties.Server = null;
            PropertyWizardDefinition.ASPNETAssociationPageGenerationProperties.PageTitle = null;
            PropertyWizardDefinition.ASPNETAssociationPageGenerationProperties.PageName = null;

            PropertyWizardDefinition.AssociationForm.AssemblyPath = null;
            PropertyWizardDefinition.AssociationForm.DefaultFormType = default(DefaultFormTypes);
            PropertyWizardDefinition.AssociationForm.FormsSource = FormsSources.None;
            PropertyWizardDefinition.AssociationForm.FormsTechnology = FormsTechnologies.ASPNET;
            PropertyWizardDefinition.AssociationForm.PagePath = null;
            PropertyWizardDefinition.AssociationForm.PageType = ASPXPageTypes.Association;
            PropertyWizardDefinition.AssociationForm.URL = null;

            PropertyWizardDefinition.ASPNETInstantiationPageGenerationProperties.DataFields.Clear();
            PropertyWizardDefinition.ASPNETInstantiationPageGenerationProperties.XmlFields.Clear();
            PropertyWizardDefinition.ASPNETInstantiationPageGenerationProperties.SmartObjects.Clear();
            PropertyWizardDefinition.ASPNETInstantiationPageGenerationProperties.WorkflowName = null;
            PropertyWizardDefinition.ASPNETInstantiationPageGenerationProperties.WebSitePath = null;
            PropertyWizardDefinition.ASPNETInstantiationPageGenerationProperties.Service = null;
            PropertyWizardDefinition.ASPNETInstantiationPageGenerationProperties.Server = null;
            PropertyWizardDefinition.ASPNETInstantiationPageGenerationProperties.PageTitle = null;
            PropertyWizardDefinition.ASPNETInstantiationPageGenerationProperties.PageName = null;

            PropertyWizardDefinition.InstantiationForm.AssemblyPath = null;
            PropertyWizardDefinition.InstantiationForm.DefaultFormType = default(DefaultFormTypes);
            PropertyWizardDefinition.InstantiationForm.FormsSource = FormsSources.None;
            PropertyWizardDefinition.InstantiationForm.FormsTechnology = FormsTechnologies.ASPNET;
            PropertyWizardDefinition.InstantiationForm.PagePath = null;
            PropertyWizardDefinition.InstantiationForm.PageType = ASPXPageTypes.Association;
            PropertyWizardDefinition.InstantiationForm.URL = null;
        }
        #endregion // data functions

        private string GetResString(string field)
        {
            return ResMngr.GetString(field);
        }

        #region initialize...
        /// <summary>
        /// Called from OnSetPluginContext. The true arguments let the technology and default form
        /// type combos build their items.
        /// </summary>
        private void InitializePage()
        {
            this.InitializeResources();
            this.ToggleListOrContentType();
            this.RefreshFormsTechnologies(true);
            this.RefreshFormsSources(true);
            this.RefreshDefaultFormTypes(true);
        }

        /// <summary>
        /// The forms source controls appear only in advanced mode. The default form controls are
        /// re-evaluated afterwards because ToggleDefaultFormsControls hides them whenever the
        /// source combo is not visible.
        /// </summary>
        internal void ToggleControlsForWizardMode()
        {
            if (this.PropertyWizardDefinition.RunInAdvancedMode)
            {
                this.txbFormsSource.Visibility = Visibility.Visible;
                this.cboFormsSource.Visibility = Visibility.Visible;
            }
            else
            {
                this.txbFormsSource.Visibility = Visibility.Collapsed;
                this.cboFormsSource.Visibility = Visibility.Collapsed;
            }

            this.ToggleDefaultFormsControls();
        }

        /// <summary>
        /// Each call first restores both rows to Auto height with spacers of 6, because an earlier
        /// call for another target type may have zeroed them. ContentType keeps both rows. List
        /// zeroes the second row and its spacer. WorkflowGeneratedList zeroes both rows and
        /// relabels the site caption as a publishing site URL.
        /// </summary>
        internal void ToggleListOrContentType()
        {
            this.txbSPSiteURL.Text = Resource.txbSPSiteURL;

            this.rowList1.Height = GridLength.Auto;
            this.rowSpacer1.Height = new GridLength(6);
            this.rowList2.Height = GridLength.Auto;
            this.rowSpacer2.Height = new GridLength(6);

            if (this.PropertyWizardDefinition.TargetType == TargetTypes.ContentType)
            {
                this.txbContentType.Visibility = Visibility.Visible;
                this.btnContentType.Visibility = Visibility.Visible;
                this.txtContentType.Visibility = Visibility.Visible;
                this.chkUpdateSiteAndContentTypes.Visibility = Visibility.Visible;

                this.txbList.Visibility = Visibility.Hidden;
                this.btnList.Visibility = Visibility.Hidden;
                this.txtList.Visibility = Visibility.Hidden;
            }
            else if (this.PropertyWizardDefinition.TargetType == TargetTypes.List)
            {
                this.txbContentType.Visibility = Visibility.Hidden;
                this.btnContentType.Visibility = Visibility.Hidden;
                this.txtContentType.Visibility = Visibility.Hidden;
                this.chkUpdateSiteAndContentTypes.Visibility = Visibility.Hidden;

                this.txbList.Visibility = Visibility.Visible;
                this.btnList.Visibility = Visibility.Visible;
                this.txtList.Visibility = Visibility.Visible;

                this.rowList2.Height = new GridLength(0);
                this.rowSpacer2.Height = new GridLength(0);
            }
            else // this.PropertyWizardDefinition.TargetType == TargetTypes.WorkflowGeneratedList
            {
                this.txbSPSiteURL.Text = Resource.labelPublishingSiteURL;

                this.txbContentType.Visibility = Visibility.Hidden;
                this.btnContentType.Visibility = Visibility.Hidden;
                this.txtContentType.Visibility = Visibility.Hidden;
                this.chkUpdateSiteAndContentTypes.Visibility = Visibility.Hidden;

                this.txbList.Visibility = Visibility.Hidden;
                this.btnList.Visibility = Visibility.Hidden;
                this.txtList.Visibility = Visibility.Hidden;

                this.rowList1.Height = new GridLength(0);
                this.rowSpacer1.Height = new GridLength(0);
                this.rowList2.Height = new GridLength(0);
                this.rowSpacer2.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// The default form type picker shows only when the source combo is visible and its first
        /// item is selected. Index 0 is the use-default entry in both the ASP.NET and the IP item
        /// lists that RefreshFormsSources builds.
        /// </summary>
        private void ToggleDefaultFormsControls()
        {
            if (this.cboFormsSource.Visibility == Visibility.Visible &&
                this.cboFormsSource.SelectedIndex == 0) // Use default forms
            {
                this.txbDefaultFormType.Visibility = Visibility.Visible;
                this.cboDefaultFormType.Visibility = Visibility.Visible;
            }
            else
            {
                this.txbDefaultFormType.Visibility = Visibility.Collapsed;
                this.cboDefaultFormType.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Applies the page resources, creates the browser dialog with its OKClicked handler, and
        /// wires mouse handlers so the design-time values text block behaves like a link.
        /// </summary>
        private void InitializeResources()
        {
            // Page resources
            ResMngr.InitializeResources(this);

            #region widget initialization...
            // browse initialization
            this._browserDialog = new DialogWindow(this.Wizard.Host);
            this._browserDialog.OKClicked += new System.EventHandler(_browserDialog_OKClicked);

            // Setup Design Time Values
            this.txbSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
            this.txbSetupDesignTimeValues.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.txbSetupDesignTimeValues_MouseLeftButtonUp);
            this.txbSetupDesignTimeValues.MouseEnter += new System.Windows.Input.MouseEventHandler(this.txbSetupDesignTimeValues_MouseEnter);
            this.txbSetupDesignTimeValues.MouseLeave += new System.Windows.Input.MouseEventHandler(this.txbSetupDesignTimeValues_MouseLeave);
            #endregion // widget initialization
        }

        /// <summary>
        /// Each of the three SharePoint text boxes gets the shared K2 properties, a styled context
        /// browse button and the AddingFieldPart filter that Dispose later removes.
        /// </summary>
        private void InitializeK2Controls()
        {
            // SharePoint tree
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this.txtSiteURL, true);
            this._btnContextSiteURL.Style = ((Style)(this.FindResource("K2ContextBrowserButtonStyle")));
            this.txtSiteURL.ContextBrowserButton = this._btnContextSiteURL;
            this.txtSiteURL.AddingFieldPart += new AddingPartHandler(this.Textbox_AddingFieldPart);

            // SharePoint tree
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this.txtList, true);
            this._btnContextList.Style = ((Style)(this.FindResource("K2ContextBrowserButtonStyle")));
            this.txtList.ContextBrowserButton = this._btnContextList;
            this.txtList.AddingFieldPart += new AddingPartHandler(this.Textbox_AddingFieldPart);

            // SharePoint tree
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this.txtContentType, true);
            this._btnContentType.Style = ((Style)(this.FindResource("K2ContextBrowserButtonStyle")));
            this.txtContentType.ContextBrowserButton = this._btnContentType;
            this.txtContentType.AddingFieldPart += new AddingPartHandler(this.Textbox_AddingFieldPart);
        }

        /// <summary>
        /// Adds the ASP.NET and IP entries only when the combo is empty and ignoreExisting is true,
        /// so repeated calls never duplicate them. The other methods rely on this order: index 0 is
        /// ASP.NET and index 1 is IP.
        /// </summary>
        private void RefreshFormsTechnologies(bool ignoreExisting)
        {
            if (this.cboFormsTechnology.Items.Count == 0 & ignoreExisting)
            {
                this.cboFormsTechnology.Items.Clear();
                this.cboFormsTechnology.Items.Add(Resource.labelASPNETFormsType);
                this.cboFormsTechnology.Items.Add(Resource.labelIPFormsType);
            }
        }

        /// <summary>
        /// Rebuilds the source items for the selected technology. ASP.NET gets three items: default
        /// pages, network share and generate pages. IP gets one item, default forms. Clearing the
        /// items drops the current selection; GetSelectedFormsTechnology later restores it from the
        /// remembered index.
        /// </summary>
        private void RefreshFormsSources(bool ignoreExisting)
        {
            this.cboFormsSource.Items.Clear();

            if (this.cboFormsTechnology.SelectedIndex == 0) // ASP.NET
            {
                this.cboFormsSource.Items.Add(Resource.labelUseDefaultPages);
                this.cboFormsSource.Items.Add(Resource.labelNetworkShare);
                this.cboFormsSource.Items.Add(Resource.labelGeneratePages);
            }
            else
            {
                this.cboFormsSource.Items.Add(Resource.labelUseDefaultForms);
            }

            // Override custom forms
            if (PropertyWizardDefinition.AssociationForm.FormsSource == FormsSources.SharePointServer)
            {
                this.cboFormsSource.Items.Add(Resource.labelSharePointServer);
                this.cboFormsTechnology.IsEnabled = false;
                this.cboFormsSource.IsEnabled = false;
            }
        }

        /// <summary>
        /// With ignoreExisting false, nothing happens. Otherwise the items are rebuilt from the
        /// default association forms for the chosen technology, entries without a name are skipped,
        /// and the first item is selected. Because of the skipping, combo indices need not match
        /// _defaultForms indices.
        /// </summary>
        private void RefreshDefaultFormTypes(bool ignoreExisting)
        {
            if (ignoreExisting)
            {
                this.cboDefaultFormType.Items.Clear();

                FormsTechnologies formsTechnology = FormsTechnologies.ASPNET;
                
                if (this.cboFormsTechnology.SelectedIndex == 1)
                        formsTechnology = FormsTechnologies.IP;

                this._defaultForms = WICommon.GetDefaultForms(formsTechnology, FormPageTypes.Association);

                foreach (DefaultForm defaultForm in this._defaultForms)
                {
                    if (defaultForm.Name != null)
                    {
                        this.cboDefaultFormType.Items.Add(defaultForm.Name);
                    }
                }

                this.cboDefaultFormType.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Any technology other than ASP.NET selects index 1, the IP entry.
        /// </summary>
        private void SetSelectedFormsTechnology()
        {
            if (this.PropertyWizardDefinition.FormsTechnology == FormsTechnologies.ASPNET)
            {
                this.cboFormsTechnology.SelectedIndex = 0;
            }
            else // IP
            {
                this.cboFormsTechnology.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Selects by matching the localized label text through SetSelectedItem; a label missing
        /// from the current items leaves the selection unchanged. RefreshFormsSources does not add
        /// labelUseProjectSystem, so a ProjectSystem source keeps whatever was selected.
        /// </summary>
        private void SetSelectedFormsSource()
        {
            if (this.PropertyWizardDefinition.AssociationForm.FormsSource == FormsSources.DefaultPages)
            {
                if (this.cboFormsTechnology.SelectedIndex == 0) // ASP.NET
                {
                    SetSelectedItem(Resource.labelUseDefaultPages);
                }
                else // IP
                {
                    SetSelectedItem(Resource.labelUseDefaultForms);
                }
            }
            if (this.PropertyWizardDefinition.AssociationForm.FormsSource == FormsSources.NetworkShare)
            {
                SetSelectedItem(Resource.labelNetworkShare);
            }
            if (this.PropertyWizardDefinition.AssociationForm.FormsSource == FormsSources.GeneratePages)
            {
                SetSelectedItem(Resource.labelGeneratePages);
            }
            if (this.PropertyWizardDefinition.AssociationForm.FormsSource == FormsSources.ProjectSystem)
            {
                SetSelectedItem(Resource.labelUseProjectSystem);
            }
            if (this.PropertyWizardDefinition.AssociationForm.FormsSource == FormsSources.SharePointServer)
            {
                SetSelectedItem(Resource.labelSharePointServer);
            }
        }

        /// <summary>
        /// Maps the saved default type to a fixed index: 0 for the ASP.NET default form and 1 for
        /// the DHTML default form. Any other value keeps the current selection.
        /// </summary>
        private void SetSelectedDefaultFormsType()
        {
            switch (this.PropertyWizardDefinition.AssociationForm.DefaultFormType)
            {
                case DefaultFormTypes.ASPNETDefaultForm:
                    this.cboDefaultFormType.SelectedIndex = 0;
                    break;
                case DefaultFormTypes.DHTMLDefaultForm:
                    this.cboDefaultFormType.SelectedIndex = 1;
                    break;
            }
        }
        #endregion // initialize

        #region process...
        /// <summary>
        /// Writes the chosen technology to the definition and to both forms. If the source combo
        /// lost its selection while its items were rebuilt, the index last used with this
        /// technology is restored first. Example: choosing network share (1) under ASP.NET,
        /// switching to IP and then back to ASP.NET reselects index 1. The current index is then
        /// remembered again.
        /// </summary>
        private void GetSelectedFormsTechnology()
        {
            if (this.cboFormsTechnology.SelectedIndex == 0) // ASP.NET
            {
                if (this.cboFormsSource.SelectedIndex == -1)
                {
                    this.cboFormsSource.SelectedIndex = this._selectedASPIndex;
                }

                this.PropertyWizardDefinition.AssociationForm.FormsTechnology = FormsTechnologies.ASPNET;
                this.PropertyWizardDefinition.InstantiationForm.FormsTechnology = FormsTechnologies.ASPNET;
                this.PropertyWizardDefinition.FormsTechnology = FormsTechnologies.ASPNET;

                this._selectedASPIndex = this.cboFormsSource.SelectedIndex;
            }
            else
            {
                if (this.cboFormsSource.SelectedIndex == -1)
                {
                    this.cboFormsSource.SelectedIndex = this._selectedIPIndex;
                }

                this.PropertyWizardDefinition.FormsTechnology = FormsTechnologies.IP;
                this.PropertyWizardDefinition.AssociationForm.FormsTechnology = FormsTechnologies.IP;
                this.PropertyWizardDefinition.InstantiationForm.FormsTechnology = FormsTechnologies.IP;

                this._selectedIPIndex = this.cboFormsSource.SelectedIndex;
            }
        }

        /// <summary>
        /// Maps the selected label back to a FormsSource on both the definition and its association
        /// form. It compares the exact text against the same resource labels RefreshFormsSources
        /// used, so a label that matches nothing changes nothing. Returns early while loading or
        /// when nothing is selected.
        /// </summary>
        private void GetSelectedFormsSource()
        {
            if (this.isLoading)
                return;

            if (((ComboBox)cboFormsSource).SelectedItem == null)
                return;

            string formsSource = ((ComboBox)cboFormsSource).SelectedItem.ToString();

            if (formsSource == Resource.labelUseDefaultPages || formsSource == Resource.labelUseDefaultForms)
            {
                this.PropertyWizardDefinition.AssociationForm.FormsSource = FormsSources.DefaultPages;
                this.PropertyWizardDefinition.FormsSource = FormsSources.DefaultPages;
            }
            if (formsSource == Resource.labelNetworkShare)
            {
                this.PropertyWizardDefinition.AssociationForm.FormsSource = FormsSources.NetworkShare;
                this.PropertyWizardDefinition.FormsSource = FormsSources.NetworkShare;
            }
            if (formsSource == Resource.labelUseProjectSystem)
            {
                this.PropertyWizardDefinition.AssociationForm.FormsSource = FormsSources.ProjectSystem;
                this.PropertyWizardDefinition.FormsSource = FormsSources.ProjectSystem;
            }
            if (formsSource == Resource.labelSharePointServer)
            {
                this.PropertyWizardDefinition.AssociationForm.FormsSource = FormsSources.SharePointServer;
                this.PropertyWizardDefinition.FormsSource = FormsSources.SharePointServer;
            }
            if (formsSource == Resource.labelGenerateForms || formsSource == Resource.labelGeneratePages)
            {
                this.PropertyWizardDefinition.AssociationForm.FormsSource = FormsSources.GeneratePages;
                this.PropertyWizardDefinition.FormsSource = FormsSources.GeneratePages;
            }
        }

        /// <summary>
        /// Index 0 maps to the ASP.NET default form and 1 to the DHTML default form, mirroring
        /// SetSelectedDefaultFormsType. Any other index, including -1, leaves the value unchanged.
        /// </summary>
        private void GetSelectedDefautFormsSource()
        {
            if (this.isLoading)
                return;

            switch (this.cboDefaultFormType.SelectedIndex)
            {
                case 0: // ASP.NET
                    this.PropertyWizardDefinition.AssociationForm.DefaultFormType = DefaultFormTypes.ASPNETDefaultForm;
                    break;
                case 1:
                    this.PropertyWizardDefinition.AssociationForm.DefaultFormType = DefaultFormTypes.DHTMLDefaultForm;
                    break;
            }
        }
        #endregion // process

        internal void DisableEnableBrowseButtons(bool enabled)
        {
            this.btnContentType.IsEnabled = enabled;
            this.btnList.IsEnabled = enabled;
        }

        #region browser...
        /// <summary>
        /// Opens the SharePoint browser only after the site validates. A new dialog is built on
        /// each call, and its site is resolved through GetSharePointSite using the design-time site
        /// field. Errors appear on the site box, and the wait cursor is reset in finally.
        /// </summary>
        private void ShowSPBrowser(K2TextBox returnK2TextBox, BrowserType type, bool viewHidden, bool returnSelectedObject, bool includeRootWebContentTypes)
        {
            Wizard.Host.ChangeMouseCursorToWaiting();

            try
            {
                if (this.IsValidSite(false))
                {
                    if (this._browserDialog != null)
                    {
                        // Removing with a new delegate instance works because delegates compare
                        // equal by target and method.
                        this._browserDialog.OKClicked -= new System.EventHandler(_browserDialog_OKClicked);
                        this._browserDialog.Dispose();
                    }
                    this._browserDialog = new DialogWindow(Wizard.Host);
                    this._browserDialog.OKClicked += new System.EventHandler(_browserDialog_OKClicked);
                    this._browserDialog.Type = type;

                    using (SharePointValidation sv = new SharePointValidation(Wizard.Host, this.PropertyWizardDefinition, this.WizardData.GlobalCredentialCache))
                    {
                        this._browserDialog.SiteURL = sv.GetSharePointSite(this.txtSiteURL, this.DesignTimeSiteURL);
                    }
                    this._browserDialog.CredentialCache = this.WizardData.GlobalCredentialCache;
                    this._browserDialog.ResultField = returnK2TextBox;
                    this._browserDialog.ViewHidden = viewHidden;
                    this._browserDialog.ReturnSelectedObject = returnSelectedObject;
                    this._browserDialog.IncludeRootWebContentTypes = includeRootWebContentTypes;
                    // These options are set on every call; external lists are excluded whatever
                    // the browser type.
                    this._browserDialog.ExcludeExternalLists = true;

                    this._browserDialog.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                base.ShowK2Error(this.txtSiteURL, ex.Message);
            }
            finally
            {
                this._browserDialog.Dispose();
                Wizard.Host.ResetMouseCursor();
            }
        }
        #endregion // browse

        /// <summary>
        /// Looks up the moderation list of the publishing site at the site box's design-time value.
        /// If the list is found, the list box's field is replaced by the list title as its only
        /// part. If it is not found or the lookup fails, an error goes on the site box and
        /// validation fails. An exception whose message contains InvalidPublishingWeb shows the
        /// resource message instead of the raw text.
        /// </summary>
        private bool VerifyModerationList()
        {
            Wizard.Host.ChangeMouseCursorToWaiting();
            SourceCode.Workflow.SharePoint.Common.PublishingService ps = new SourceCode.Workflow.SharePoint.Common.PublishingService(this.txtSiteURL.DesignTimeValue);

            try
            {
                
                var moderationList = ps.GetModerationList(this.WizardData.GlobalCredentialCache, false, false, false);
                
                if (moderationList == null)
                {
                    base.ShowK2Error(this.txtSiteURL, "Moderation list not found. The site is not a publishing site. Select a different site and try again.");
                    return false;
                }
                else
                {
                    this.txtList.K2Field.Parts.Clear();
                    this.txtList.K2Field.Parts.Add(moderationList.Title);
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                if (ex.Message.IndexOf("InvalidPublishingWeb") > -1)
                {
                    base.ShowK2Error(this.txtSiteURL, Resource.errorInvalidPublishingWeb);    
                }
                else
                {
                    base.ShowK2Error(this.txtSiteURL, ex.Message);
                }
                return false;
            }
            finally
            {
                // The publishing service and the wait cursor are released whatever the outcome.
                ps.Dispose();
                Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Shows a warning dialog with a Close button; the last text passed is the PagesNotAllValid
        /// resource from the mail wizard resources.
        /// </summary>
        private void ShowMessage(string title, string message)
        {
            ModalWindow.ShowMessage(Wizard.Host.WindowHandle,
                ModalWindowIconTypes.Warning,
                title,
                message,
                SourceCode.Workflow.Wizards.Mail.Resources.Resource.PagesNotAllValid,
                ModalWindowButtonTypes.Close);
        }

        /// <summary>
        /// Selects the first item whose text equals value exactly. With no match, the current
        /// selection is left as it is.
        /// </summary>
        private void SetSelectedItem(string value)
        {
            for (int i = 0; i < this.cboFormsSource.Items.Count; i++)
            {
                if (this.cboFormsSource.Items[i].ToString() == value)
                {
                    this.cboFormsSource.SelectedIndex = i;
                    break;
                }
            }
        }

        private void AddHelpContext()
        {
        }

        /// <summary>
        /// Any host that isn't a WorkflowIntegrationWizard is treated as the property wizard when
        /// asking ProcessCommon to switch pages.
        /// </summary>
        private void SwitchPages()
        {
            if (this.Wizard is WorkflowIntegrationWizard)
            {
                (this.Wizard as WorkflowIntegrationWizard).ProcessCommon.SwitchPages();
            }
            else
            {
                (this.Wizard as WorkflowIntegrationPropertyWizard).ProcessCommon.SwitchPages();
            }
        }

        /// <summary>
        /// Validates the site text box and shows the validator's error message on that box. On
        /// success, the visibility of the design-time link is refreshed.
        /// </summary>
        private bool IsValidSite(bool pingURL)
        {
            using (SharePointValidation sv = new SharePointValidation(Wizard.Host, this.PropertyWizardDefinition, this.WizardData.GlobalCredentialCache))
            {
                if (!sv.IsSite(this.txtSiteURL))
                {
                    base.ShowK2Error(this.txtSiteURL, sv.ErrorMessage);
                    return false;
                }
            }
            CheckDesignTimeValuesForLink();
            return true;
        }

        private bool IsValidList()
        {
            // WorkflowGeneratedList targets skip the list check, because SaveData sets their list
            // to the moderation library. Other targets check the list against the resolved site
            // and report errors on the list box.
            if (this.PropertyWizardDefinition.TargetType != TargetTypes.WorkflowGeneratedList)
            {
                using (SharePointValidation sv = new SharePointValidation(Wizard.Host, this.PropertyWizardDefinition, this.WizardData.GlobalCredentialCache))
                {
                    K2Field sharePointSite = sv.GetSharePointSite(this.txtSiteURL, this.DesignTimeSiteURL);

                    if (!sv.IsList(sharePointSite, this.txtList.K2Field))
                    {
                        base.ShowK2Error(this.txtList, sv.ErrorMessage);
                        return false;
                    }
                }
            }

            CheckDesignTimeValuesForLink();
            return true;
        }

        /// <summary>
        /// Three steps in order: the content type exists on the resolved site, its parent ID is not
        /// the rejected one, and the design-time values can be resolved. Errors are shown on
        /// txtContentType.
        /// </summary>
        private bool IsValidContentType()
        {
            // The first step uses the site returned by GetSharePointSite to confirm that the
            // content type exists.
            using (SharePointValidation sv = new SharePointValidation(Wizard.Host, this.PropertyWizardDefinition, this.WizardData.GlobalCredentialCache))
            {
                K2Field sharePointSite = sv.GetSharePointSite(this.txtSiteURL, this.DesignTimeSiteURL);

                if (!sv.IsContentType(sharePointSite, this.txtContentType.K2Field))
                {
                    base.ShowK2Error(this.txtContentType, sv.ErrorMessage);
                    return false;
                }
            }

            //check that content type is inherited from and not an abstract
            string siteURL = string.Empty;
            // The site is resolved a second time to get its design-time URL string for the content
            // types service.
            using (SharePointValidation sv = new SharePointValidation(Wizard.Host, this.PropertyWizardDefinition, this.WizardData.GlobalCredentialCache))
            {
                siteURL = sv.GetSharePointSite(this.txtSiteURL, this.DesignTimeSiteURL).DesignTimeValue;
            }

            using (SourceCode.Workflow.SharePoint.Common.ContentTypes cts = new SourceCode.Workflow.SharePoint.Common.ContentTypes(siteURL))
            {
                var contentType = cts.GetContentType(this.txtContentType.DesignTimeValue, true, false, false, this.WizardData.GlobalCredentialCache);

                // A content type whose parent has this fixed ID is rejected, with the message
                // shown on the content type box.
                if (contentType.Parent.ID == "0x010801")
                {
                    base.ShowK2Error(this.txtContentType, "The content type entered cannot be used in this context. Please select a different content type.");
                    return false;
                }
            }

            // When called from OnValidate the target is already ContentType, so this block runs
            // there. The validator may replace both design-time fields through ref, and a Cancel
            // result fails validation.
            if (this.PropertyWizardDefinition.TargetType == TargetTypes.ContentType)
            {
                using (SharePointValidation sv = new SharePointValidation(Wizard.Host, this.PropertyWizardDefinition, this.WizardData.GlobalCredentialCache))
                {
                    if (sv.EvaluateDesignTimeSharePointContentType(this.PropertyWizardDefinition.SiteURL, ref this.DesignTimeSiteURL, this.txtContentType.K2Field, ref this.DesignTimeContentType, false, BrowserType.ContentTypes) == ModalWindowButtonTypes.Cancel)
                    {
                        base.ShowK2Error(this.txtContentType, sv.ErrorMessage);
                        return false;
                    }
                }
            }

            CheckDesignTimeValuesForLink();
            return true;
        }

        /// <summary>
        /// The design-time values link is shown and enabled when any of the definition's
        /// design-time site, list or content type fields has parts. It is collapsed and disabled
        /// when all three are empty.
        /// </summary>
        private void CheckDesignTimeValuesForLink()
        {
            if (this.PropertyWizardDefinition.DesignTimeValues.DesignTimeSiteURL.Parts.Count == 0 &&
                this.PropertyWizardDefinition.DesignTimeValues.DesignTimeList.Parts.Count == 0 &&
                this.PropertyWizardDefinition.DesignTimeValues.DesignTimeContentType.Parts.Count == 0)
            {
                this.txbSetupDesignTimeValues.Visibility = Visibility.Collapsed;
                this.txbSetupDesignTimeValues.IsEnabled = false;
            }
            else
            {
                this.txbSetupDesignTimeValues.Visibility = Visibility.Visible;
                this.txbSetupDesignTimeValues.IsEnabled = true;
            }
        }
        #endregion // functions

        /// <summary>
        /// Filter for the three SharePoint text boxes: returns false for a WorkflowContextFieldPart
        /// and true for every other part.
        /// </summary>
        private bool Textbox_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is WorkflowContextFieldPart)
                return false;
            else
                return true;
        }

		#region event handlers...

        protected void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Description : Test the Site entered or chosen
        /// </summary>
        private void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
        {
            // Tests the site box's design-time value using the shared credential cache.
            WizardHelper.TestConnection(Wizard, this.txtSiteURL.DesignTimeValue, WizardData.GlobalCredentialCache);
        }

        private void btnContentType_OnClick(object sender, System.EventArgs e)
        {
            // Content types are browsed without hidden items and without returning the selected
            // object.
            ShowSPBrowser(this.txtContentType, BrowserType.ContentTypes, false, false, false);
        }

        private void btnList_OnClick(object sender, System.EventArgs e)
        {
            // List browsing asks for the selected object; the OK handler reads SelectedList for
            // targets other than ContentType.
            ShowSPBrowser(this.txtList, BrowserType.AllLists, false, true, false);
        }

        private void cboFormsTechnology_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during loading, because LoadData sets the technology index itself.
            if (this.isLoading)
                return;

            // Swallows the single SelectionChanged raised by the revert below, then clears the
            // flag.
            if (isReseting)
            {
                isReseting = false;
                return;
            }

            bool ignoreSelection = false;

            // Once the wizard has executed, a Yes reply to the warning sets ignoreSelection, so
            // the change is reverted instead of applied.
            if (this.cboFormsTechnology.SelectedIndex > -1)
            {
                // If success has been passed and vars are not in expected state, inform and reset config
                if (this.wizardHasExecuted)
                {
                    if (SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                                    this.Wizard.Host.WindowHandle,
                                    Resource.warningFormsTechChangeTitle,
                                    Resource.warningFormsTechChangeMessage,
                                    ModalWindowButtonTypes.Yes,
                                    ModalWindowButtonTypes.No)
                                     == ModalWindowButtonTypes.Yes)
                    {
                        ignoreSelection = true;
                    }
                }

                // A normal change rebuilds the source items, writes the technology back and
                // rebuilds the default form types for the new technology.
                if (!ignoreSelection)
                {
                    RefreshFormsSources(false);
                    GetSelectedFormsTechnology();
                    this.RefreshDefaultFormTypes(true);
                }
                else
                {
                    // The revert flips to the other index. This works because
                    // RefreshFormsTechnologies adds exactly two entries.
                    isReseting = true;

                    if (this.cboFormsTechnology.SelectedIndex == 0)
                        this.cboFormsTechnology.SelectedIndex = 1;
                    else
                        this.cboFormsTechnology.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Runs on every source change, including those raised while the items are rebuilt. With a
        /// technology chosen, it clears the old form settings, writes the technology, updates the
        /// default form controls, writes the source and has the wizard switch pages.
        /// RefreshDefaultFormTypes(false) leaves the default type items as they are.
        /// </summary>
        private void cboFormsSource_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.cboFormsTechnology.SelectedIndex > -1)
            {
                ClearFormsSourceVariables();
                this.GetSelectedFormsTechnology();
                this.ToggleDefaultFormsControls();
                this.RefreshDefaultFormTypes(false);
                this.GetSelectedFormsSource();
                this.SwitchPages();
            }

            // On each selection the generate-forms checkbox is reset to checked and hidden. It is
            // shown only for the generate forms or generate pages labels.
            if (((ComboBox)cboFormsSource).SelectedItem != null)
            {
                string answer = ((ComboBox)cboFormsSource).SelectedItem.ToString();

                this.chkGenerateForms.Visibility = Visibility.Hidden;
                this.chkGenerateForms.IsChecked = true;

                if (answer == Resource.labelGenerateForms || answer == Resource.labelGeneratePages)
                {
                    this.chkGenerateForms.Visibility = Visibility.Visible;
                }
            }
        }

        private void cboDefaultFormType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only a real selection, an index above -1, writes the default form type and switches
            // pages. The write itself is skipped while loading.
            if (cboDefaultFormType.SelectedIndex > -1)
            {
                this.GetSelectedDefautFormsSource();
                SwitchPages();
            }
        }

        void _browserDialog_OKClicked(object sender, System.EventArgs e)
        {
            // The dialog's Type decides which box receives the result: AllLists fills the list
            // box, and any other type fills the content type box.
            if (this._browserDialog.Type == BrowserType.AllLists)
            {
                this.txtList.K2Field = this._browserDialog.ResultField.K2Field;
            }
            else
            {
                this.txtContentType.K2Field = this._browserDialog.ResultField.K2Field;
            }

            // For targets other than ContentType, the base type of the selected list is also
            // stored on the associated list.
            if (this.PropertyWizardDefinition.TargetType != TargetTypes.ContentType)
            {
                this.PropertyWizardDefinition.AssociatedList.Type = this._browserDialog.SelectedList.BaseType;
            }
        }

        private void Wizard_WizardModeChanged(object sender, System.EventArgs e)
        {
            // Re-applies the advanced mode visibility of the forms source and default form
            // controls when the wizard mode changes.
            ToggleControlsForWizardMode();
        }


        private void txbSetupDesignTimeValues_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The arrow cursor on leave and the hand cursor on enter make the design-time values
            // text block read as a link.
            this.txbSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void txbSetupDesignTimeValues_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.txbSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void txbSetupDesignTimeValues_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        #endregion
    }
}
