#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Framework.Plugins;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.Search;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources;
using SourceCode.SharePoint.WebServices;

#endregion Using Directives

namespace SourceCode.Workflow.Wizards.SharePoint.Search.Pages
{
    public partial class SourcePage: WizardPage
    {

        #region Private members

        private ResManager                                     _resMngr;
        private SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow _browserDialog;
        private CredentialCache                                _credentials;
        private List<SharePointValidation.SharePointEvaluationError> _errorList;
        public IWizardHostService                              _IWizardHostService;

        //Search scope
        private Hashtable _htSearchScope = new Hashtable();

        //Base types and templates types
        private Hashtable _htBaseTypes = new Hashtable();
        private Hashtable _htTemplateTypes = new Hashtable();

        //These resources are shared with SharePoint Designers, and have to be loaded statically
        private ResManager _SPResMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.SPSharedResources");
        #endregion Private members

        #region Public members

        #region Constructors

        /// <summary>
        /// The constructor for SourcePage which governs the Source connection needed for this wizard
        /// </summary>
        /// <param name="dataObject">The object that the data will be written in</param>
        public SourcePage( SearchEvent dataObject, CredentialCache credentials )
            : base( dataObject )
        {
            // Search and non-search actions point to different help topics.
            if ( Event.EventItem.ActionType != SourceCode.Workflow.Common.SharePoint.Search.ActionType.Search )
            {
                PageHelpIndex = "19003";
            }
            else
            {
                PageHelpIndex = "19013";
            }

            // The credentials are kept before InitializeComponent. Later browsing and validation
            // start from this cache until a browser dialog replaces it.
            _credentials = credentials;

            InitializeComponent();
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// The event item that this wizard is associated with
        /// </summary>
        private SearchEvent Event { get { return DataObject as SearchEvent; } }

        /// <summary>
        /// The resource manager used to load all strings for this page.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                // The resource manager is created on first use, and Dispose releases it only if it
                // was created.
                if ( _resMngr == null )
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources");
                }

