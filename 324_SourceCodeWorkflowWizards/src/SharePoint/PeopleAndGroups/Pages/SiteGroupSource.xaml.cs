/*
 * Lets the wizard author choose the SharePoint site and, depending on the event's action, either
 * an existing SharePoint group or the data field that supplies a new group's name. On activation,
 * InitializePage and LoadData copy the values held on SharePointPeopleAndGroupsItem into the site
 * and group text boxes. They also pick the help index, title text, visible grid rows and enabled
 * controls for the current action. OnValidate checks the site through SharePointValidation, which
 * writes a confirmed site back to WizardDefinition, and then checks the group where the action
 * needs one. Save runs on validate and on deactivate and copies the controls back to the item. The
 * group browse button opens a SharePoint groups dialog that fills the group text box directly.
 */
using System;
using System.Text;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Authoring;
using System.Windows.Markup;
using System.Windows;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using System.Windows.Controls;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.VisualDesigners;
using System.Windows.Input;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Validations;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using SourceCode.Workflow.Authoring.Interfaces;
using SourceCode.Workflow.Wizards.SharePoint.Shared;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Wizards.SharePoint.Browser.Design;




namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    /// <summary>
    /// Interaction logic for SiteGroupSource.xaml
    /// </summary>
    public partial class SiteGroupSource : WizardPage
    {
        #region Private Declarations

        /// <summary>
        /// Backing store of WizardHost. It must be set before SharePointValidation is first read,
        /// and before any path that runs without a Wizard, because those paths read the host's
        /// current wizard.
        /// </summary>
        public IWizardHostService _IWizardHostService;
        /// <summary>
        /// Backing store of the SharePointPeopleAndGroupsItem property: Bind reads from this item
        /// and Save writes to it. It has to be assigned before the page is activated, because Bind
        /// dereferences it without a check.
        /// </summary>
        public SharePointPeopleAndGroupsItem _SharePointPeopleAndGroupsItem;
        /// <summary>
        /// Created on first use by ResourceManager and disposed in Dispose.
        /// </summary>
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService = null;
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
        private IModalWindow _modalWindow = null;
        /// <summary>
        /// Released in Dispose if it was set.
        /// </summary>
        private SharePoint.Shared.ControlContent.SingleTextBox _k2TextBoxWindow = null;
        /// <summary>
        /// The group browser last opened by ReadSharePointGroupCollection. It is kept so Dispose
        /// can unhook MyOK and MyCancel before disposing it.
        /// </summary>
        private DialogWindow _sharePointBrowserWindow = null;
        /// <summary>
        /// Released in Dispose if it was set.
        /// </summary>
        private K2Field _inputK2Field = null;
        /// <summary>
        /// Created on first read of SharePointValidation once a host is present. Its ErrorMessage
        /// is the text shown next to whichever box failed validation.
        /// </summary>
        private SharePointValidation _sharePointValidation = null;

        #endregion

        #region Constructors
        
        /// <summary>
        /// Hooks Loaded and the group box's part filter. Dispose removes both handlers again.
        /// </summary>
        public SiteGroupSource(PersistableContainerObject obj) : base(obj)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SiteGroupSource_Loaded);
            // Every part added to the group box goes through K2TxTSharePointGroup_AddingFieldPart,
            // whose return value decides whether the part is accepted.
            K2TxTSharePointGroup.AddingFieldPart += new AddingPartHandler(K2TxTSharePointGroup_AddingFieldPart);
			
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// DataObject is cast with as. If it is not a UserManagementEvent, the cast yields null and
        /// reading EventItem throws NullReferenceException.
        /// </summary>
        private UserManagementEventItem EventItem
        {
            get
            {
                return (DataObject as UserManagementEvent).EventItem;
            }
        }

        public IWizardHostService WizardHost
        {
            get { return this._IWizardHostService; }
            set { this._IWizardHostService = value; }
        }

        /// <summary>
        /// Holds SharePointSite, the design-time site field. IsValidSharePointSite and the link
        /// editor replace it, and EvaluateDesignTimeLink reads it.
        /// </summary>
        public UserManagementWizardDefinition WizardDefinition
        {
            get
            {
                return (DataObject as UserManagementEvent).WizardDefinition as UserManagementWizardDefinition;
            }
        }

        public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
        {
            get { return this._SharePointPeopleAndGroupsItem; }
            set { this._SharePointPeopleAndGroupsItem = value; }
        }

        /// <summary>
        /// Built once, on the first read after WizardHost is set, from the host, the event item and
        /// that item's credential cache. Before a host exists it returns null, so reading
        /// ErrorMessage through it would throw.
        /// </summary>
        public SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation SharePointValidation
        {
            get
            {
                if (WizardHost != null && _sharePointValidation == null)
                {
                    _sharePointValidation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                }

                return _sharePointValidation;
            }
            set
            {
                _sharePointValidation = value;
            }
        }

        /// <summary>
        /// Created on first access for the people-and-groups resource set and reused for every
        /// string lookup and for InitializeResources.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// Every resource lookup on this page uses the current UI culture.
        /// </summary>
        public System.Globalization.CultureInfo CultureInfo
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Handles the initialized event of the wizard page
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Handles the activate event of the wizard page
        /// </summary>
        /// <returns>True to allow the page to activate</returns>
        protected override bool OnActivate()
        {
            // InitializePage and LoadData run whether or not the page is hosted in a Wizard.
            // InitializePage itself also calls LoadData, so the controls are bound from the item
            // twice on each activation.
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
        /// Handles the deactivate event of the wizard page
        /// </summary>
        /// <returns>True to allow the wizard to go to the previous page, false to cancel wizard</returns>
        protected override bool OnDeactivate()
        {
            // Saving before leaving keeps the author's edits on the item even when the page is
            // left without passing OnValidate.
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Handles the validate event of the wizard page
        /// </summary>
        /// <returns>True to allow the wizard page to move to the next page, false otherwise.</returns>
        protected override bool OnValidate()
        {
            //Site
            if (!IsValidSharePointSite(true))
            {
                // A site that fails evaluation shows SharePointValidation's message on the site
                // box and blocks navigation. The group is not checked until the site passes.
                ShowK2Error(K2TxTSharePointSite, SharePointValidation.ErrorMessage);
                return false;
            }
            else
            {
                HideK2Error(K2TxTSharePointSite);
            }

            // The group check depends on the action. For Create the group box is checked only when
            // the checkbox is ticked, because the name then comes from a field. The four actions
            // that work on an existing group always require one. Any other action skips the group
            // check.
            switch (EventItem.Action)
            {
                //Group
                case UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup:
                    if (CHKCreateGroupField.IsChecked.Value)
                    {
                        if (!SharePointValidation.EvaluateDesignTimeSharePointGroup(K2TxTSharePointGroup))
                        {
                            ShowK2Error(K2TxTSharePointGroup, SharePointValidation.ErrorMessage);
                            return false;
                        }
                        else
                        {
                            HideK2Error(K2TxTSharePointGroup);
                        }
                    }
                    break;

                case UserManagementEventItem.ePeopleAndGroupsAction.AddUsersAndGroupsToSharePointGroup:
                case UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersAndGroupsFromSharePointGroup:
                case UserManagementEventItem.ePeopleAndGroupsAction.DeleteSharePointGroup:
                case UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions:
                    if (!SharePointValidation.EvaluateDesignTimeSharePointGroup(K2TxTSharePointGroup))
                    {
                        ShowK2Error(K2TxTSharePointGroup, SharePointValidation.ErrorMessage);
                        return false;
                    }
                    else
                    {
                        HideK2Error(K2TxTSharePointGroup);
                    }
                    break;

            }
            // Save runs only after every check has passed, so a failed validation leaves the item
            // as it was when the page was last saved.
            Save();
            return base.OnValidate();
        }

        /// <summary>
        /// Handles the set plug-in context event of the wizard page
        /// </summary>
        protected override void OnSetPluginContext()
        {
            // Re-runs page setup so that the help index, bindings, context services, localized
            // text and titles follow the new plug-in context.
            InitializePage();
            base.OnSetPluginContext();
        }

        /// <summary>
        /// Handles the get infotip text event of the wizard page
        /// </summary>
        /// <returns>A string containing the infotip</returns>
        protected internal virtual string OnGetInfoTipText()
        {
            // The info tip is a resource string looked up with the current UI culture.
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        /// <summary>
        /// Releases the helpers and dialogs this page created and removes the handlers added in the
        /// constructor and in ReadSharePointGroupCollection. The references are cleared even when
        /// disposing is false.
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
                if (_inputK2Field != null)
                {
                    _inputK2Field.Dispose();
                    _inputK2Field = null;
                }
                if (_k2TextBoxWindow != null)
                {
                    _k2TextBoxWindow.Dispose();
                    _k2TextBoxWindow = null;
                }
                if (_modalWindow != null)
                {
                    ((IDisposable)_modalWindow).Dispose();
                    _modalWindow = null;
                }
                if (_sharePointBrowserWindow != null)
                {
                    // Removing with a new delegate works because delegates compare equal when
                    // their target and method match. This detaches the same handlers that
                    // ReadSharePointGroupCollection attached.
                    _sharePointBrowserWindow.OKClicked -= new EventHandler(MyOK);
                    _sharePointBrowserWindow.CancelClicked -= new EventHandler(MyCancel);
                    _sharePointBrowserWindow.Dispose();
                    _sharePointBrowserWindow = null;
                }
                this.Loaded -= new RoutedEventHandler(SiteGroupSource_Loaded);
                K2TxTSharePointGroup.AddingFieldPart -= new AddingPartHandler(K2TxTSharePointGroup_AddingFieldPart);
            }
            _sharePointPeopleAndGroupsItem = null;
            _IWizardHostService = null;
            _resourceManager = null;
            _sharePointValidation = null;
            base.Dispose(disposing);
        }

        #endregion Methods

        #region Event Handlers

        private void SiteGroupSource_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void CHKCreateGroupField_Unchecked(object sender, RoutedEventArgs e)
        {
            // The checkbox only has an effect for Create. It turns the group box, its context
            // button and its required flag on or off together.
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup)
            {
                EnableSharePointGroupField(false);
            }
        }

        private void CHKCreateGroupField_Checked(object sender, RoutedEventArgs e)
        {
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup)
            {
                EnableSharePointGroupField(true);
            }
        }
        
        /// <summary>
        /// The site is validated first, which can replace WizardDefinition.SharePointSite. If it
        /// fails, the error is shown on the site box and no browser opens. Otherwise
        /// GetSharePointSite resolves the site field that the browser connects to.
        /// </summary>
        private void CMDSharePointGroupBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Evaluate design time value of the SharePoint Site link
            bool result = IsValidSharePointSite(true);

            if (!result)
            {
                ShowK2Error(this.K2TxTSharePointSite, SharePointValidation.ErrorMessage);
                return;
            }

            ReadSharePointGroupCollection(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite));
        }

        public void MyCancel(object sender, EventArgs e)
        { }

        /// <summary>
        /// After the browser's OK, the design-time link is shown or hidden again according to
        /// whether WizardDefinition.SharePointSite now has any parts.
        /// </summary>
        public void MyOK(object sender, EventArgs e)
        {
            EvaluateDesignTimeLink();
        }

        /// <summary>
        /// The stored site is edited through a clone and copied back only when the editor returns
        /// OK, so Cancel leaves WizardDefinition unchanged.
        /// </summary>
        private void TxTDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var evalField = WizardDefinition.SharePointSite.Clone<K2Field>();
            ModalWindowButtonTypes result = SharePointValidation.EditSharePointSite(K2TxTSharePointSite, ref evalField);
            if (result == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = evalField.Clone<K2Field>();
            }
        }

        /// <summary>
        /// Tests the site box's design-time value with the event's credentials. It uses the hosting
        /// Wizard when there is one, otherwise the host's current wizard cast to PropertyWizard.
        /// </summary>
        private void CMDSharePointSiteTest_Click(object sender, RoutedEventArgs e)
        {
            if (Wizard != null)
            {
                WizardHelper.TestConnection(Wizard, K2TxTSharePointSite.DesignTimeValue, EventItem.CredentialCache);
            }
            else
            {
                WizardHelper.TestConnection(WizardHost.CurrentWizard as PropertyWizard, K2TxTSharePointSite.DesignTimeValue, EventItem.CredentialCache);
            }
        }

        /// <summary>
        /// Returns true to accept a part. For Create, an XmlFieldPart is accepted only when its
        /// XPath is longer than one character, so "/" is refused while "/Group/Name" is accepted. A
        /// DataFieldPart is accepted only when its type is Text. Parts that pass neither test are
        /// refused.
        /// </summary>
        bool K2TxTSharePointGroup_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is XmlFieldPart && EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup)
            {
                if ((part as XmlFieldPart).XPath.Length > 1)
                {
                    //Only element nodes allowed for this field control
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (part is DataFieldPart)
            {
                if ((part as DataFieldPart).Type == DataTypes.Text)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        #endregion Event Handlers

        #region Support Methods

        /// <summary>
        /// Evaluates a clone of the stored site, with required passed through. Only an OK result
        /// copies the clone back and returns true. Any other button result returns false and leaves
        /// WizardDefinition untouched.
        /// </summary>
        private bool IsValidSharePointSite(bool required)
        {
            Boolean retVal = false;

            K2Field evalField = WizardDefinition.SharePointSite.Clone<K2Field>();
            ModalWindowButtonTypes result = SharePointValidation.EvaluateDesignTimeSharePointSite(this.K2TxTSharePointSite, ref evalField, required);
            if (result == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = evalField.Clone<K2Field>();
                retVal = true;
            }

            return retVal;
        }

        

        /// <summary>
        /// Initializes resources.
        /// </summary>
        private void InitializeResources()
        {
            // Applies the localized resource strings to this page's controls.
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Sets up a browser that lists SharePoint groups on the given site, filtered to
        /// security-group principals and using the event's credentials. The selection is written
        /// straight into K2TxTSharePointGroup. ShowDialog blocks until the dialog closes.
        /// </summary>
        private void ReadSharePointGroupCollection(SourceCode.Workflow.Authoring.K2Field sharePointSite)
        {
            try
            {
                _sharePointBrowserWindow = new DialogWindow(WizardHost);
                _sharePointBrowserWindow.Type = BrowserType.SPGroups;
                _sharePointBrowserWindow.PrincipalFilter = K2SPPrincipalType.SecurityGroup;
                _sharePointBrowserWindow.Type = BrowserType.SPGroups;
                _sharePointBrowserWindow.SiteURL = sharePointSite;
                _sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
                _sharePointBrowserWindow.ResultField = K2TxTSharePointGroup;
                _sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
                _sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
                _sharePointBrowserWindow.ReturnSelectedObject = true;
                _sharePointBrowserWindow.ShowDialog();
            }
            catch
            {
                // Any exception while building or showing the browser is reported as an invalid
                // site on the site box, whatever the cause.
                ShowK2Error(K2TxTSharePointSite, SPSharedResources.errorInvalidSite);
            }
        }

        /// <summary>
        /// The group box and its context button are enabled together, and the box is required
        /// exactly when it is enabled.
        /// </summary>
        private void EnableSharePointGroupField(bool State)
        {
            CMDK2CTXSharePointGroup.IsEnabled = State;
            K2TxTSharePointGroup.IsEnabled = State;
            K2TxTSharePointGroup.IsRequired = State;
        }
        
        
        /// <summary>
        /// Initializes the page and sets inputs to its defaults.
        /// </summary>
        private void InitializePage()
        {
            // Each group action gets its own help index. An action not listed here keeps the index
            // already set.
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.AddUsersAndGroupsToSharePointGroup)
            {
                PageHelpIndex = "21021";
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersAndGroupsFromSharePointGroup)
            {
                PageHelpIndex = "21022";
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
            {
                PageHelpIndex = "21023"; 
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup)
            {
                PageHelpIndex = "21025";
            }
            else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.DeleteSharePointGroup)
            {
                PageHelpIndex = "21026"; 
            }


            // Order of setup: LoadData binds and lays out the controls, InitializeK2 attaches
            // context services and allowed part types, InitializeResources localizes the text, and
            // LoadPageContext sets the title and info bar.
            LoadData();
            InitializeK2();
            InitializeResources();
            LoadPageContext();
        }
        
        private void Bind()
        {
            // The site box always shows the item's site. What fills the group box depends on the
            // action.
            K2TxTSharePointSite.K2Field = this.SharePointPeopleAndGroupsItem.SharePointSite;
            switch (EventItem.Action)
            {
                case UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup:
                    // For Create, the group box's enabled state follows the item's Integrate flag.
                    // The box and the checkbox are filled only when a data field was saved for the
                    // name.
                    EnableSharePointGroupField(this.SharePointPeopleAndGroupsItem.K2FieldIntegration.Integrate);
                    if (this.SharePointPeopleAndGroupsItem.K2FieldIntegration.Integrate)
                    {
                        CHKCreateGroupField.IsChecked = true;
                        this.K2TxTSharePointGroup.K2Field = this.SharePointPeopleAndGroupsItem.K2FieldIntegration.K2Field;
                    }
                    break;

                case UserManagementEventItem.ePeopleAndGroupsAction.AddUsersAndGroupsToSharePointGroup:
                case UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersAndGroupsFromSharePointGroup:                
                case UserManagementEventItem.ePeopleAndGroupsAction.DeleteSharePointGroup:                  
                case UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions:
                    // The other group actions show the saved group name. Delete also restores the
                    // remove-members checkbox, which LoadData later sets again by its own rule.
                    this.K2TxTSharePointGroup.K2Field = this.SharePointPeopleAndGroupsItem.SharePointGroup.Name;
                    if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.DeleteSharePointGroup)
                    {
                        this.CHKRemoveUsersAndGroupsInGroup.IsChecked = this.SharePointPeopleAndGroupsItem.SharePointGroup.RemoveUsersAndGroupsInGroup;
                    }
                    break;
            }
        }

        private void LoadData()
        {
            // Binding comes first so that the layout below works on controls that already hold the
            // item's values.
            Bind();

            this.CMDSharePointSiteTest.Visibility = Visibility.Visible;
            this.CMDSharePointSiteTest.IsEnabled = true;
            
            // This resets the group controls. Each action branch below then sets its own state, so
            // for Create the box ends enabled but not required, and for the other group actions it
            // ends enabled and required.
            EnableSharePointGroupField(false);
            if (this.SharePointPeopleAndGroupsItem != null)
            {

                if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup)
                {
                    //Adjust grid for Group fields                  
                    this.gridSiteGroupConnection.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Auto);
                    // Row 2 is sized to content and row 6 is collapsed for Create. Delete reverses
                    // this, and the other three actions collapse both rows.
                    this.gridSiteGroupConnection.RowDefinitions[6].Height = new GridLength(0);
                    
                    this.SiteGroupSource_txbSharePointGroup.Visibility = Visibility.Hidden;
                    this.SiteGroupSource_txbDataField.Visibility = Visibility.Visible;
                    this.K2TxTSharePointGroup.Visibility = Visibility.Visible;
                    this.K2TxTSharePointGroup.IsEnabled = true;
                    // Typed text is not accepted in the group box. Create also hides the browse
                    // button, because a new group has no existing group to pick.
                    this.K2TxTSharePointGroup.AllowUserInput = false;
                    this.K2TxTSharePointGroup.IsRequired = false;
                    this.CMDSharePointGroupBrowse.Visibility = Visibility.Hidden;
                    this.CMDSharePointGroupBrowse.IsEnabled = false;
                    this.CMDK2CTXSharePointGroup.IsEnabled = true;

                }
                else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.DeleteSharePointGroup)
                {
                    //Adjust grid for Group fields                  
                    this.gridSiteGroupConnection.RowDefinitions[2].Height = new GridLength(0);
                    this.gridSiteGroupConnection.RowDefinitions[6].Height = new GridLength(0, GridUnitType.Auto);

                    this.SiteGroupSource_txbSharePointGroup.Visibility = Visibility.Visible;
                    this.SiteGroupSource_txbDataField.Visibility = Visibility.Hidden;
                    this.K2TxTSharePointGroup.Visibility = Visibility.Visible;
                    this.K2TxTSharePointGroup.IsEnabled = true;
                    this.K2TxTSharePointGroup.AllowUserInput = false;
                    this.K2TxTSharePointGroup.IsRequired = true;
                    this.CMDSharePointGroupBrowse.Visibility = Visibility.Visible;
                    this.CMDSharePointGroupBrowse.IsEnabled = true;
                    this.CMDK2CTXSharePointGroup.IsEnabled = true;
                    // A new Delete, with no group named yet, starts with the remove-members option
                    // checked; otherwise the value stored on the item is shown, so the author's
                    // choice is kept on each load.
                    this.CHKRemoveUsersAndGroupsInGroup.IsChecked = this.SharePointPeopleAndGroupsItem.SharePointGroup.RemoveUsersAndGroupsInGroup || this.SharePointPeopleAndGroupsItem.SharePointGroup.Name.Parts.Count == 0;

                }
                else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.AddUsersAndGroupsToSharePointGroup ||
                    EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersAndGroupsFromSharePointGroup ||
                    EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
                {
                    //Adjust grid for Group fields                  
                    this.gridSiteGroupConnection.RowDefinitions[2].Height = new GridLength(0);
                    this.gridSiteGroupConnection.RowDefinitions[6].Height = new GridLength(0);

                    this.SiteGroupSource_txbSharePointGroup.Visibility = Visibility.Visible;
                    this.SiteGroupSource_txbDataField.Visibility = Visibility.Hidden;
                    this.K2TxTSharePointGroup.Visibility = Visibility.Visible;
                    this.K2TxTSharePointGroup.IsEnabled = true;
                    this.K2TxTSharePointGroup.AllowUserInput = false;
                    this.K2TxTSharePointGroup.IsRequired = true;
                    this.CMDSharePointGroupBrowse.Visibility = Visibility.Visible;
                    this.CMDSharePointGroupBrowse.IsEnabled = true;
                    this.CMDK2CTXSharePointGroup.IsEnabled = true;
                }
                
            }

            // Titles and the design-time link are refreshed last, after the item's values are in
            // the controls.
            LoadPageContext();
            EvaluateDesignTimeLink();
        }
        
        private void LoadPageContext()
        {
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.AddUsersAndGroupsToSharePointGroup)
            {
                // Only one of these independent checks can match the action. An action not listed
                // leaves the title and info text unchanged.
                this.pageSiteGroupSource.TitleBarContent = ResourceManager.GetString("labelSiteGroupSourceTitleBarContentAddUsersAndGroups", this.CultureInfo);
                this.pageSiteGroupSource.InfoBarContent = ResourceManager.GetString("labelSiteGroupSourceInfoBarContentAddUsersAndGroups", this.CultureInfo);
            }
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersAndGroupsFromSharePointGroup)
            {
                this.pageSiteGroupSource.TitleBarContent = ResourceManager.GetString("labelSiteGroupSourceTitleBarContentRemoveUsersAndGroups", this.CultureInfo);
                this.pageSiteGroupSource.InfoBarContent = ResourceManager.GetString("labelSiteGroupSourceInfoBarContentRemoveUsersAndGroups", this.CultureInfo);
            }
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup)
            {
                this.pageSiteGroupSource.TitleBarContent = ResourceManager.GetString("labelSiteGroupSourceTitleBarContentCreateSharePointGroup", this.CultureInfo);
                this.pageSiteGroupSource.InfoBarContent = ResourceManager.GetString("labelSiteGroupSourceInfoBarContentCreateSharePointGroup", this.CultureInfo);
            }
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.DeleteSharePointGroup)
            {
                this.pageSiteGroupSource.TitleBarContent = ResourceManager.GetString("labelSiteGroupSourceTitleBarContentDeleteSharePointGroup", this.CultureInfo);
                this.pageSiteGroupSource.InfoBarContent = ResourceManager.GetString("labelSiteGroupSourceInfoBarContentDeleteSharePointGroup", this.CultureInfo);
            }
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
            {
                this.pageSiteGroupSource.TitleBarContent = ResourceManager.GetString("labelSiteGroupSourceTitleBarContentManagePermissions", this.CultureInfo);
                this.pageSiteGroupSource.InfoBarContent = ResourceManager.GetString("labelSiteGroupSourceInfoBarContentManagePermissions", this.CultureInfo);
            }
        }

        private void InitializeK2()
        {
            var types = new Type[] { typeof(XmlFieldPart), typeof(DataFieldPart), typeof(ValueTypePart) };

            if (this.Wizard != null)
            {
                // The site box gets a context service from the hosting Wizard, or from the host's
                // current wizard when there is none, and is tied to SharePointURL.
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTSharePointSite, this.Wizard, typeof(SharePointURL));
            }
            else
            {
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTSharePointSite, WizardHost.CurrentWizard as PropertyWizard, typeof(SharePointURL));
            }

            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTSharePointSite, true, true, true, false);
            K2TxTSharePointSite.ContextBrowserButton = CMDK2CTXSharePointSite;


            if (this.Wizard != null)
            {
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTSharePointGroup, this.Wizard);
            }
            else
            {
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TxTSharePointGroup, WizardHost.CurrentWizard as PropertyWizard);
            }

            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup)
            {
                // For Create the group box is limited to XmlFieldPart and DataFieldPart. These are
                // the same types that K2TxTSharePointGroup_AddingFieldPart checks.
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTSharePointGroup, true, true, false, true, new Type[] { typeof(XmlFieldPart), typeof(DataFieldPart) });
            }
            else
            {
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TxTSharePointGroup, true, true, false, true);
            }

            K2TxTSharePointGroup.ContextBrowserButton = CMDK2CTXSharePointGroup;
                        
        }

        private void EvaluateDesignTimeLink()
        {
            // The design-time values link is shown and enabled only when the site in
            // WizardDefinition has at least one part. An empty site hides and disables it.
            if (this.WizardDefinition.SharePointSite.Parts.Count > 0)
            {
                this.TxTDesignTimeValues.IsEnabled = true;
                this.TxTDesignTimeValues.Visibility = Visibility.Visible;
            }
            else
            {
                this.TxTDesignTimeValues.IsEnabled = false;
                this.TxTDesignTimeValues.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Saves all.
        /// </summary>
        private bool Save()
        {
            // For Create, a ticked box with content stores Integrate true, the field itself and,
            // as Name, the text of its first part. For example, a box holding one part whose text
            // is "GroupName" saves Name as "GroupName". A ticked but empty box leaves the stored
            // integration unchanged, and an unticked box clears only Integrate.
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup)
            {
                if ((CHKCreateGroupField.IsChecked.Value) && (!this.K2TxTSharePointGroup.IsEmpty))
                {
                    this.SharePointPeopleAndGroupsItem.K2FieldIntegration.Integrate = true;
                    this.SharePointPeopleAndGroupsItem.K2FieldIntegration.Name = this.K2TxTSharePointGroup.K2Field.Parts[0].Text;
                    this.SharePointPeopleAndGroupsItem.K2FieldIntegration.K2Field = this.K2TxTSharePointGroup.K2Field;
                }
                else if (!CHKCreateGroupField.IsChecked.Value)
                {
                    this.SharePointPeopleAndGroupsItem.K2FieldIntegration.Integrate = false;
                }
            }

            // The site is saved for every action. The group name is saved for every action except
            // Create, and the remove-members flag only for Delete. The method always returns true.
            this.SharePointPeopleAndGroupsItem.SharePointSite = this.K2TxTSharePointSite.K2Field;
            if (EventItem.Action != UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup)
            {
                this.SharePointPeopleAndGroupsItem.SharePointGroup.Name = this.K2TxTSharePointGroup.K2Field;
            }
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.DeleteSharePointGroup)
            {
                this.SharePointPeopleAndGroupsItem.SharePointGroup.RemoveUsersAndGroupsInGroup = this.CHKRemoveUsersAndGroupsInGroup.IsChecked.Value;
            }

            return true;
        }

        #endregion Support Methods
    }
}
