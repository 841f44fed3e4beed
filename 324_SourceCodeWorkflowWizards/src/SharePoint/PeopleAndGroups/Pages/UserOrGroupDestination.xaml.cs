/*
 * Lets the user choose where a SharePoint people-and-groups action applies: a site, list, folder
 * or list item, depending on the item's SharePointItemType. On activation, InitializePage picks
 * the help index, wires each textbox to the wizard's context service and sets title text. LoadData
 * then binds the item's four fields to the textboxes and shows only the rows the item type needs.
 * OnValidate checks each required field through SharePointValidation and, for sites, fetches the
 * web to decide whether role settings are shown; it then saves the textbox fields back to the
 * item. The site and list checks edit clones of WizardDefinition's fields and commit them only on
 * OK. Connection code reads and writes EventItem.CredentialCache, so a credential prompt in one
 * call also affects later calls.
 */
#region using
using System;
using System.Windows;
using System.Data;   
using SourceCode.Framework;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.Validation;
using System.Net;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.Constants;
using SourceCode.Workflow.Common.Authentication;
#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    public partial class UserOrGroupDestination : WizardPage
    {
        #region class global vars
        /// <summary>
        /// Host service; when set, it lets SharePointValidation be created, and when Wizard is null
        /// its CurrentWizard, cast to PropertyWizard, supplies context services and the connection
        /// test.
        /// </summary>
        private IWizardHostService _wizardHostService;
        /// <summary>
        /// Item whose site, list, folder and list item fields are bound to the textboxes by Bind
        /// and written back by Save; InitializePage, Bind and Save all dereference it, so it must
        /// be set before the page activates.
        /// </summary>
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
        /// <summary>
        /// Created on first read of ResourceManager and disposed in Dispose.
        /// </summary>
        private ResManager _resourceManager;
        /// <summary>
        /// Set by MyOK to true whenever the browser returns a list of base type List or Document.
        /// </summary>
        private bool _bIsListFromBrowser = false;
        /// <summary>
        /// Set by MyOK: true for a List base type, false for a Document base type; other base types
        /// leave it unchanged.
        /// </summary>
        private bool _bIsList = false;
        /// <summary>
        /// Browser dialog from the latest list or folder browse; each browse click replaces it with
        /// a new window.
        /// </summary>
        private DialogWindow _sharePointBrowserWindow;
        /// <summary>
        /// Role settings whose Enabled, Visible and Visibility OnValidate sets for Sites items;
        /// OnValidate dereferences it without a null check, so it must be assigned before a Sites
        /// item is validated.
        /// </summary>
        private SPRoleSettings _spRoleSettings = null;
        /// <summary>
        /// Web returned by GetSharePointSiteProperties; it is assigned only when GetWeb returns,
        /// and OnValidate reads its parent id and unique-role flags.
        /// </summary>
        private K2SPWeb _k2SPWeb;
        /// <summary>
        /// Backing field for SharePointValidation, filled lazily or by the setter.
        /// </summary>
        private SharePointValidation _sharePointValidation;
        #endregion

        #region Constructor
        /// <summary>
        /// The container object goes to the base page; the Loaded handler attached here is detached
        /// again in Dispose.
        /// </summary>
        public UserOrGroupDestination(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(UserOrGroupDestination_Loaded);
        }
        #endregion
        #region private properties
        /// <summary>
        /// Casts DataObject to UserManagementEvent with "as"; if DataObject is another type the
        /// cast yields null and reading EventItem throws a NullReferenceException.
        /// </summary>
        private UserManagementEventItem EventItem
        {
            get
            {
                UserManagementEvent oUserManagementEvent = DataObject as UserManagementEvent;
                return (oUserManagementEvent.EventItem as UserManagementEventItem);
            }
        }
        #endregion
        #region protected properties
        #endregion
        #region public properties
        public IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }
        /// <summary>
        /// Holds the SharePointSite and SharePointList fields that the site and list checks edit on
        /// clones and write back only when the user confirms with OK.
        /// </summary>
        public UserManagementWizardDefinition WizardDefinition
        {
            get
            {
                UserManagementEvent oUserManagementEvent = DataObject as UserManagementEvent;
                return (oUserManagementEvent.WizardDefinition as UserManagementWizardDefinition);
            }
        }
        public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
        {
            get { return _sharePointPeopleAndGroupsItem; }
            set { _sharePointPeopleAndGroupsItem = value; }
        }
        public SPRoleSettings SPRoleSettings
        {
            get { return _spRoleSettings; }
            set { _spRoleSettings = value; }
        }
        /// <summary>
        /// Returns the cached validator; when WizardHost is null it never creates one and returns
        /// whatever the setter stored, possibly null.
        /// </summary>
        public SharePointValidation SharePointValidation
        {
            get
            {
                if (WizardHost == null)
                {
                    return _sharePointValidation;
                }
                else
                {
                    // Created once from the host, EventItem and the credential cache as it stands
                    // now, then reused for all later reads.
                    if (_sharePointValidation == null)
                    {
                        _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                    }
                }
                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }
        /// <summary>
        /// Lazily builds the resource manager from a fixed embedded resource base name and keeps it
        /// until Dispose.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                const string RESOURCE_FILENAME = "SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource";
                if (this._resourceManager == null)
                {
                    this._resourceManager = new ResManager(RESOURCE_FILENAME);
                }
                return this._resourceManager;
            }
        }
        /// <summary>
        /// Read on each access, so strings follow the current UI culture at the time they are
        /// looked up.
        /// </summary>
        public System.Globalization.CultureInfo CultureInfo
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }
        #endregion
        #region protected methods
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Both branches run the same two calls: InitializePage first sets up context services,
        /// help and titles, then LoadData binds the fields and arranges the rows.
        /// </summary>
        protected override bool OnActivate()
        {
            if (this.Wizard == null)
            {
                InitializePage();
                LoadData();
            }
            else
            {
                InitializePage();
                LoadData();
            }

            return base.OnActivate();
        }

        /// <summary>
        /// Copies the textbox fields back to the item whenever the page is left, whether or not
        /// OnValidate ran.
        /// </summary>
        protected override bool OnDeactivate()
        {
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Runs the checks that match the item type; each Evaluate method shows or hides the error
        /// on its own textbox, so the order of calls decides which errors appear together.
        /// </summary>
        protected override bool OnValidate()
        {
            bool bIsValidListItem = false;

            if (SharePointPeopleAndGroupsItem != null)
            {
                switch (SharePointPeopleAndGroupsItem.SharePointItemType)
                {
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Sites:
                        // A site that fails the check ends validation here, before any web is
                        // fetched.
                        if (EvaluateSharePointSite() == false)
                        {
                            return false;
                        }

                        // Runs the site check a second time and then tries to fetch the web,
                        // prompting for credentials on failure.
                        GetSharePointSiteProperties();
                        if (_k2SPWeb == null)
                        {
                            ShowK2Error(K2TxTSharePointSite, SourceCode.Workflow.Design.SharePoint.SPSharedResources.errorInvalidSite);
                            return false;
                        }
                        // A web with an empty ParentWebId is treated as top level and hides role
                        // settings; a subweb shows them only when it has neither unique role
                        // assignments nor unique role definitions.
                        if (_k2SPWeb.ParentWebId != Guid.Empty)
                        {
                            if (_k2SPWeb.HasUniqueRoleAssignments == true)
                            {
                                SPRoleSettings.Enabled = false;
                                SPRoleSettings.Visible = false;
                                SPRoleSettings.Visibility = Visibility.Hidden;
                            }
                            else if (_k2SPWeb.HasUniqueRoleDefinitions == true)
                            {
                                SPRoleSettings.Enabled = false;
                                SPRoleSettings.Visible = false;
                                SPRoleSettings.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                SPRoleSettings.Enabled = true;
                                SPRoleSettings.Visible = true;
                                SPRoleSettings.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            SPRoleSettings.Enabled = false;
                            SPRoleSettings.Visible = false;
                            SPRoleSettings.Visibility = Visibility.Hidden;
                        }
                        break;
                    // The site result is kept and the list is still evaluated, so both textboxes
                    // can show their errors at once.
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Lists:
                        bIsValidListItem = EvaluateSharePointSite();
                        if (EvaluateSharePointList() == false || bIsValidListItem == false)
                        {
                            return false;
                        }
                        break;
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Folders:
                        bIsValidListItem = EvaluateSharePointSite();
                        // The call sits to the left of && so it always runs; written the other way
                        // round, a failed site check would short-circuit and skip the list error.
                        bIsValidListItem = EvaluateSharePointList() && bIsValidListItem;
                        if (EvaluateSharePointFolder() == false || bIsValidListItem == false)
                        {
                            return false;
                        }
                        break;
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.ListItems:
                        bIsValidListItem = EvaluateSharePointSite();
                        bIsValidListItem = EvaluateSharePointList() && bIsValidListItem;
                        // For list items the folder is optional: it is checked only when its
                        // textbox has content, and the call again sits on the left so it is not
                        // skipped.
                        if (!K2TxTSharePointFolder.IsEmpty)
                        {
                            bIsValidListItem = EvaluateSharePointFolder() && bIsValidListItem;
                        }
                        // Example: site valid, list invalid, folder empty and list item valid give
                        // bIsValidListItem false, so validation fails with only the list error
                        // shown.
                        if (EvaluateSharePointListItem() == false || bIsValidListItem == false)
                        {
                            return false;
                        }
                        break;
                    // Roles and any other type need no field checks and go straight to Save.
                    default:
                        break;
                }
            }

            // Reached only when every check for the item type has passed, so the item receives
            // only validated fields.
            Save();
            return base.OnValidate();
        }

        /// <summary>
        /// Prepares the page for a plugin context without binding data; LoadData runs later in
        /// OnActivate.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            InitializePage();
            base.OnSetPluginContext();
        }

        /// <summary>
        /// Returns the string under the fixed key for the current UI culture.
        /// </summary>
        protected internal virtual string OnGetInfoTipText()
        {
            return this.ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        /// <summary>
        /// Managed objects are disposed only when disposing is true; the field references below are
        /// cleared in either case before the base dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //dispose of the resource manager if it is active/not null
                if (this._resourceManager != null)
                    this._resourceManager.Dispose();
                if (_spRoleSettings != null)
                {
                    _spRoleSettings.Dispose();
                    _spRoleSettings = null;
                }
                if (_sharePointValidation != null)
                    _sharePointValidation.Dispose();
                if (_sharePointBrowserWindow != null)
                {
                    _sharePointBrowserWindow.Dispose();
                    _sharePointBrowserWindow = null;
                }
                // detach from event to allow good garbage collection
                this.Loaded -= new RoutedEventHandler(this.UserOrGroupDestination_Loaded);
                if (_sharePointBrowserWindow != null)
                {
                    _sharePointBrowserWindow.OKClicked -= MyOK;
                    _sharePointBrowserWindow.CancelClicked -= MyCancel;
                    _sharePointBrowserWindow.OKClicked -= MyOK;
                    _sharePointBrowserWindow.CancelClicked -= MyCancel;
                }
            }
            //null out properties
            _sharePointPeopleAndGroupsItem = null;
            // Clearing these references lets the page drop the item, host, web and validator it
            // held.
            _wizardHostService = null;
            _resourceManager = null;
            _k2SPWeb = null;
            this.TxTDesignTimeValues = null;
            _sharePointValidation = null;
            //call the base dispose
            base.Dispose(disposing);
        }
        #endregion
        #region private methods
        /// <summary>
        /// Attached in the constructor and detached in Dispose; it does nothing when the page
        /// loads.
        /// </summary>
        private void UserOrGroupDestination_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The site must pass a required check first, which may also update
        /// WizardDefinition.SharePointSite, before the list browser is opened for that site.
        /// </summary>
        private void CMDSharePointListBrowse_Click(object sender, RoutedEventArgs e)
        {
            bool bIsValidSite = IsValidSharePointSite(true);

            if (bIsValidSite == false)
            {
                ShowK2Error(K2TxTSharePointSite, SharePointValidation.ErrorMessage);
                return;
            }
            // GetSharePointSite takes the site textbox and the stored site field, and the K2Field
            // it returns becomes the browser's SiteURL.
            ReadSharePointList(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, this.WizardDefinition.SharePointSite));
        }

        /// <summary>
        /// Folders can only be browsed once both the site and the list pass their checks; here the
        /// list is required, unlike in EvaluateSharePointList, which passes false.
        /// </summary>
        private void CMDSharePointFolderBrowse_Click(object sender, RoutedEventArgs e)
        {
            bool bIsValidSP = IsValidSharePointSite(true);
            if (bIsValidSP == false)
            {
                ShowK2Error(K2TxTSharePointSite, SharePointValidation.ErrorMessage);
                return;
            }
            bIsValidSP = IsValidSharePointList(true);
            if (bIsValidSP == false)
            {
                ShowK2Error(K2TxTSharePointList, SharePointValidation.ErrorMessage);
                return;
            }

            // The folder browser gets the resolved site here and the resolved list as its
            // ParentValue inside ReadSharePointFolder.
            ReadSharePointFolder(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, this.WizardDefinition.SharePointSite));
        }

        /// <summary>
        /// Subscribed to the browser's CancelClicked; a cancel leaves the page state unchanged.
        /// </summary>
        public void MyCancel(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles OK from either browser; the flags change only when a list was selected, but the
        /// design-time link is refreshed in every case.
        /// </summary>
        public void MyOK(object sender, EventArgs e)
        {
            if (_sharePointBrowserWindow != null && _sharePointBrowserWindow.SelectedList != null)
            {
                if (_sharePointBrowserWindow.SelectedList.BaseType == K2SPBaseType.List)
                {
                    _bIsListFromBrowser = true;
                    _bIsList = true;
                }
                else if (_sharePointBrowserWindow.SelectedList.BaseType == K2SPBaseType.Document)
                {
                    _bIsListFromBrowser = true;
                    _bIsList = false;
                }
            }
            EvaluateDesignTimeLink();
        }

        /// <summary>
        /// Edits clones so that a cancelled dialog leaves WizardDefinition untouched; when the list
        /// has parts the list editor is used, which also edits the site, otherwise the site editor
        /// is used if the site has parts.
        /// </summary>
        private void TxTDesignTimeValues_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //temporary editable properties
            K2Field _sharePointSiteTemp = this.WizardDefinition.SharePointSite.Clone();
            K2Field _sharePointListTemp = this.WizardDefinition.SharePointList.Clone();
            //modal window return type
            ModalWindowButtonTypes _result = ModalWindowButtonTypes.OK;
            // _result starts as OK, so when neither field has parts no dialog opens and the
            // unchanged clones are still written back.
            if (_sharePointListTemp.Parts.Count > 0)
            {
                _result = SharePointValidation.EditSharePointList(this.K2TxTSharePointSite, ref _sharePointSiteTemp, this.K2TxTSharePointList, ref _sharePointListTemp, BrowserType.Lists);
            }
            else if (_sharePointSiteTemp.Parts.Count > 0)
            {
                _result = SharePointValidation.EditSharePointSite(this.K2TxTSharePointSite, ref _sharePointSiteTemp);
            }
            // Both fields are written back even when only the site was edited; the list clone is
            // then the unchanged copy.
            if (_result == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = _sharePointSiteTemp.Clone();
                this.WizardDefinition.SharePointList = _sharePointListTemp.Clone();
            }
        }

        /// <summary>
        /// Tests the site's current design-time value with the shared credential cache, using this
        /// page's wizard or, when there is none, the host's current wizard.
        /// </summary>
        private void CMDSharePointSiteTest_Click(object sender, RoutedEventArgs e)
        {
            if (this.Wizard != null)
            {
                WizardHelper.TestConnection(this.Wizard, K2TxTSharePointSite.DesignTimeValue, EventItem.CredentialCache);
            }
            else
            {
                WizardHelper.TestConnection((WizardHost.CurrentWizard as PropertyWizard), K2TxTSharePointSite.DesignTimeValue, EventItem.CredentialCache);
            }
        }

        /// <summary>
        /// Evaluates a clone of the stored site against the textbox; only an OK result commits the
        /// clone to WizardDefinition, and on failure SharePointValidation.ErrorMessage holds the
        /// reason.
        /// </summary>
        private bool IsValidSharePointSite(bool required)
        {
            K2Field k2Field = WizardDefinition.SharePointSite.Clone();
            bool bResult = false;
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(K2TxTSharePointSite, ref k2Field, required) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = k2Field.Clone();
                bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// The list evaluation receives both site and list by ref, so on OK both clones are
        /// committed to keep the site and list consistent.
        /// </summary>
        private bool IsValidSharePointList(bool required)
        {
            K2Field _sharePointSite = WizardDefinition.SharePointSite.Clone();
            K2Field _sharePointList = WizardDefinition.SharePointList.Clone();
            bool bResult = false;

            //always do a list evaluation
            ModalWindowButtonTypes _result = SharePointValidation.EvaluateDesignTimeSharePointList(K2TxTSharePointSite, ref _sharePointSite, K2TxTSharePointList, ref _sharePointList, required, BrowserType.Lists);
            if (_result == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = _sharePointSite.Clone();
                WizardDefinition.SharePointList = _sharePointList.Clone();
                bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// Folder validity is left wholly to SharePointValidation, which checks the folder textbox.
        /// </summary>
        private bool IsValidSharePointFolder()
        {
            return SharePointValidation.EvaluateDesignTimeSharePointFolder(K2TxTSharePointFolder);
        }

        /// <summary>
        /// The first evaluation stands unless the field is a value-type part; in that case a whole
        /// number such as "42" passes at once, while text such as "report.docx" is evaluated again
        /// with the overload that takes true and MimeType.ANY.
        /// </summary>
        private bool IsValidSharePointListItem()
        {
            bool bResult = false;

            bResult = SharePointValidation.EvaluateDesignTimeSharePointListItem(this.K2TxTSharePointListItem);
            if (SharePointValidation.IsValueTypePartField(this.K2TxTSharePointListItem.K2Field) == true)
            {
                int ID;
                if (int.TryParse(K2TxTSharePointListItem.DesignTimeValue, out ID))
                {
                    bResult = true;
                }
                else
                {
                    bResult = SharePointValidation.EvaluateDesignTimeSharePointListItem(K2TxTSharePointListItem, true, Validation.StandardValidation.MimeType.ANY);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Applies the page's localized resources to its controls.
        /// </summary>
        void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        #region ReadSharePointList
        /// <summary>
        /// Opens a browser over all lists of the given site, with the list textbox as its
        /// ResultField; any exception while setting up or showing it is reported as an invalid site
        /// on the list textbox.
        /// </summary>
        private void ReadSharePointList(K2Field sharePointSite)
        {
            try
            {
                this._sharePointBrowserWindow = new DialogWindow(WizardHost);

                this._sharePointBrowserWindow.Type = BrowserType.AllLists;
                this._sharePointBrowserWindow.SiteURL = sharePointSite;
                this._sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
                this._sharePointBrowserWindow.ResultField = this.K2TxTSharePointList;
                // Handlers are attached to the new window on each call; MyOK reads the window
                // through the field, so it sees the newest one.
                this._sharePointBrowserWindow.OKClicked += new EventHandler(this.MyOK);
                this._sharePointBrowserWindow.CancelClicked += new EventHandler(this.MyCancel);
                this._sharePointBrowserWindow.ReturnSelectedObject = true;
                this._sharePointBrowserWindow.ShowDialog();
            }
            catch
            {
                this.ShowK2Error(this.K2TxTSharePointList, SourceCode.Workflow.Design.SharePoint.SPSharedResources.errorInvalidSite);
            }
        }
        #endregion

        #region ReadSharePointFolder
        /// <summary>
        /// Works like ReadSharePointList but browses folders and writes into the folder textbox;
        /// any exception is reported as an invalid site on that textbox.
        /// </summary>
        private void ReadSharePointFolder(K2Field sharePointSite)
        {
            try
            {
                this._sharePointBrowserWindow = new DialogWindow(WizardHost);

                this._sharePointBrowserWindow.Type = BrowserType.Folders;
                this._sharePointBrowserWindow.SiteURL = sharePointSite;
                this._sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
                this._sharePointBrowserWindow.ResultField = this.K2TxTSharePointFolder;
                //retrieve just folders for selected the Document library
                this._sharePointBrowserWindow.ParentValue = SharePointValidation.GetSharePointList(K2TxTSharePointList, WizardDefinition.SharePointList).DesignTimeValue;
                this._sharePointBrowserWindow.OKClicked += new EventHandler(this.MyOK);
                this._sharePointBrowserWindow.CancelClicked += new EventHandler(this.MyCancel);
                this._sharePointBrowserWindow.ReturnSelectedObject = true;
                this._sharePointBrowserWindow.ShowDialog();
            }
            catch
            {
                this.ShowK2Error(this.K2TxTSharePointFolder, SourceCode.Workflow.Design.SharePoint.SPSharedResources.errorInvalidSite);
            }
        }
        #endregion
        #region InitializePage
        /// <summary>
        /// The help index is first set for the action and then replaced when the item type matches;
        /// for example Add with Lists ends as "21070", and an action outside the three handled
        /// leaves PageHelpIndex unchanged.
        /// </summary>
        private void InitializePage()
        {
            #region set help
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Add)
            {
                this.PageHelpIndex = "21029";
                if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Roles)
                {
                    this.PageHelpIndex = "21068";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Sites)
                {
                    this.PageHelpIndex = "21069";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Lists)
                {
                    this.PageHelpIndex = "21070";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Folders)
                {
                    this.PageHelpIndex = "21071";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.ListItems)
                {
                    this.PageHelpIndex = "21072";
                }
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Remove)
            {
                this.PageHelpIndex = "21030";
                if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Roles)
                {
                    this.PageHelpIndex = "21073";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Sites)
                {
                    this.PageHelpIndex = "21074";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Lists)
                {
                    this.PageHelpIndex = "21075";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Folders)
                {
                    this.PageHelpIndex = "21076";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.ListItems)
                {
                    this.PageHelpIndex = "21077";
                }
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.SendPermissions)
            {
                this.PageHelpIndex = "21078";

                // SendPermissions follows the same pattern, with its own index for each item type.
                if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Roles)
                {
                    this.PageHelpIndex = "21079";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Sites)
                {
                    this.PageHelpIndex = "21080";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Lists)
                {
                    this.PageHelpIndex = "21081";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Folders)
                {
                    this.PageHelpIndex = "21082";
                }
                else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.ListItems)
                {
                    this.PageHelpIndex = "21083";
                }
            }
            #endregion
            //associate data with controls
            InitializeK2();
            //initialize the resources
            InitializeResources();
            // Runs after InitializeResources, so the per-type title and info text are the last
            // ones set.
            LoadPageContext();
        }
        #endregion
        #region Bind
        /// <summary>
        /// Hands the item's field objects to the textboxes; Save copies the textboxes' fields back,
        /// so the two methods form a round trip.
        /// </summary>
        private void Bind()
        {
            this.K2TxTSharePointSite.K2Field = this.SharePointPeopleAndGroupsItem.SharePointSite;
            this.K2TxTSharePointList.K2Field = this.SharePointPeopleAndGroupsItem.SharePointList;
            this.K2TxTSharePointFolder.K2Field = this.SharePointPeopleAndGroupsItem.SharePointFolder;
            this.K2TxTSharePointListItem.K2Field = this.SharePointPeopleAndGroupsItem.SharePointListItem;
        }
        #endregion
        #region LoadData
        /// <summary>
        /// Bind runs before the null check below and dereferences the item, so the item must be set
        /// here as well.
        /// </summary>
        private void LoadData()
        {
            Bind();
            if (SharePointPeopleAndGroupsItem != null)
            {
                // Every optional control starts hidden and the switch shows only those the item
                // type needs.
                this.K2TxTSharePointList.Visibility = System.Windows.Visibility.Hidden;
                this.K2TxTSharePointFolder.Visibility = System.Windows.Visibility.Hidden;
                this.K2TxTSharePointListItem.Visibility = System.Windows.Visibility.Hidden;
                this.CMDSharePointListBrowse.Visibility = System.Windows.Visibility.Hidden;
                this.CMDSharePointFolderBrowse.Visibility = System.Windows.Visibility.Hidden;
                this.UserOrGroupDestination_txbSharePointList.Visibility = System.Windows.Visibility.Hidden;
                this.UserOrGroupDestination_txbSharePointFolder.Visibility = System.Windows.Visibility.Hidden;
                this.UserOrGroupDestination_txbSharePointListItem.Visibility = System.Windows.Visibility.Hidden;
                //set the grid row height to 0 for rows that will be hidden from the page
                this.gridUserOrGroupDestination.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Auto);
                this.gridUserOrGroupDestination.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Auto);
                this.gridUserOrGroupDestination.RowDefinitions[6].Height = new GridLength(0, GridUnitType.Auto);
                // Example: Lists sets rows 4 and 6 to zero and shows the list controls, Folders
                // sets only row 6 to zero, ListItems keeps every row and shows all controls, and
                // Sites collapses all three.
                switch (SharePointPeopleAndGroupsItem.SharePointItemType)
                {
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Sites:
                        this.gridUserOrGroupDestination.RowDefinitions[2].Height = new GridLength(0);
                        this.gridUserOrGroupDestination.RowDefinitions[4].Height = new GridLength(0);
                        this.gridUserOrGroupDestination.RowDefinitions[6].Height = new GridLength(0);
                        break;
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Lists:
                        this.gridUserOrGroupDestination.RowDefinitions[4].Height = new GridLength(0);
                        this.gridUserOrGroupDestination.RowDefinitions[6].Height = new GridLength(0);
                        this.K2TxTSharePointList.Visibility = System.Windows.Visibility.Visible;
                        this.CMDSharePointListBrowse.Visibility = System.Windows.Visibility.Visible;
                        this.UserOrGroupDestination_txbSharePointList.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Folders:
                        this.gridUserOrGroupDestination.RowDefinitions[6].Height = new GridLength(0);
                        this.K2TxTSharePointList.Visibility = System.Windows.Visibility.Visible;
                        this.CMDSharePointListBrowse.Visibility = System.Windows.Visibility.Visible;
                        this.UserOrGroupDestination_txbSharePointList.Visibility = System.Windows.Visibility.Visible;
                        this.K2TxTSharePointFolder.Visibility = System.Windows.Visibility.Visible;
                        this.CMDSharePointFolderBrowse.Visibility = System.Windows.Visibility.Visible;
                        this.UserOrGroupDestination_txbSharePointFolder.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.ListItems:
                        this.K2TxTSharePointList.Visibility = System.Windows.Visibility.Visible;
                        this.CMDSharePointListBrowse.Visibility = System.Windows.Visibility.Visible;
                        this.UserOrGroupDestination_txbSharePointList.Visibility = System.Windows.Visibility.Visible;
                        this.K2TxTSharePointFolder.Visibility = System.Windows.Visibility.Visible;
                        this.CMDSharePointFolderBrowse.Visibility = System.Windows.Visibility.Visible;
                        this.UserOrGroupDestination_txbSharePointFolder.Visibility = System.Windows.Visibility.Visible;
                        this.K2TxTSharePointListItem.Visibility = System.Windows.Visibility.Visible;
                        this.UserOrGroupDestination_txbSharePointListItem.Visibility = System.Windows.Visibility.Visible;
                        break;
                    // Roles and other types keep Auto rows with all optional controls hidden.
                    default:
                        break;
                }
            }
            // Titles are set again after binding, then the design-time link is shown or hidden
            // from the stored site and list.
            LoadPageContext();
            EvaluateDesignTimeLink();
        }
        #endregion
        #region LoadPageContext
        /// <summary>
        /// Picks title and info text by item type and then by action; only Add and Remove have text
        /// here, so SendPermissions and Roles keep whatever the page had.
        /// </summary>
        private void LoadPageContext()
        {
            if (SharePointPeopleAndGroupsItem != null)
            {
                switch (SharePointPeopleAndGroupsItem.SharePointItemType)
                {
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Sites:
                        if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Add)
                        {
                            this.pageUserOrGroupDestination.TitleBarContent = ResourceManager.GetString("labelSharePointSiteConnectionAddUsersAndGroupsTitleBarContent", CultureInfo);
                            this.pageUserOrGroupDestination.InfoBarContent = ResourceManager.GetString("labelSharePointSiteConnectionAddUsersAndGroupsInfoBarContent", CultureInfo);
                        }
                        else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Remove)
                        {
                            this.pageUserOrGroupDestination.TitleBarContent = ResourceManager.GetString("labelSharePointSiteConnectionRemoveUsersAndGroupsTitleBarContent", CultureInfo);
                            this.pageUserOrGroupDestination.InfoBarContent = ResourceManager.GetString("labelSharePointSiteConnectionRemoveUsersAndGroupsInfoBarContent", CultureInfo);
                        }
                        break;
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Lists:
                        if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Add)
                        {
                            this.pageUserOrGroupDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListConnectionAddUsersAndGroupsTitleBarContent", CultureInfo);
                            this.pageUserOrGroupDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListConnectionAddUsersAndGroupsInfoBarContent", CultureInfo);
                        }
                        else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Remove)
                        {
                            this.pageUserOrGroupDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListConnectionRemoveUsersAndGroupsTitleBarContent", CultureInfo);
                            this.pageUserOrGroupDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListConnectionRemoveUsersAndGroupsInfoBarContent", CultureInfo);
                        }
                        break;
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Folders:
                        if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Add)
                        {
                            this.pageUserOrGroupDestination.TitleBarContent = ResourceManager.GetString("labelSharePointFolderConnectionAddUsersAndGroupsTitleBarContent", CultureInfo);
                            this.pageUserOrGroupDestination.InfoBarContent = ResourceManager.GetString("labelSharePointFolderConnectionAddUsersAndGroupsInfoBarContent", CultureInfo);
                        }
                        else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Remove)
                        {
                            this.pageUserOrGroupDestination.TitleBarContent = ResourceManager.GetString("labelSharePointFolderConnectionRemoveUsersAndGroupsTitleBarContent", CultureInfo);
                            this.pageUserOrGroupDestination.InfoBarContent = ResourceManager.GetString("labelSharePointFolderConnectionRemoveUsersAndGroupsInfoBarContent", CultureInfo);
                        }
                        break;
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.ListItems:
                        if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Add)
                        {
                            this.pageUserOrGroupDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListItemConnectionAddUsersAndGroupsTitleBarContent", CultureInfo);
                            this.pageUserOrGroupDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListItemConnectionAddUsersAndGroupsInfoBarContent", CultureInfo);
                        }
                        else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Remove)
                        {
                            this.pageUserOrGroupDestination.TitleBarContent = ResourceManager.GetString("labelSharePointListItemConnectionRemoveUsersAndGroupsTitleBarContent", CultureInfo);
                            this.pageUserOrGroupDestination.InfoBarContent = ResourceManager.GetString("labelSharePointListItemConnectionRemoveUsersAndGroupsInfoBarContent", CultureInfo);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
        #region InitializeK2
        /// <summary>
        /// Registers each textbox with the wizard's context service, using this page's wizard or
        /// else the host's current wizard, applies the shared textbox flags and links each textbox
        /// to its context browser button.
        /// </summary>
        private void InitializeK2()
        {
            Type[] oFieldPartTypes = new Type[] {typeof(XmlFieldPart), 
                                                 typeof(DataFieldPart), 
                                                 typeof(ValueTypePart)
                                                };
            if (this.Wizard != null)
            {
                // Only the site textbox is registered with the extra SharePointURL type.
                Shared.AddContextService(this.K2TxTSharePointSite, this.Wizard, typeof(SharePointURL));
            }
            else
            {
                Shared.AddContextService(this.K2TxTSharePointSite, WizardHost.CurrentWizard as PropertyWizard, typeof(SharePointURL));
            }
            Shared.SetK2TextboxProperties(this.K2TxTSharePointSite, true, true, true, false);
            this.K2TxTSharePointSite.ContextBrowserButton = this.CMDK2CTXSharePointSite;

            if (this.Wizard != null)
            {
                Shared.AddContextService(this.K2TxTSharePointList, this.Wizard);
            }
            else
            {
                Shared.AddContextService(this.K2TxTSharePointList, WizardHost.CurrentWizard as PropertyWizard);
            }
            Shared.SetK2TextboxProperties(this.K2TxTSharePointList, true, true, true, false);
            this.K2TxTSharePointList.ContextBrowserButton = this.CMDK2CTXSharePointList;

            if (this.Wizard != null)
            {
                Shared.AddContextService(this.K2TxTSharePointFolder, this.Wizard);
            }
            else
            {
                Shared.AddContextService(this.K2TxTSharePointFolder, WizardHost.CurrentWizard as PropertyWizard);
            }
            // The folder textbox gets a first flag of true only for Folders items; for list items
            // the folder is optional, as in OnValidate.
            if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Folders)
            {
                Shared.SetK2TextboxProperties(this.K2TxTSharePointFolder, true, true, true, false);
            }
            else
            {
                Shared.SetK2TextboxProperties(this.K2TxTSharePointFolder, false, true, true, false);
            }
            this.K2TxTSharePointFolder.ContextBrowserButton = this.CMDK2CTXSharePointFolder;

            if (this.Wizard != null)
            {
                Shared.AddContextService(this.K2TxTSharePointListItem, this.Wizard);
            }
            else
            {
                Shared.AddContextService(this.K2TxTSharePointListItem, WizardHost.CurrentWizard as PropertyWizard);
            }
            Shared.SetK2TextboxProperties(this.K2TxTSharePointListItem, true, true, true, false);
            this.K2TxTSharePointListItem.ContextBrowserButton = this.CMDK2CTXSharePointListItem;
        }
        #endregion

        /// <summary>
        /// Confirms the site first, then calls the web service in a loop: success stores the web
        /// and ends the loop, while a failure asks for credentials and retries only when the prompt
        /// returns OK.
        /// </summary>
        private void GetSharePointSiteProperties()
        {
            //test the connection
            bool isValidSite = IsValidSharePointSite(true);

            if (isValidSite == false)
            {
                ShowK2Error(K2TxTSharePointSite, SharePointValidation.ErrorMessage);
                return;
            }
            WebServices k2WebService = new WebServices();
            K2SPWebs k2Service = new K2SPWebs();
            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;
            do
            {
                try
                {
                    // The URI comes from the site as resolved from the textbox and stored field,
                    // rebuilt on each attempt.
                    K2Uri k2Uri = new K2Uri(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);
                    System.Net.CredentialCache ccache = null;
                    ccache = EventItem.CredentialCache;
                    k2WebService.SetProperties(k2Service, k2Uri.FormatURI(true), "_vti_bin/K2SPWebs.asmx", ccache, false, SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());
                    // The cache read from EventItem is given to the service and assigned back, so
                    // later calls use the same cache.
                    EventItem.CredentialCache = ccache;
                    _k2SPWeb = k2Service.GetWeb();
                    break;
                }
                catch (Exception ex)
                {
                    CredentialCache cc = null;
                    cc = EventItem.CredentialCache;
                    // Example: the first attempt throws, the user confirms new credentials so
                    // result is OK and the loop retries; choosing Cancel ends the loop with
                    // _k2SPWeb not assigned.
                    result = SourceCode.Workflow.WizardFramework.Authentication.EventAssist.GetCorrectCredentials(k2Service.Url, cc, ex.Message, false);
                    EventItem.CredentialCache = cc;
                }
            }
            while (result == System.Windows.Forms.DialogResult.OK);
            // The service is disposed once the loop ends, whether or not a web was fetched.
            k2Service.Dispose();
        }

        #region EvaluteDesignTimeLink
        /// <summary>
        /// The design-time values link is enabled when the stored site or list has any parts; for
        /// example an empty site with a one-part list still shows it.
        /// </summary>
        private void EvaluateDesignTimeLink()
        {
            if (WizardDefinition.SharePointSite.Parts.Count > 0)
            {
                this.TxTDesignTimeValues.IsEnabled = true;
                this.TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
            }
            else if (WizardDefinition.SharePointList.Parts.Count > 0)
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
        #endregion

        #region Save
        /// <summary>
        /// Copies references from the textboxes to the item and always returns true.
        /// </summary>
        private bool Save()
        {
            this.SharePointPeopleAndGroupsItem.SharePointSite = K2TxTSharePointSite.K2Field;
            this.SharePointPeopleAndGroupsItem.SharePointList = K2TxTSharePointList.K2Field;
            this.SharePointPeopleAndGroupsItem.SharePointFolder = K2TxTSharePointFolder.K2Field;
            this.SharePointPeopleAndGroupsItem.SharePointListItem = K2TxTSharePointListItem.K2Field;

            return true;
        }
        #endregion

        #region EvaluateSharePointSite
        /// <summary>
        /// The site is always required; the textbox's error is shown on failure and cleared on
        /// success, so repeated validation does not leave stale errors.
        /// </summary>
        private bool EvaluateSharePointSite()
        {
            if (IsValidSharePointSite(true) == false)
            {
                this.ShowK2Error(K2TxTSharePointSite, SharePointValidation.ErrorMessage);
                return false;
            }
            else
            {
                this.HideK2Error(K2TxTSharePointSite);
                return true;
            }
        }
        #endregion

        #region EvaluateSharePointList
        /// <summary>
        /// Passes required as false; the error on the list textbox is shown or cleared to match the
        /// result.
        /// </summary>
        private bool EvaluateSharePointList()
        {
            if (!IsValidSharePointList(false))
            {
                this.ShowK2Error(K2TxTSharePointList, SharePointValidation.ErrorMessage);
                return false;
            }
            else
            {
                this.HideK2Error(K2TxTSharePointList);
                return true;
            }
        }
        #endregion

        #region EvaluateSharePointFolder
        /// <summary>
        /// Shows the validator's message on the folder textbox on failure and clears it on success.
        /// </summary>
        private bool EvaluateSharePointFolder()
        {
            if (!IsValidSharePointFolder())
            {
                this.ShowK2Error(K2TxTSharePointFolder, SharePointValidation.ErrorMessage);
                return false;
            }
            else
            {
                this.HideK2Error(K2TxTSharePointFolder);
                return true;
            }
        }
        #endregion

        #region EvaluateSharePointListItem
        /// <summary>
        /// When the validator leaves ErrorMessage null or empty, a generic invalid list item
        /// message is shown so the error is never blank.
        /// </summary>
        private bool EvaluateSharePointListItem()
        {
            if (IsValidSharePointListItem() == false)
            {
                if (string.IsNullOrEmpty(SharePointValidation.ErrorMessage) == true)
                {
                    ShowK2Error(K2TxTSharePointListItem, SourceCode.Workflow.Design.SharePoint.SPSharedResources.errorInvalidListItemFileName);
                }
                else
                {
                    ShowK2Error(K2TxTSharePointListItem, SharePointValidation.ErrorMessage);
                }
                return false;
            }
            else
            {
                HideK2Error(K2TxTSharePointListItem);
                return true;
            }
        }
        #endregion
        #endregion
    }
}
