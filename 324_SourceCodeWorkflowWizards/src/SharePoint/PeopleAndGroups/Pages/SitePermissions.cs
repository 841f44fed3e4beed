/*
 * Shows the permission levels of the target SharePoint site as a column of checkboxes and writes
 * the user's choices back into the page's SharePointPeopleAndGroupsItem. On each activation the
 * site is resolved through SharePointValidation, a Permissions object fetches the site's
 * permission list with the event's credential cache, and boxes are ticked from saved Allow
 * entries. Deactivating or validating the page calls Save, which clears the relevant permission
 * collections and adds back one Allow or Deny entry per checkbox. The first Loaded event builds a
 * select-all and deselect-all ribbon. A design-time link row is shown only while the wizard
 * definition's site field has parts.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;
using System.ServiceModel;
using System.Net;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.SharePoint.WebServices;
using SharePoint = SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.SharePoint.Common;
using SourceCodeSharePoint = SourceCode.Workflow.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
	public partial class SitePermissions : WizardPage, IComponentConnector
	{
		#region Fields

        /// <summary>
        /// Backing field of the WizardHost property; SharePointValidation is created lazily only
        /// after this has been set.
        /// </summary>
        public IWizardHostService _IWizardHostService;
        /// <summary>
        /// Backing field of the SharePointPeopleAndGroupsItem property; it must be set before
        /// activation, because LoadPageContext and InitializePermissionCollection dereference it
        /// straight away.
        /// </summary>
        public SharePointPeopleAndGroupsItem _SharePointPeopleAndGroupsItem;
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
        /// <summary>
        /// Permission list last fetched from the site; ReturnPermissionName looks up checkbox IDs
        /// in it, so Save depends on InitializePermissionCollection having filled it first.
        /// </summary>
        private K2SPPermission[] _k2SPPermissionCollection;
        private SharePointValidation _sharePointValidation;

        /// <summary>
        /// Holds the most recently created ribbon button; a non-null value also tells the Loaded
        /// handler that the ribbon already exists.
        /// </summary>
        K2RibbonItem k2RibbonItem;

		#endregion

        #region Contructors

		public SitePermissions(PersistableContainerObject obj)
			: base(obj)
		{
			InitializeComponent();

            this.Loaded += this.SitePermissions_Loaded;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Requires DataObject to be a UserManagementEvent; otherwise the as-cast yields null and
		/// reading EventItem throws.
		/// </summary>
		private UserManagementEventItem EventItem
		{
			get { return (this.DataObject as UserManagementEvent).EventItem; }
		}

        public IWizardHostService WizardHost
        {
            get { return _IWizardHostService; }
            set { _IWizardHostService = value; }
        }

        /// <summary>
        /// Yields null when the event's WizardDefinition is not a UserManagementWizardDefinition,
        /// and every later SharePointSite access would then throw.
        /// </summary>
        public UserManagementWizardDefinition WizardDefinition
        {
            get { return (this.DataObject as UserManagementEvent).WizardDefinition as UserManagementWizardDefinition; }
        }

        public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
        {
            get { return _SharePointPeopleAndGroupsItem; }
            set { _SharePointPeopleAndGroupsItem = value; }
        }

        public SharePointValidation SharePointValidation
        {
            get
            {
                // Created once, on first access after WizardHost is set; before that the getter
                // returns null unless the setter stored a value.
                if ((this.WizardHost != null) && (_sharePointValidation == null))
                {
                    _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                }

                return _sharePointValidation;
            }

            set { _sharePointValidation = value; }
        }

        public ResManager ResourceManager
        {
            get
            {
                // Lazily created from the embedded resource base name, then reused for all
                // captions; Dispose releases it.
                if (_resourceManager == null)
                {
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
                }

                return _resourceManager;
            }
        }

        public CultureInfo CultureInfo
        {
            get
            {
                // Read fresh on each access, so captions follow any change to the thread's UI
                // culture.
                return CultureInfo.CurrentUICulture;
            }
        }
		#endregion
		
		#region Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        protected override bool OnActivate()
        {
            //  If the wizard is null then we are dealing with the page context designer.
            //  Else the page context is called from within the wizard - so re-init.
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

            // Both branches run InitializePage then LoadData, so every activation rebuilds the
            // checkbox list from the site before the base class runs.
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Save runs before the base check, so the item's permissions match the checkboxes even
            // when the user leaves the page.
            this.Save();

            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            // Save always returns true and its result is ignored here; the base class alone
            // decides whether validation passes.
            this.Save();

            return base.OnValidate();
        }

        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        protected override void OnSetPluginContext()
        {
            // Only captions and titles are refreshed here; the site is not contacted and no
            // checkboxes are built until activation.
            InitializePage();

            base.OnSetPluginContext();
        }

        protected override void Dispose(bool disposing)
        {
            // Managed disposal releases the resource manager, the validator and the ribbon
            // handlers; the field resets below run whatever the disposing flag is.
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

                // Unhooking Loaded stops a later load from building a second ribbon on a disposed
                // page.
                this.Loaded -= this.SitePermissions_Loaded;
                if (k2RibbonItem != null)
                {
                    k2RibbonItem.Click -= this.SelectAllPermissions_Click;
                    k2RibbonItem.Click -= this.DeselectAllPermissions_Click;
                    k2RibbonItem.Dispose();
                    k2RibbonItem = null;
                }
            }

            _sharePointPeopleAndGroupsItem = null;
            _IWizardHostService = null;
            _resourceManager = null;
            TxTDesignTimeValues = null;
            _k2SPPermissionCollection = null;
            _sharePointValidation = null;

            base.Dispose(disposing);
        }

        #region Ribbon Methods

        /// <summary>
        /// The first Loaded event builds the ribbon and adds it to MyRibbon. k2RibbonItem ends up
        /// holding only the last button, so Dispose unhooks and disposes just that one.
        /// </summary>
        private void SitePermissions_Loaded(object sender, RoutedEventArgs e)
        {
            //Ribbon already built on an earlier load
            if (k2RibbonItem != null)
                return;

            ///
            /// This method can be used to load up extra elements into our page, like the ribbon
            ///
            K2Ribbon k2Ribbon = new K2Ribbon();
            k2RibbonItem = new K2RibbonItem();

            Image MyImage = new Image();
            MyImage.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, System.Drawing.Imaging.ImageFormat.Png);
            k2RibbonItem = new K2RibbonItem();
            k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonSelectAll", CultureInfo), MyImage);
            k2RibbonItem.Click += new RoutedEventHandler(SelectAllPermissions_Click);
            k2Ribbon.Items.Add(k2RibbonItem);

            k2Ribbon.Items.Add(new K2RibbonSeperator());

            MyImage = new Image();
            MyImage.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, System.Drawing.Imaging.ImageFormat.Png);
            k2RibbonItem = new K2RibbonItem();
            k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonDeselectAll", CultureInfo), MyImage);
            k2RibbonItem.Click += new RoutedEventHandler(DeselectAllPermissions_Click);
            k2Ribbon.Items.Add(k2RibbonItem);

            MyRibbon.Children.Add(k2Ribbon);
        }

        private void SelectAllPermissions_Click(object sender, RoutedEventArgs e)
        {
            // Each child of SitePermissionsPanel is cast to SPK2CheckBox, so the panel must hold
            // nothing else while the ribbon buttons are clicked.
            foreach (SPK2CheckBox MyCheckBox in SitePermissionsPanel.Children)
            {
                MyCheckBox.CheckBox.IsChecked = true;
            }
        }

        private void DeselectAllPermissions_Click(object sender, RoutedEventArgs e)
        {
            foreach (SPK2CheckBox MyCheckBox in SitePermissionsPanel.Children)
            {
                // Clearing ticks only changes the UI; the item's permissions change when Save runs
                // on deactivate or validate.
                MyCheckBox.CheckBox.IsChecked = false;
            }
        }

        #endregion

        #region DesignTime Methods

        private void TxTDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A clone is edited so that cancelling the dialog leaves the definition's site field
            // untouched; only OK copies the edited field back.
            K2Field MyK2Field = WizardDefinition.SharePointSite.Clone<K2Field>();

            if (SharePointValidation.EditSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, ref MyK2Field) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = MyK2Field.Clone<K2Field>();
            }
        }

        #endregion

        private void InitializePage()
        {
            // Sets the help topic, loads captions, then writes the title and info bar, which needs
            // SharePointPeopleAndGroupsItem already set.
            this.PageHelpIndex = "21027";

            InitializeResources();
            LoadPageContext();
        }

        private void LoadData()
        {
            // The order matters: building the checkboxes may rewrite the definition's site field
            // through IsValidSharePointSite, so the link and captions are refreshed afterwards.
            InitializePermissionCollection(SharePointPeopleAndGroupsItem);
            EvaluateDesignTimeLink();
            LoadPageContext();
        }

        private void LoadPageContext()
        {
            string MyName = String.Empty;

            // Item types not listed leave MyName empty, so the info bar would end with "from the "
            // and nothing after it.
            switch (SharePointPeopleAndGroupsItem.SharePointItemType)
            {
                case SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup:
                    MyName = "SharePoint Group";
                    break;
                case SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite:
                    MyName = "SharePoint Site";
                    break;
                case SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList:
                    MyName = "SharePoint List";
                    break;
                case SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder:
                    MyName = "SharePoint Folder";
                    break;
                case SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem:
                    MyName = "SharePoint List Item";
                    break;
                case SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem.eSharePointItemType.K2ProcessList:
                    MyName = "CALRELIO Process List Item(s)";
                    break;
            }

            pageSitePermissions.TitleBarContent = "SharePoint Permissions";

            // The info bar is set only for the ApplyPermissions action; for any other action it
            // keeps whatever content it already had.
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ApplyPermissions)
            {
                pageSitePermissions.InfoBarContent = "The supplied permission(s) will be 'added/removed' from the " + MyName;
            }
        }

        private bool IsValidSharePointSite(bool required)
        {
            // Works on a clone of the definition's site field so a failed or cancelled evaluation
            // does not change the definition.
            K2Field MyK2Field = WizardDefinition.SharePointSite.Clone<K2Field>();

            // The non-short-circuit & evaluates both counts; both must be zero before the fixed
            // GUID-string value part is added to the clone.
            if ((SharePointPeopleAndGroupsItem.SharePointSite.Parts.Count == 0) & (MyK2Field.Parts.Count == 0))
            {
                MyK2Field.Parts.Add(new ValueTypePart("{F80D552A-515D-40de-87EE-3A3BC7087BF0}"));
            }

            bool MyValue = false;

            // Only an OK result copies the evaluated field back, refreshes the design-time link
            // and makes the method return true; any other result returns false with nothing
            // changed.
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, ref MyK2Field, required) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = MyK2Field.Clone<K2Field>();
                MyValue = true;
                EvaluateDesignTimeLink();
            }

            return MyValue;
        }

        ///
        /// UI Methods
        ///

        /// <summary>
        /// Initializes the resources and text captions for the wizard
        /// </summary>
        private void InitializeResources()
        {
            //  Load the resource captions for the page labels
            ResourceManager.InitializeResources(this);
        }

        private void InitializePermissionCollection(SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem)
        {
            // The panel is emptied first, so a failed validation or a null permission list leaves
            // it empty rather than showing stale checkboxes.
            SitePermissionsPanel.Children.Clear();

            bool IsValidated = false;
            try
            {
                // Passing true makes the site required during evaluation.
                IsValidated = IsValidSharePointSite(true);

                // Stops only when validation failed and the resolved site has no design-time
                // value; a failed validation with a value, for example a site URL stored earlier,
                // still goes on to load permissions.
                if (IsValidated == false && SharePointValidation.GetSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue.Length == 0)
                {
                    base.ShowK2Error(SitePermissionsPanel, SharePointValidation.ErrorMessage);
                    return;
                }
            }
            catch { }

            // The site is resolved again so the fetch uses its current design-time value, which
            // IsValidSharePointSite may just have updated.
            SourceCodeSharePoint.Permissions MyPermissions = new SourceCodeSharePoint.Permissions(SharePointValidation.GetSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);
            _k2SPPermissionCollection = MyPermissions.GetPermissions(EventItem.CredentialCache);

            // MyTabIndex numbers the checkboxes from 0 and sets their tab order; MyLockCount
            // counts locked users and groups across both collections.
            int MyTabIndex = 0;
            int MyLockCount = 0;

            if (_k2SPPermissionCollection != null)
            {
                //  CHECK  SELECT PERMISSIONS - COUNT HOW MANY ARE LOCKED FOR EDIT
                if (SharePointPeopleAndGroupsItem.IsLockedForEdit == true)
                {
                    // Counting is done only when the item is locked for edit; otherwise
                    // MyLockCount stays 0 and only the item-level permissions are used below.
                    foreach (UserOrGroup MyUserOrGroup in SharePointPeopleAndGroupsItem.UserOrGroupCollection)
                    {
                        if (MyUserOrGroup.IsLockedForEdit == true)
                            MyLockCount += 1;
                    }

                    foreach (K2UserOrGroup MyK2UserOrGroup in SharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
                    {
                        if (MyK2UserOrGroup.IsLockedForEdit == true)
                            MyLockCount += 1;
                    }

                    //  IF MORE THAN 1 OBJECT HAS BEEN SELECTED ALLOW THE OPTION TO SELECT PERMISSIONS
                    if (MyLockCount > 1)
                    {
                        //  IF THERE WAS MORE THAN ONE THEN CLEAR THE CHECKBOXES
                        foreach (UserOrGroup MyUserOrGroup in SharePointPeopleAndGroupsItem.UserOrGroupCollection)
                        {
                            if (MyUserOrGroup.IsLockedForEdit == true)
                                MyUserOrGroup.SharePointPermissionCollection.Clear();
                        }

                        foreach (K2UserOrGroup MyK2UserOrGroup in SharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
                        {
                            if (MyK2UserOrGroup.IsLockedForEdit == true)
                                MyK2UserOrGroup.SharePointPermissionCollection.Clear();
                        }
                    }
                }
                //  END CHECK - ADD UI COLLECTION

                foreach (K2SPPermission MyK2SPPermission in _k2SPPermissionCollection)
                {
                    // The checkbox gets name CHK_n and the permission's ID; Save later parses
                    // CheckBox.Tag as an Int32 and maps it back to a name through
                    // _k2SPPermissionCollection.
                    SPK2CheckBox MySPK2CheckBox = new SPK2CheckBox("CHK_" + MyTabIndex.ToString(), MyK2SPPermission.Name, MyK2SPPermission.Description, MyK2SPPermission.ID, MyTabIndex);
                    MySPK2CheckBox.CheckBox.TabIndex = MyTabIndex;

                    //  WE ARE DEALING WITH A NEW GROUP
                    if (SharePointPeopleAndGroupsItem.IsLockedForEdit == false || SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
                    {
                        //  SELECT CHECKBOXES THAT HAVE BEEN PREVIOUSLY SELECTED
                        foreach (SharePointPermission MySharePointPermission in SharePointPeopleAndGroupsItem.SharePointPermissionCollection)
                        {
                            // A box is ticked only when a stored entry has the same name and type
                            // Allow; a Deny entry or a missing name leaves it unticked.
                            if (MyK2SPPermission.Name == MySharePointPermission.Name && MySharePointPermission.Type == SharePointPermission.ePermissionType.Allow)
                            {
                                MySPK2CheckBox.CheckBox.IsChecked = true;
                                break;
                            }
                        }
                        //  END
                    }
                    else
                    {
                        //  CHECK WITHIN A USER OR GROUP
                        foreach (UserOrGroup MyUserOrGroup in SharePointPeopleAndGroupsItem.UserOrGroupCollection)
                        {
                            // Only with exactly one locked user or group do its stored permissions
                            // tick boxes; if it has none yet, the item-level permissions are used
                            // instead.
                            if (MyUserOrGroup.IsLockedForEdit == true && MyLockCount == 1)
                            {
                                if (MyUserOrGroup.SharePointPermissionCollection.Count == 0)
                                {
                                    foreach (SharePointPermission MySharePointPermission in SharePointPeopleAndGroupsItem.SharePointPermissionCollection)
                                    {
                                        if (MyK2SPPermission.Name == MySharePointPermission.Name && MySharePointPermission.Type == SharePointPermission.ePermissionType.Allow)
                                        {
                                            MySPK2CheckBox.CheckBox.IsChecked = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    //  SELECT CHECKBOXES THAT HAVE BEEN PREVIOUSLY SELECTED
                                    foreach (SharePointPermission MySharePointPermission in MyUserOrGroup.SharePointPermissionCollection)
                                    {
                                        if (MyK2SPPermission.Name == MySharePointPermission.Name && MySharePointPermission.Type == SharePointPermission.ePermissionType.Allow)
                                        {
                                            MySPK2CheckBox.CheckBox.IsChecked = true;
                                            break;
                                        }
                                    }
                                    //  END
                                }
                            }
                        }

                        //  CHECK WITHIN A K2SPUser or K2SPGroup
                        foreach (K2UserOrGroup MyK2UserOrGroup in SharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
                        {
                            // As in the UserOrGroup loop, only the single locked K2UserOrGroup's
                            // stored permissions can tick boxes.
                            if (MyK2UserOrGroup.IsLockedForEdit == true && MyLockCount == 1)
                            {
                                if (MyK2UserOrGroup.SharePointPermissionCollection.Count == 0)
                                {
                                    // Same fallback as for UserOrGroup: a locked K2UserOrGroup
                                    // without stored permissions takes the item-level Allow
                                    // entries.
                                    foreach (SharePointPermission MySharePointPermission in SharePointPeopleAndGroupsItem.SharePointPermissionCollection)
                                    {
                                        if (MyK2SPPermission.Name == MySharePointPermission.Name && MySharePointPermission.Type == SharePointPermission.ePermissionType.Allow)
                                        {
                                            MySPK2CheckBox.CheckBox.IsChecked = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    //  SELECT CHECKBOXES THAT HAVE BEEN PREVIOUSLY SELECTED
                                    foreach (SharePointPermission MySharePointPermission in MyK2UserOrGroup.SharePointPermissionCollection)
                                    {
                                        if (MyK2SPPermission.Name == MySharePointPermission.Name && MySharePointPermission.Type == SharePointPermission.ePermissionType.Allow)
                                        {
                                            MySPK2CheckBox.CheckBox.IsChecked = true;
                                            break;
                                        }
                                    }
                                    //  END
                                }
                            }
                        }
                    }

                    // Checkboxes are added in the order of the fetched permission list, matching
                    // their tab indexes.
                    SitePermissionsPanel.Children.Add(MySPK2CheckBox);

                    MyTabIndex += 1;
                }
            }

            // Runs on each path that reaches here, including a failed validation that still had a
            // design-time value and so did not refresh the link itself.
            EvaluateDesignTimeLink();
        }

        /// <summary>
        /// Builds a credential cache holding the process's default credentials for the given URL
        /// under both the Negotiate and the NTLM schemes; new Uri throws on a null or malformed
        /// URL.
        /// </summary>
        public static CredentialCache CreateCredential(string Url)
        {
            NetworkCredential networkCredential;

            CredentialCache credentialCache = new CredentialCache();

            Uri MyUrl = new Uri(Url);

            //  Get the defaultCredentials.  
            networkCredential = CredentialCache.DefaultCredentials.GetCredential(MyUrl, "Negotiate");
            credentialCache.Add(MyUrl, "Negotiate", networkCredential);

            //  Get the NTLMCredentials.  
            networkCredential = CredentialCache.DefaultCredentials.GetCredential(MyUrl, "NTLM");
            credentialCache.Add(MyUrl, "NTLM", networkCredential);

            return credentialCache;
        }

        /// <summary>
        /// Linear search by ID; returns an empty string when no permission matches, and throws if
        /// the collection was never fetched.
        /// </summary>
        private string ReturnPermissionName(int id)
        {
            foreach (K2SPPermission K2SPPermission in _k2SPPermissionCollection)
            {
                if (K2SPPermission.ID.Equals(id))
                    return (K2SPPermission.Name);
            }

            return String.Empty;
        }

        /// <summary>
        /// Every checkbox yields an entry owned by persistableObject; for example, a ticked box
        /// whose Tag is "3" gives the name of permission ID 3 with type Allow, and an unticked one
        /// gives type Deny.
        /// </summary>
        private SharePointPermission ReturnPermission(PersistableContainerObject persistableObject, SPK2CheckBox spK2CheckBox)
        {
            SharePointPermission MySharePointPermission = new SharePointPermission(persistableObject);
            MySharePointPermission.Name = ReturnPermissionName(Int32.Parse(spK2CheckBox.CheckBox.Tag.ToString()));

            // IsChecked.Value requires a non-null IsChecked, so a checkbox left in the
            // indeterminate state would throw here.
            if (spK2CheckBox.CheckBox.IsChecked.Value)
            {
                MySharePointPermission.Type = SharePointPermission.ePermissionType.Allow;
            }
            else
            {
                MySharePointPermission.Type = SharePointPermission.ePermissionType.Deny;
            }

            return MySharePointPermission;
        }

        private void EvaluateDesignTimeLink()
        {
            // Grid rows 3 and 4 size to their content when the site field has parts and collapse
            // to zero height when it has none; gridParent must define at least five rows.
            if (WizardDefinition.SharePointSite.Parts.Count != 0)
            {
                TxTDesignTimeValues.IsEnabled = true;
                TxTDesignTimeValues.Visibility = Visibility.Visible;
                gridParent.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Auto);
                gridParent.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Auto);
            }
            else
            {
                TxTDesignTimeValues.IsEnabled = false;
                TxTDesignTimeValues.Visibility = Visibility.Hidden;
                gridParent.RowDefinitions[3].Height = new GridLength(0);
                gridParent.RowDefinitions[4].Height = new GridLength(0);
            }
        }

		#region Save
        
        /// <summary>
        /// Rebuilds the permissions from scratch instead of merging, so each checkbox on the panel,
        /// ticked or not, ends up as exactly one entry per target.
        /// </summary>
        private bool Save()
        {
            //  If we are not dealing with selected objects - else dealing with existing groups like add users to sharepoint group
            if (SharePointPeopleAndGroupsItem.IsLockedForEdit == false || SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
            {
                //  Remove any permissions that's already been setup
                SharePointPeopleAndGroupsItem.SharePointPermissionCollection.Clear();
            }

            // For a locked SharePointGroup both the item-level list above and the locked users'
            // lists are cleared, but the loop below writes only to the item-level list.
            if (SharePointPeopleAndGroupsItem.IsLockedForEdit == true)
            {
                //  Remove any permissions that's already been setup from a user or group
                foreach (UserOrGroup MyUserOrGroup in SharePointPeopleAndGroupsItem.UserOrGroupCollection)
                {
                    if (MyUserOrGroup.IsLockedForEdit == true)
                        MyUserOrGroup.SharePointPermissionCollection.Clear();
                }

                foreach (K2UserOrGroup MyK2UserOrGroup in SharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
                {
                    if (MyK2UserOrGroup.IsLockedForEdit == true)
                        MyK2UserOrGroup.SharePointPermissionCollection.Clear();
                }
            }

            // With three checkboxes and two locked users, for example, each user gets three
            // entries, one Allow or Deny per permission.
            foreach (SPK2CheckBox MySPK2CheckBox in SitePermissionsPanel.Children)
            {
                //  Handle what we must edit from the selected objects - else add to an existing group
                if (SharePointPeopleAndGroupsItem.IsLockedForEdit == true && SharePointPeopleAndGroupsItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
                {
                    //  Put this permission into the selected UserOrGroup objects
                    foreach (UserOrGroup MyUserOrGroup in SharePointPeopleAndGroupsItem.UserOrGroupCollection)
                    {
                        if (MyUserOrGroup.IsLockedForEdit == true)
                        {
                            SharePointPermission MySharePointPermission = ReturnPermission(MyUserOrGroup, MySPK2CheckBox);
                            MyUserOrGroup.SharePointPermissionCollection.Add(MySharePointPermission);
                        }
                    }

                    foreach (K2UserOrGroup MyK2UserOrGroup in SharePointPeopleAndGroupsItem.K2UserOrGroupCollection)
                    {
                        if (MyK2UserOrGroup.IsLockedForEdit == true)
                        {
                            SharePointPermission MySharePointPermission = ReturnPermission(MyK2UserOrGroup, MySPK2CheckBox);
                            MyK2UserOrGroup.SharePointPermissionCollection.Add(MySharePointPermission);
                        }
                    }
                }
                else
                {
                    //  No users are selected - this is a new user object or an existing SharePoint group
                    SharePointPermission MySharePointPermission = ReturnPermission(SharePointPeopleAndGroupsItem, MySPK2CheckBox);
                    SharePointPeopleAndGroupsItem.SharePointPermissionCollection.Add(MySharePointPermission);
                }
            }

            // Always returns true; nothing in Save can report a failure to the caller.
            return true;
        }
        #endregion

		#endregion
    }
}