                return _resMngr;
            }
        }

        /// <summary>
        /// This is the wizard host service
        /// </summary>
        public IWizardHostService WizardHost
        {
            get { return _IWizardHostService; }
            set { _IWizardHostService = value; }
        }

        /// <summary>
        /// Access to the wizard definition. This is used to get access to the design
        /// time values stored on the definition.
        /// </summary>
        public SearchWizardDefinition WizardDefinition
        {
            get { return ((Event)(DataObject as SearchEvent)).WizardDefinition as SearchWizardDefinition; }
        }
        #endregion Properties

        #endregion Public Members

        #region Protected Methods

        /// <summary>
        /// This is the host service exposed page constructor.  Use this to
        /// call things, the page expects to exist after the Host Service has loaded.
        /// </summary>

        protected override void OnInitialized ( EventArgs e )
        {
            base.OnInitialized ( e );
        }

        /// <summary>
        /// This method governs the initializing of this page and the setting up of several key components
        /// used on it
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            InitializeResources();

            // The lookup tables must be filled before LoadData and SaveData run, because both
            // translate between display text and enum names through them.
            InitializeEnumTable( _htSearchScope, typeof( SearchScope ), ResMngr, "labelSearchScope" );
            //These enums require a shared set of resources, besides
            //these should never be localised anyway.
            InitializeEnumTable( _htBaseTypes, typeof( K2SPBaseType ), _SPResMngr, "labelBaseType" );
            InitializeEnumTable( _htTemplateTypes, typeof( K2SPListTemplateType ), _SPResMngr, "labelTemplateType" );

            InitiliazeControls();
            // LoadData needs the controls to be set up first, and it must run before
            // ToggleControls and the label update reflect the loaded event.
            LoadData();
            SetContextButtons();
            ToggleControls();

            InitializeDisignTimeValueLabel();
        }

        /// <summary>
        /// This method handles the validation of all the fields on this page before the wizard host
        /// is allowed to move on to the next page
        /// </summary>
        /// <returns>False if validation has failed and go in to the next page. True if it is ok to change to the next page.</returns>
        protected override bool OnValidate()
        {
            if ( ValidatePage() )
            {
                // The values are saved only after validation passes. Moving forward therefore
                // never stores values that failed the site, list or folder checks.
                SaveData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method handles the activation of this page
        /// </summary>
        /// <returns>False if the page couldn't be activated, otherwise, return True</returns>
        protected override bool OnActivate()
        {
            //We need to redo this, as it might have changed, since last time
            SetContextButtons();
            //We need to retoggle all controls, as the user mgiht have switched to search & vice-versa
            ToggleControls();
            //Initialize to see if we need to enable or disable the DT value label
            InitializeDisignTimeValueLabel();
            // This reloads the controls from the event and discards any unsaved edits. It relies
            // on OnDeactivate having already saved them through SaveData.
            LoadData();

            return true;
        }

        /// <summary>
        /// This method handles the deactivation of the page
        /// </summary>
        /// <returns>False if the page couldn't be deactivated</returns>
        protected override bool OnDeactivate()
        {
            // The values are saved even when the page is left without validating. This keeps the
            // event in step with the controls, because OnActivate reloads them.
            SaveData();
            return base.OnDeactivate();
        }

        protected override void Dispose ( bool disposing )
        {
            if ( disposing )
            {
                if ( _resMngr != null )
                {
                    _resMngr.Dispose ();
                }

                if ( _browserDialog != null )
                {
                    _browserDialog.Dispose();
                    _browserDialog = null;
                }

                if ( _SPResMngr != null )
                {
                    _SPResMngr.Dispose ();
                }

                // Clean up all types

                if ( _errorList != null )
                {
                    _errorList.Clear();
                }

                // Clean Controls

                if ( txtSiteURL != null )
                {
                    txtSiteURL.Dispose();
                    txtSiteURL = null;
                }

                if ( txtSharePointList != null )
                {
                    txtSharePointList.Dispose();
                    txtSharePointList = null;
                }

                if ( txtSharePointFolder != null )
                {
                    txtSharePointFolder.Dispose();
                    txtSharePointFolder = null;
                }
            }

            // These fields are cleared even when disposing is false, so the page cannot be used
            // after Dispose in either case.
            _resMngr = null;
            _IWizardHostService = null;
            _credentials = null;
            _SPResMngr = null;
            _htSearchScope = null;
            _htBaseTypes = null;
            _htTemplateTypes = null;
            _errorList = null;

            base.Dispose ( disposing );
        }
        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// This method is called when the btnTestSiteURL has been clicked.
        /// This methods connects to the specified SharePoint Site URL
        /// </summary>
        private void btnTestSiteURL_Click ( object sender, RoutedEventArgs e )
        {
            // The test uses the text box's design-time value together with the page's current
            // credentials.
            WizardHelper.TestConnection(Wizard, txtSiteURL.DesignTimeValue, _credentials);
        }

        /// <summary>
        /// This method is called when the btnList has been clicked.
        /// This method opens up the DialogWindow letting the user select a valid list
        /// </summary>
        private void btnList_OnClick ( object sender, EventArgs e )
        {
            // The list browser needs a resolvable site. It opens only when the site check returns
            // Ok, and that check also updates the design-time site value.
            if ( IsValidSharePointSite ( true ) == ModalWindowButtonTypes.Ok )
            {
                OpenDialog(BrowserType.AllLists, this.txtSharePointList);
            }
            InitializeDisignTimeValueLabel();
        }

        /// <summary>
        /// This method is called when the btnFolder has been clicked. This
        /// method opens up the DialogWindow letting the user select a valid folder
        /// </summary>
        private void btnFolder_OnClick ( object sender, EventArgs e )
        {
            // Folder browsing needs both a site and a list, because the list becomes the dialog's
            // ParentValue.
            if ( IsValidSharePointListAndURL ( true ) == ModalWindowButtonTypes.Ok )
            {
                OpenDialog(BrowserType.Folders, this.txtSharePointFolder);
            }
            InitializeDisignTimeValueLabel();
        }

        private void txbDesignTimeValues_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A search only needs a site, so only the site's design-time value is edited. List and
            // item actions edit the site and list together.
            if(Event.EventItem.ActionType == SourceCode.Workflow.Common.SharePoint.Search.ActionType.Search)
            {
                K2Field siteK2Field = WizardDefinition.DesignTimeSiteURL;
                using(SharePointValidation validation = new SharePointValidation( WizardHost, Event.EventItem, _credentials ))
                {
                    validation.EditSharePointSite(txtSiteURL, ref siteK2Field);
                }
                // The edited field is returned through ref and must be stored back on the
                // definition for the change to persist.
                WizardDefinition.DesignTimeSiteURL = siteK2Field;
            }
            else
            {
                K2Field siteField = WizardDefinition.DesignTimeSiteURL;
                K2Field listField = WizardDefinition.DesignTimeListName;
                using(SharePointValidation validation = new SharePointValidation(WizardHost, Event.EventItem, _credentials))
                {
                    validation.EditSharePointList(txtSiteURL, ref siteField,
                                                  txtSharePointList, ref listField,
                                                  BrowserType.AllLists);
                }
                WizardDefinition.DesignTimeSiteURL = siteField;
                WizardDefinition.DesignTimeListName = listField;
            }
            InitializeDisignTimeValueLabel();
        }

        private void browserDialog_OKClicked ( object sender, EventArgs e )
        {
            // Each OpenDialog call creates a new dialog. The handler detaches itself so the
            // discarded dialog holds no reference to this page.
            _browserDialog.OKClicked -= browserDialog_OKClicked;

            // Credentials the user entered in the browser replace the page's cache. Later
            // validations and browsing then use them.
            _credentials = _browserDialog.CredentialCache;
        }

        private void browserDialog_CancelClicked ( object sender, EventArgs e )
        {
            _browserDialog.CancelClicked -= browserDialog_CancelClicked;
        }

        /// <summary>
        /// This method is called when the page is activated
        /// </summary>
        private void LoadData()
        {
            txtSiteURL.K2Field = Event.EventItem.SiteUrl;
            txtSharePointList.K2Field = Event.EventItem.SharePointList;
            txtSharePointFolder.K2Field = Event.EventItem.SharePointFolder;
            cmbSearchScope.Items.Clear();

            PopulateCombo( cmbSearchScope, typeof( SearchScope ), ResMngr, "labelSearchScope" );
            cmbSearchScope.SelectedValue = GetEnumDisplayName( typeof( SearchScope ), Event.EventItem.SearchScope, ResMngr, "labelSearchScope" );

            cmbListType.Items.Clear();
            // The "None" entry is added first so it sits above the sorted enum entries. It is not
            // in _htBaseTypes, so SaveData must test for it through NoBaseTypeSelected before any
            // lookup.
            cmbListType.Items.Add(Common.Resources.Resources.labelBaseTypeNone);

            PopulateCombo( cmbListType, typeof( K2SPBaseType ), _SPResMngr, "labelBaseType" );

            if ( Event.EventItem.NoBaseTypeSelected )
            {
                cmbListType.SelectedValue = Common.Resources.Resources.labelBaseTypeNone;
            }
            else
            {
                cmbListType.SelectedValue = GetEnumDisplayName( typeof( K2SPBaseType ), Event.EventItem.ListType, _SPResMngr, "labelBaseType" );
            }

            cmbListTmplType.Items.Clear();
            // As with the base type combo, "None" is added first and is absent from
            // _htTemplateTypes. The NoTemplateTypeSelected check in SaveData must therefore run
            // before the enum lookup.
            cmbListTmplType.Items.Add(Common.Resources.Resources.labelTemplateTypeNone);

            PopulateCombo( cmbListTmplType, typeof( K2SPListTemplateType ), _SPResMngr, "labelTemplateType" );

            if ( Event.EventItem.NoTmplTypeSelected )
            {
                cmbListTmplType.SelectedValue = Common.Resources.Resources.labelTemplateTypeNone;
            }
            else
            {
                cmbListTmplType.SelectedValue = GetEnumDisplayName( typeof( K2SPListTemplateType ), Event.EventItem.ListTmplType, _SPResMngr, "labelTemplateType" );
            }
        }

        /// <summary>
        /// This method is called when the page is about to be deactivated
        /// </summary>
        private void SaveData()
        {
            Event.EventItem.SiteUrl = txtSiteURL.K2Field;
            Event.EventItem.SharePointList = this.txtSharePointList.K2Field;
            Event.EventItem.SharePointFolder = this.txtSharePointFolder.K2Field;
            // The combo's text is turned back into an enum name through _htSearchScope, which is
            // keyed by the localized display name. The text must be one of the names loaded by
            // InitializeEnumTable. Any other text makes the lookup yield null, and Enum.Parse then
            // throws.
            Event.EventItem.SearchScope = (SearchScope) Enum.Parse( typeof( SearchScope ), _htSearchScope[cmbSearchScope.Text] as string );
            if ( NoBaseTypeSelected() )
            {
                Event.EventItem.NoBaseTypeSelected = true;
            }
            else
            {
                Event.EventItem.NoBaseTypeSelected = false;
                Event.EventItem.ListType = (K2SPBaseType) Enum.Parse( typeof( K2SPBaseType ), _htBaseTypes[cmbListType.Text] as string );
            }

            if ( NoTemplateTypeSelected() )
            {
                Event.EventItem.NoTmplTypeSelected = true;
            }
            else
            {
                Event.EventItem.NoTmplTypeSelected = false;
                Event.EventItem.ListTmplType = (K2SPListTemplateType) Enum.Parse( typeof( K2SPListTemplateType ), _htTemplateTypes[cmbListTmplType.Text] as string );
            }
        }

        private void InitializeDisignTimeValueLabel()
        {
            // The design-time value link is shown only while either design-time field has at least
            // one part. With both fields empty it is hidden and cannot be clicked.
            if ( 0 != WizardDefinition.DesignTimeSiteURL.Parts.Count
                 || 0 != WizardDefinition.DesignTimeListName.Parts.Count )
            {
                txbDesignTimeValues.IsEnabled = true;
                txbDesignTimeValues.Visibility = Visibility.Visible;
            }
            else
            {
                txbDesignTimeValues.IsEnabled = false;
                txbDesignTimeValues.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// This method populates the given combobox with enum values based on the concept
        /// of the display name in order to localize elements
        /// </summary>
        /// <param name="comboBox">The combo box to populate</param>
        /// <param name="enumerator">The type of the enum that will be used for populating the combobox</param>
        /// <param name="tempResMngr">The resource manager that will be used for localization</param>
        /// <param name="prefix">A prefix that is the start of the constant in the associated resource file</param>
        private void PopulateCombo ( ComboBox comboBox, Type enumerator, ResManager tempResMngr, string prefix )
        {
            // The SortedList is keyed by enum name, not display text. The combo is therefore
            // ordered by enum name, which can differ from the order of the localized labels.
            SortedList tempList = new SortedList();

            //Sort the values in the list in the enumaration
            foreach(string text in Enum.GetNames(enumerator))
            {
                //exclude unused, invalid and UnspecifiedBaseType values and ExternalList
                if ( false == text.ToLower().Contains("unused")
                    && false == text.ToLower().Contains("unspecifiedbasetype")
                    && false == text.ToLower().Contains("externallist")
                    && false == text.ToLower().Contains("invalid") )
                {
                    //Add the values
                    tempList.Add(text, tempResMngr.GetString( prefix + text + "Enum" ) );
                }
            }

            foreach ( DictionaryEntry enumValueName in tempList )
            {
                //Ensure no nulls get added to the list. as this will cause problems further on
                if ( enumValueName.Value != null )
                {
                    comboBox.Items.Add( enumValueName.Value.ToString() );
                }
            }
        }

        private void InitializeEnumTable ( Hashtable enumTable, Type enumType, ResManager tempResMngr, string prefix )
        {
            string displayName = null;

            foreach ( string enumName in Enum.GetNames( enumType ) )
            {
                displayName = tempResMngr.GetString( prefix + enumName + "Enum" );

                // Only the first enum name is kept for a given display name, so the reverse lookup
                // is one-to-one. Names with no resource string are left out, so they can never be
                // chosen or saved.
                if ( displayName != null && !enumTable.Contains( displayName ) )
                {
                    enumTable.Add(displayName,enumName);
                }
            }
        }

        private string GetEnumDisplayName ( Type enumType, Enum enumObject, ResManager tempResMngr, string prefix )
        {
            // This builds the same key as PopulateCombo and InitializeEnumTable. The result is the
            // display text used to preselect a combo item. If that key has no resource string, the
            // combo is left with no selection.
            return tempResMngr.GetString( prefix + Enum.GetName( enumType, enumObject ) + "Enum" );
        }

        /// <summary>
        /// This method handles the validation of the page before allowing the user to exit the page
        /// </summary>
        /// <returns>False if the validation fails. Return true if validation succeeds</returns>
        private bool ValidatePage()
        {
            //If we are searching, then we need to validate a little differently

            if(Event.EventItem.ActionType == SourceCode.Workflow.Common.SharePoint.Search.ActionType.Search)
            {
                //then we need to validate the URL
                //This also retrieves a new site version
                if(IsValidSharePointSite ( false ) != ModalWindowButtonTypes.Ok)
                {
                    return false;
                }

                //Now because we are searching, we can only allow selecting one baseType or one template type
                //But not both
                if (this.NoBaseTypeSelected() && this.NoTemplateTypeSelected())
                {
                    ShowK2Error(cmbListTmplType, Common.Resources.Resources.errorSelectTmplOrBaseType);
                    ShowK2Error(cmbListType, Common.Resources.Resources.errorSelectTmplOrBaseType);
                    return false;
                }
            }
            else
            {
                //validate the URL and the List
                //This also retrieves a new site version
                bool listURLValidation = (IsValidSharePointListAndURL ( true ) == ModalWindowButtonTypes.Ok );
                bool folderValidation = false;

                //Check the folder first, to see if it's empty...
                if (this.txtSharePointFolder.IsEmpty)
                {
                    //if yes, then don't bother validating the folder
                    folderValidation = true;
                }
                else
                {
                    folderValidation = IsValidSharePointFolder();
                }

                if ( listURLValidation && folderValidation )
                {
                    //Check if the list is a document library
                    //We should always be able to validate if this is a document library, because the information
                    //is needed later
                    using(SharePointValidation validation = new SharePointValidation(_credentials))
                    {
                        // The list is fetched again so its base type can be recorded on the event.
                        // This is done on every successful validation of a non-search action.
                        using(SourceCode.Workflow.SharePoint.Common.Lists spLists = new SourceCode.Workflow.SharePoint.Common.Lists(((K2FieldPart)validation.GetSharePointSite(txtSiteURL, WizardDefinition.DesignTimeSiteURL)).DesignTimeValue))
                        {
                            K2SPList list = spLists.GetList(((K2FieldPart)validation.GetSharePointList(txtSharePointList, WizardDefinition.DesignTimeListName)).DesignTimeValue, false, false, false, _credentials);

                            // ListIsDocumentLibrary is always set to true or false here, so a
                            // value from a previously chosen list never lingers.
                            if (list.BaseType == K2SPBaseType.DocumentLibrary)
                            {
                                Event.EventItem.ListIsDocumentLibrary = true;
                            }
                            else
                            {
                                Event.EventItem.ListIsDocumentLibrary = false;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            //Enable the design time value window if needed...
            InitializeDisignTimeValueLabel();

            return true;
        }

        /// <summary>
        /// Initializes the resources used
        /// </summary>
        private void InitializeResources()
        {
            ResMngr.InitializeResources( this );
        }

        private void InitiliazeControls()
        {
            this.txbSPSiteURL.Text = SPSharedResources.labelSharePointSiteUrl;

            // Only the site and list boxes are required. The folder box is optional, matching the
            // empty-folder path in ValidatePage.
            this.txtSiteURL.IsRequired = true;
            this.txtSiteURL.ContextBrowserButton = this.btnCtxSiteUrl;

            this.txtSharePointList.IsRequired = true;
        }

        /// <summary>
        /// Sets up the context buttons for the needed textboxes.
        /// </summary>
        private void SetContextButtons()
        {
            // Only the site box is limited to the SharePointURL context type. The list and folder
            // boxes accept any context value.
            Shared.AddContextService( this.txtSiteURL, this.Wizard, typeof(SharePointURL) );
            Shared.SetK2TextboxProperties( this.txtSiteURL, true );

            Shared.AddContextService( this.txtSharePointList, this.Wizard );
            Shared.SetK2TextboxProperties( this.txtSharePointList, true );

            Shared.AddContextService( this.txtSharePointFolder, this.Wizard );
        }

        /// <summary>
        /// Toggles the control visibility depending on the event action type
        /// </summary>
        private void ToggleControls()
        {
            // Non-search actions need a list and folder and hide the scope and type combos. A
            // search needs the opposite. OnActivate calls this again because the action type can
            // change between visits.
            if(Event.EventItem.ActionType != SourceCode.Workflow.Common.SharePoint.Search.ActionType.Search)
            {
                this.txbSearchScope.Visibility = Visibility.Hidden;
                this.cmbSearchScope.Visibility = Visibility.Hidden;

                this.txbListType.Visibility = Visibility.Hidden;
                this.cmbListType.Visibility = Visibility.Hidden;

                this.txbListTmplType.Visibility = Visibility.Hidden;
                this.cmbListTmplType.Visibility = Visibility.Hidden;

                this.txbSharePointList.Visibility = Visibility.Visible;
                this.txtSharePointList.Visibility = Visibility.Visible;
                this.btnCtxSharePointList.Visibility = Visibility.Visible;
                this.btnList.Visibility = Visibility.Visible;
                // The context browse button is attached only while the list row is visible.
                this.txtSharePointList.ContextBrowserButton = this.btnCtxSharePointList;

                this.txbSharePointFolder.Visibility = Visibility.Visible;
                this.txtSharePointFolder.Visibility = Visibility.Visible;
                this.btnCtxSharePointFolder.Visibility = Visibility.Visible;
                this.btnFolder.Visibility = Visibility.Visible;
                this.txtSharePointFolder.ContextBrowserButton = this.btnCtxSharePointFolder;

                this.InfoBarContent = Common.Resources.Resources.pageSource_InfoBarContentListOrLib;
            }
            else
            {
                this.txbSearchScope.Visibility = Visibility.Visible;
                this.cmbSearchScope.Visibility = Visibility.Visible;

                this.txbListType.Visibility = Visibility.Visible;
                this.cmbListType.Visibility = Visibility.Visible;

                this.txbListTmplType.Visibility = Visibility.Visible;
                this.cmbListTmplType.Visibility = Visibility.Visible;

                this.txbSharePointFolder.Visibility = Visibility.Hidden;
                this.txtSharePointFolder.Visibility = Visibility.Hidden;
                this.btnCtxSharePointFolder.Visibility = Visibility.Hidden;
                this.btnFolder.Visibility = Visibility.Hidden;

                this.txbSharePointList.Visibility = Visibility.Hidden;
                this.txtSharePointList.Visibility = Visibility.Hidden;
                this.btnCtxSharePointList.Visibility = Visibility.Hidden;
                this.btnList.Visibility = Visibility.Hidden;

                this.InfoBarContent = Common.Resources.Resources.pageSource_InfoBarContentListType;
            }
        }

        /// <summary>
        /// Opens the browser dialog box
        /// </summary>
        /// <param name="returnType">The type (Folder or Lists) that the returned string should be</param>
        /// <param name="resultField">The string where the result should be returned</param>
        private void OpenDialog ( BrowserType returnType, K2TextBox resultField )
        {
            try
            {
                _browserDialog = new SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow ( Wizard.Host );

                _browserDialog.CancelClicked += new EventHandler ( browserDialog_CancelClicked );
                _browserDialog.OKClicked += new EventHandler ( browserDialog_OKClicked );

                _browserDialog.Type = returnType;
                using(SharePointValidation validation = new SharePointValidation(_credentials))
                {
                    _browserDialog.SiteURL = validation.GetSharePointSite(txtSiteURL, WizardDefinition.DesignTimeSiteURL);
                    if(returnType == BrowserType.Folders)
                    {
                        // For folders, the dialog is rooted at the chosen list's design-time
                        // value.
                        _browserDialog.ParentValue = ((K2FieldPart)validation.GetSharePointList(txtSharePointList, WizardDefinition.DesignTimeListName)).DesignTimeValue;

                    }
                }

                _browserDialog.CredentialCache = _credentials;
                _browserDialog.ResultField = resultField;

                _browserDialog.ShowDialog ( );
                // The field is cleared after disposal so the finally block does not dispose the
                // same dialog a second time on the normal path.
                _browserDialog.Dispose();
                _browserDialog = null;
            }
            catch ( Exception ex )
            {
                // Any failure while building or showing the browser is reported against the site
                // URL box, not thrown to the wizard.
                ShowK2Error ( txtSiteURL, ex.Message );
            }
            finally
            {
                if ( _browserDialog != null )
                {
                    _browserDialog.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks if the "None" TemplateType has been selected
        /// </summary>
        /// <returns>true if yes.</returns>
        private bool NoTemplateTypeSelected()
        {
            // A null selection counts as "not None". This means ValidatePage only rejects the case
            // where both combos explicitly show "None".
            if ( cmbListTmplType.SelectedValue == null )
            {
                return false;
            }
            return (string)cmbListTmplType.SelectedValue == Common.Resources.Resources.labelTemplateTypeNone;
        }

        /// <summary>
        /// Checks if the "None" BaseType has been selected
        /// </summary>
        /// <returns>true if yes.</returns>
        private bool NoBaseTypeSelected()
        {
            if ( cmbListType.SelectedValue == null )
            {
                return false;
            }
            return (string)cmbListType.SelectedValue == Common.Resources.Resources.labelBaseTypeNone;
        }

        private void cmbListTmplType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a real template type forces the base type combo to "None", so at most one
            // of the two holds a real value. That change fires cmbListType_SelectionChanged, which
            // does nothing for "None", so the two handlers do not loop.
            if((string)this.cmbListTmplType.SelectedItem != Common.Resources.Resources.labelTemplateTypeNone
               && this.cmbListTmplType.SelectedItem != null)
            {
                //set the combo to the "None" value
                this.cmbListType.SelectedItem = Common.Resources.Resources.labelBaseTypeNone;
            }
        }

        private void cmbListType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This mirrors the template handler: a real base type resets the template combo to
            // "None". Together the two handlers keep base type and template type mutually
            // exclusive.
            if((string)this.cmbListType.SelectedItem != Common.Resources.Resources.labelBaseTypeNone
                && this.cmbListType.SelectedItem != null)
            {
                //set the combo to the "None" value
                this.cmbListTmplType.SelectedItem = Common.Resources.Resources.labelTemplateTypeNone;
            }
        }

        private bool txtSiteURL_AddingFieldPart(object sender, K2FieldPart part)
        {
            using(SharePointValidation validation = new SharePointValidation())
            {
                // The validator decides whether a dropped field part can become part of the site
                // URL. The result is returned to the text box.
                return validation.IsValidSiteURLFieldPart(part);
            }
        }

        /// <summary>
        /// Validates that the SharePoint site is valid. This method also retrieves
        /// a new copy of the site, so the ListTypes will be valid.
        /// </summary>
        /// <returns>Ok if everything is ok</returns>
        private ModalWindowButtonTypes IsValidSharePointSite ( bool isRequired )
        {
            K2Field siteToValidate = WizardDefinition.DesignTimeSiteURL;
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.Ok;
            using(SharePointValidation validation = new SharePointValidation(WizardHost, Event.EventItem, _credentials))
            {
                returnValue = validation.EvaluateDesignTimeSharePointSite(txtSiteURL, ref siteToValidate, isRequired);
                if(returnValue != ModalWindowButtonTypes.Ok)
                {
                    ShowK2Error(txtSiteURL, validation.ErrorMessage);
                }
            }
            // The validator may replace the design-time site field through the ref argument. It is
            // written back to the definition even when validation fails, so later checks and the
            // design-time label use the latest value.
            WizardDefinition.DesignTimeSiteURL = siteToValidate;

            return returnValue;
        }

        /// <summary>
        /// Validates the values for SharePoint Site, and SharePoint List.
        /// </summary>
        /// <returns>Ok if everything is ok</returns>
        private ModalWindowButtonTypes IsValidSharePointListAndURL( bool isRequired )
        {
            K2Field siteToValidate = WizardDefinition.DesignTimeSiteURL;
            K2Field listToValidate = WizardDefinition.DesignTimeListName;
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.Ok;

            using(SharePointValidation validation = new SharePointValidation(WizardHost, Event.EventItem, _credentials))
            {
                returnValue = validation.EvaluateDesignTimeSharePointList(
                    txtSiteURL, ref siteToValidate,
                    txtSharePointList, ref  listToValidate,
                    isRequired,
                    BrowserType.AllLists,
                    out _errorList);

                // Each error is routed to the text box it concerns. Errors of any other type are
                // not shown here.
                foreach(SharePointValidation.SharePointEvaluationError err in _errorList)
                {
                    if(err.SharePointErrorType == SharePointValidation.eSharePointErrorType.SharePointSite)
                        ShowK2Error(txtSiteURL, err.errorMessage);
                    else if(err.SharePointErrorType == SharePointValidation.eSharePointErrorType.SharePointList)
                        ShowK2Error(txtSharePointList, err.errorMessage);
                }
            }
            // Both design-time fields are written back whatever the result. This lets
            // InitializeDisignTimeValueLabel reflect what the user entered in the validation
            // dialog.
            WizardDefinition.DesignTimeSiteURL = siteToValidate;
            WizardDefinition.DesignTimeListName = listToValidate;

            return returnValue;
        }

        private ModalWindowButtonTypes IsValidSharePointList( bool isRequired )
        {
            K2Field siteToValidate = WizardDefinition.DesignTimeSiteURL;
            K2Field listToValidate = WizardDefinition.DesignTimeListName;
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.Ok;
            using(SharePointValidation validation = new SharePointValidation(WizardHost, Event.EventItem, _credentials))
            {
                returnValue = validation.EvaluateDesignTimeSharePointList(
                    txtSiteURL, ref siteToValidate,
                    txtSharePointList, ref  listToValidate,
                    isRequired,
                    BrowserType.AllLists);
            }
            WizardDefinition.DesignTimeSiteURL = siteToValidate;
            WizardDefinition.DesignTimeListName = listToValidate;

            return returnValue;
        }

        /// <summary>
        /// Validates the values for a SharePoint Generic Folder.
        /// </summary>
        /// <returns>true if everything is ok, otherwise false</returns>
        private bool IsValidSharePointFolder()
        {
            bool result = false;
            using(SharePointValidation validation = new SharePointValidation(WizardHost, Event.EventItem, _credentials))
            {
                // An invalid folder is reported on the folder box with a fixed message, not the
                // validator's own text.
                result = validation.EvaluateDesignTimeSharePointFolder(txtSharePointFolder);
                if(!result)
                {
                    ShowK2Error(txtSharePointFolder, Common.Resources.Resources.errorInvalidFolderName);
                }
            }
            return result;
        }


        #endregion Private Methods
    }
}
