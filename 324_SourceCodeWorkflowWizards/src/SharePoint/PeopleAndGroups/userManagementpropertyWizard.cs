/*
 * Runs a property wizard for a SharePoint user-management workflow event. It builds one fixed set
 * of pages, each bound to the event and its current item, and then turns pages on or off to shape
 * the path for the chosen action and item type. Initialize creates the pages, and Execute stores
 * the host and builds the SharePoint validation helper. Each forward navigation, and each mode
 * change, re-runs the page-enabling logic, resetting all optional pages first when the path
 * changes. For group items in add mode, a SharePoint web service call decides whether the role
 * settings page appears. Finishing records the wizard mode on the event's definition unless a page
 * reports an error.
 */
using System;
using System.Net;
using System.Windows.Forms;
using SCClientServices = SourceCode.HostClientAPI;
using SCWizards = SourceCode.Workflow.WizardFramework;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Definitions;
using SourceCode.Framework.Serialization;
using SourceCode.SharePoint;
using SourceCode.SharePoint.WebServices;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.Validation;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups
{
    /// <summary>
    /// Property wizard for the user-management event. Its pages, host and validation helper are
    /// held in fields and shared by the navigation, finish and dispose logic below.
    /// </summary>
    [ConfigurationName("SharePoint User Management Server Event Property Wizard")]
    [Framework.DisplayName("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource", "PeopleAndGroupsEventPropertyWizardDisplayName", typeof(UserManagementPropertyWizard))]
    [Framework.Description("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource", "PeopleAndGroupsEventPropertyWizardDescription", typeof(UserManagementPropertyWizard))]
    public class UserManagementPropertyWizard : PropertyWizard
    {

        #region Private members
        /// <summary>
        /// Backing field for WizardHost. Execute assigns it, and UpdatePageCollection pushes it to
        /// every page, so pages see null until Execute runs unless the property is set earlier.
        /// </summary>
        public IWizardHostService _IWizardHostService;
        /// <summary>
        /// Parent event passed to Initialize. Its WizardDefinition is cast to
        /// UserManagementWizardDefinition throughout, so the definition must be of that type.
        /// </summary>
        private UserManagementEvent _PeopleAndGroupsEvent;
        /// <summary>
        /// Event item whose Action and CurrentItem decide which pages InitializePageCollection
        /// enables. CurrentItem is handed to most pages.
        /// </summary>
        private UserManagementEventItem _PeopleAndGroupsEventItem;
        /// <summary>
        /// Web returned by the K2SPWebs service in ReturnSharePointSiteProperties.
        /// EvaluateRoleInheritance reads its parent id and its unique-role flags.
        /// </summary>
        private K2SPWeb MyK2SPWeb;
        /// <summary>
        /// CreatePageCollection creates each page instance once, and the wizard keeps it for its
        /// whole life. Later steps only toggle Enabled and Visible and rebind the host and item;
        /// they never replace a page.
        /// </summary>
        private StartPage _StartPage;
        private ActionSelection _ActionSelection;
        private PermissionsListing _PermissionsListing;
        private SiteGroupListing _SiteGroupListing;
        private UserOrGroupListing _UserOrGroupListing;
        private ResetInheritanceListing _ResetInheritanceListing;
        private SiteGroupSource _SiteGroupSource;
        private PermissionDestination _PermissionDestination;
        private UserOrGroupDestination _UserOrGroupDestination;
        /// <summary>
        /// Built before PermissionSource and UserOrGroupDestination because both hold a reference
        /// to it, but added to Pages after SitePermissions.
        /// </summary>
        private SPRoleSettings _SPRoleSettings;
        private ProcessPermissionSource _ProcessPermissionSource;
        private SiteGroupProperties _SiteGroupProperties;
        private SiteGroupSettings _SiteGroupSettings;
        private SiteGroupMembershipSettings _SiteGroupMembershipSettings;
        private SitePermissions _SitePermissions;
        private PermissionSource _PermissionSource;
        private Summary _Summary;
        /// <summary>
        /// Created in Execute. While it is null, IsValidSharePointSite returns false and no site
        /// lookup happens.
        /// </summary>
        private SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation _sharePointValidation;
        public CredentialCache MyCredentialCache = new CredentialCache();
        #endregion Private members

        /// <summary>
        /// Dispose disposes this object and then sets the field to null.
        /// </summary>
        public WizardData WizardData = new WizardData();

        #region Constructors

        public UserManagementPropertyWizard()
        {
            // The definition is assigned before anything reads it. Subscribing here means every
            // later mode change resets and re-initializes the pages.
            Definition = new UserManagementPropertyWizardDefinition();
            WizardModeChanged += new EventHandler(UserManagementPropertyWizard_WizardModeChanged);
        }
        #endregion Constructors

        // Summary:
        //     Gets or sets the WizardHost
        public IWizardHostService WizardHost
        {
            // Plain accessor over _IWizardHostService, so setting the property and assigning the
            // public field have the same effect.
            get { return _IWizardHostService; }
            set { _IWizardHostService = value; }
        }

        // Summary:
        //     Gets or sets the SharePointValidation
        public SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation SharePointValidation
        {
            // Execute replaces whatever is set here with a new validator each time it runs.
            get { return _sharePointValidation; }
            set { _sharePointValidation = value; }
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="e"></param>
        public override void Initialize(WizardInitializeArgs e)
        {
            // Base initialization runs first. The parent is then read as a UserManagementEvent,
            // and the next line dereferences it without a null check, so the wizard expects to be
            // hosted under that event type.
            base.Initialize(e);

            //Get the parent event
            _PeopleAndGroupsEvent = e.Parent as UserManagementEvent;

            //Get the event item
            _PeopleAndGroupsEventItem = _PeopleAndGroupsEvent.EventItem;

            // In add mode with at least one stored item, the first item becomes CurrentItem so the
            // pages bind to it. With zero items, CurrentItem is left as it was.
            if (((UserManagementWizardDefinition)_PeopleAndGroupsEvent.WizardDefinition).WizardMode == WizardModes.ADD && _PeopleAndGroupsEventItem.SharePointPeopleAndGroupsItemCollection.Count != 0)
            {
                _PeopleAndGroupsEventItem.CurrentItem = (SharePointPeopleAndGroupsItem)_PeopleAndGroupsEventItem.SharePointPeopleAndGroupsItemCollection[0];
            }

            // The pages must exist before UpdatePageCollection, which dereferences every page
            // field. CreatePageCollection also runs InitializePageCollection. SharePointValidation
            // is still null here unless it was set through the property, so a Group item's role
            // check cannot reach the site and SPRoleSettings starts hidden.
            CreatePageCollection();
            // WizardHost may still be null at this point. OnActivated and OnNavigateToPage pass
            // the host to the pages again later.
            this.UpdatePageCollection(this.WizardHost);
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="host"></param>
        public override void Execute(IWizardHostService host)
        {
            // Stored first because the next line, and every later UpdatePageCollection call, read
            // it through WizardHost.
            _IWizardHostService = host;

            // The validator gets the host, the event item and that item's credential cache. It is
            // built before base.Execute so that navigation afterwards can resolve and check the
            // SharePoint site.
            this.SharePointValidation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(this.WizardHost, _PeopleAndGroupsEventItem, _PeopleAndGroupsEventItem.CredentialCache);

            base.Execute(host);
        }

        #region Event Handlers
        /// <summary>
        /// On Navigate To Page
        /// </summary>
        /// <param name="destinationPage"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            // Runs on every navigation, so each page has the current host and the event item's
            // CurrentItem, which an earlier page may have changed.
            this.UpdatePageCollection(this.WizardHost);

            // Backward moves skip the reset and re-initialize steps, so the pages enabled so far
            // stay as they are.
            if (direction == Direction.Forward)
            {
                // Leaving ActionSelection after its choice changed clears all optional pages
                // first. InitializePageCollection does not hide every page of other paths, so the
                // old path's pages would otherwise stay enabled.
                if (CurrentPage is ActionSelection && ((UserManagementWizardDefinition)_PeopleAndGroupsEvent.WizardDefinition).IsWizardSelectionUpdated)
                {
                    this.ResetPageCollection();
                }

                // Runs on every forward move, even when nothing changed. For Group items in add
                // mode, the role-inheritance check therefore repeats each time and may call the
                // SharePoint web service again.
                this.InitializePageCollection();
            }

            return base.OnNavigateToPage(destinationPage, direction);
        }

        /// <summary>
        /// On Activated
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            // The host is pushed to the pages again on activation, since it may have been set
            // after Initialize.
            this.UpdatePageCollection(this.WizardHost);
        }

        /// <summary>
        /// On Finish
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            bool result;

            // A failure in the base finish stops here, without checking pages or touching the
            // definition.
            if (!base.OnFinish(host))
            {
                return false;
            }

            // WizardHelper searches this wizard's pages for one reporting an error. Null means
            // none did.
            WizardPage errorPage = WizardHelper.GetErrorPage(host, this.Pages);

            if (errorPage == null)
            {
                // The wizard's current mode is copied to the event's definition: EDIT stays EDIT,
                // and any other mode is stored as ADD. Initialize and EvaluateRoleInheritance read
                // this stored mode later.
                if (this.WizardMode == WizardModes.EDIT)
                {
                    ((UserManagementWizardDefinition)this._PeopleAndGroupsEventItem.Event.WizardDefinition).WizardMode = WizardModes.EDIT;
                }
                else
                {
                    ((UserManagementWizardDefinition)this._PeopleAndGroupsEventItem.Event.WizardDefinition).WizardMode = WizardModes.ADD;
                }

                result = true;
            }
            else
            {
                // Moves back to the failing page. Passing Backward skips the reset and
                // re-initialize steps in OnNavigateToPage, so the current page set is kept.
                this.OnNavigateToPage(errorPage, Direction.Backward);

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Resets and initializes the page collection when the wizard mode changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserManagementPropertyWizard_WizardModeChanged(object sender, EventArgs e)
        {
            // Reset must come before initialize. The reset hides and disables all fourteen
            // optional pages, and initialize then enables only those for the new mode and action.
            this.ResetPageCollection();
            this.InitializePageCollection();
        }
        #endregion

        #region IDisposable Member

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected override void Dispose(bool disposing)
        {
            // Runs only on an explicit Dispose. The host and validator references are only
            // released, while WizardData and every page are disposed.
            if (disposing)
            {
                if (_IWizardHostService != null)
                {
                    _IWizardHostService = null;
                }
                if (_sharePointValidation != null)
                {
                    _sharePointValidation = null;
                }

                // WizardData is disposed only if it is still present, and the field is then
                // cleared.
                if (WizardData != null)
                {
                    WizardData.Dispose();
                    WizardData = null;
                }

                // Requires CreatePageCollection to have run, since every page field is used here
                // without a null check.
                _StartPage.Dispose();
                _ActionSelection.Dispose();
                _PermissionsListing.Dispose();
                _SiteGroupListing.Dispose();
                _UserOrGroupListing.Dispose();
                _ResetInheritanceListing.Dispose();
                _SiteGroupSource.Dispose();
                _PermissionDestination.Dispose();
                _UserOrGroupDestination.Dispose();
                _SPRoleSettings.Dispose();
                _ProcessPermissionSource.Dispose();
                _SiteGroupProperties.Dispose();
                _SiteGroupSettings.Dispose();
                _SiteGroupMembershipSettings.Dispose();
                _SitePermissions.Dispose();
                _PermissionSource.Dispose();
                _Summary.Dispose();

                // Clearing the page fields drops this wizard's own references. The Pages
                // collection itself is not cleared here.
                _StartPage = null;
                _ActionSelection = null;
                _PermissionsListing = null;
                _SiteGroupListing = null;
                _UserOrGroupListing = null;
                _ResetInheritanceListing = null;
                _SiteGroupSource = null;
                _PermissionDestination = null;
                _UserOrGroupDestination = null;
                _SPRoleSettings = null;
                _ProcessPermissionSource = null;
                _SiteGroupProperties = null;
                _SiteGroupSettings = null;
                _SiteGroupMembershipSettings = null;
                _SitePermissions = null;
                _PermissionSource = null;
                _Summary = null;

                // Removing a new delegate instance still detaches the handler added in the
                // constructor, because delegates compare equal when their target and method match.
                WizardModeChanged -= new EventHandler(UserManagementPropertyWizard_WizardModeChanged);
            }

            // The base class is disposed last, after this class has released its own references.
            base.Dispose(disposing);
        }
        #endregion

        #region PageCollection
        /// <summary>
        /// Builds all seventeen pages once, each given the parent event. They are added in a fixed
        /// order, with StartPage and ActionSelection first and Summary last. Every page except
        /// those three is created disabled and hidden until InitializePageCollection enables the
        /// ones for the current action.
        /// </summary>
        private void CreatePageCollection()
        {
            _StartPage = new StartPage(_PeopleAndGroupsEvent);
            this.Pages.Add(_StartPage);

            _ActionSelection = new ActionSelection(_PeopleAndGroupsEvent);
            this.Pages.Add(_ActionSelection);

            _SPRoleSettings = new SPRoleSettings(_PeopleAndGroupsEvent);
            // Bound to CurrentItem as it is now. UpdatePageCollection rebinds it later if
            // CurrentItem changes.
            _SPRoleSettings.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SPRoleSettings.Visible = false;
            _SPRoleSettings.Enabled = false;

            _PermissionSource = new PermissionSource(_PeopleAndGroupsEvent);
            _PermissionSource.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            // PermissionSource and UserOrGroupDestination both receive the shared SPRoleSettings
            // page, which is why it is created ahead of them.
            _PermissionSource.SPRoleSettings = _SPRoleSettings;
            _PermissionSource.Visible = false;
            _PermissionSource.Enabled = false;
            this.Pages.Add(_PermissionSource);

            _UserOrGroupDestination = new UserOrGroupDestination(_PeopleAndGroupsEvent);
            _UserOrGroupDestination.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _UserOrGroupDestination.SPRoleSettings = _SPRoleSettings;
            _UserOrGroupDestination.Visible = false;
            _UserOrGroupDestination.Enabled = false;
            this.Pages.Add(_UserOrGroupDestination);

            _ProcessPermissionSource = new ProcessPermissionSource(_PeopleAndGroupsEvent);
            _ProcessPermissionSource.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _ProcessPermissionSource.Visible = false;
            _ProcessPermissionSource.Enabled = false;
            this.Pages.Add(_ProcessPermissionSource);

            _SiteGroupSource = new SiteGroupSource(_PeopleAndGroupsEvent);
            _SiteGroupSource.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SiteGroupSource.Visible = false;
            _SiteGroupSource.Enabled = false;
            this.Pages.Add(_SiteGroupSource);

            _PermissionDestination = new PermissionDestination(_PeopleAndGroupsEvent);
            _PermissionDestination.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _PermissionDestination.Visible = false;
            _PermissionDestination.Enabled = false;
            this.Pages.Add(_PermissionDestination);

            _SiteGroupProperties = new SiteGroupProperties(_PeopleAndGroupsEvent);
            _SiteGroupProperties.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SiteGroupProperties.Visible = false;
            _SiteGroupProperties.Enabled = false;
            this.Pages.Add(_SiteGroupProperties);

            _SiteGroupSettings = new SiteGroupSettings(_PeopleAndGroupsEvent);
            _SiteGroupSettings.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SiteGroupSettings.Visible = false;
            _SiteGroupSettings.Enabled = false;
            this.Pages.Add(_SiteGroupSettings);

            _SiteGroupMembershipSettings = new SiteGroupMembershipSettings(_PeopleAndGroupsEvent);
            _SiteGroupMembershipSettings.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SiteGroupMembershipSettings.Visible = false;
            _SiteGroupMembershipSettings.Enabled = false;
            this.Pages.Add(_SiteGroupMembershipSettings);

            _SitePermissions = new SitePermissions(_PeopleAndGroupsEvent);
            _SitePermissions.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SitePermissions.Visible = false;
            _SitePermissions.Enabled = false;
            this.Pages.Add(_SitePermissions);

            // SPRoleSettings enters the page list only here, after SitePermissions, although it
            // was built earlier.
            this.Pages.Add(_SPRoleSettings);

            // The four listing pages take no item. In edit mode, InitializePageCollection shows
            // one of them as the start page.
            _UserOrGroupListing = new UserOrGroupListing(_PeopleAndGroupsEvent);
            _UserOrGroupListing.Visible = false;
            _UserOrGroupListing.Enabled = false;
            this.Pages.Add(_UserOrGroupListing);

            _SiteGroupListing = new SiteGroupListing(_PeopleAndGroupsEvent);
            _SiteGroupListing.Visible = false;
            _SiteGroupListing.Enabled = false;
            this.Pages.Add(_SiteGroupListing);

            _PermissionsListing = new PermissionsListing(_PeopleAndGroupsEvent);
            _PermissionsListing.Visible = false;
            _PermissionsListing.Enabled = false;
            this.Pages.Add(_PermissionsListing);

            _ResetInheritanceListing = new ResetInheritanceListing(_PeopleAndGroupsEvent);
            _ResetInheritanceListing.Visible = false;
            _ResetInheritanceListing.Enabled = false;
            this.Pages.Add(_ResetInheritanceListing);

            _Summary = new Summary(_PeopleAndGroupsEvent);
            // Summary is never hidden or disabled in this class. UpdatePageCollection switches
            // integration on again.
            _Summary.EnableIntegration = true;
            this.Pages.Add(_Summary);

            // Enables the pages for the mode and action that are current at creation time.
            this.InitializePageCollection();           
        }

        /// <summary>
        /// Reset The Page Collection
        /// Removes and resets the 'next' step functionality
        /// </summary>
        public void ResetPageCollection()
        {
            // Hides and disables the fourteen optional pages. StartPage, ActionSelection and
            // Summary are left untouched, and StartupPage is not changed.
            _UserOrGroupListing.Enabled=false;
            _UserOrGroupListing.Visible = false;

            _SiteGroupListing.Enabled = false;
            _SiteGroupListing.Visible = false;

            _PermissionsListing.Enabled = false;
            _PermissionsListing.Visible = false;

            _ResetInheritanceListing.Enabled = false;
            _ResetInheritanceListing.Visible = false;

            _SiteGroupSource.Visible = false;
            _SiteGroupSource.Enabled = false;

            _PermissionDestination.Visible = false;
            _PermissionDestination.Enabled = false;

            _UserOrGroupDestination.Visible = false;
            _UserOrGroupDestination.Enabled = false;

            _SPRoleSettings.Visible = false;
            _SPRoleSettings.Enabled = false;

            _ProcessPermissionSource.Visible = false;
            _ProcessPermissionSource.Enabled = false;

            _SiteGroupProperties.Visible = false;
            _SiteGroupProperties.Enabled = false;

            _SiteGroupSettings.Visible = false;
            _SiteGroupSettings.Enabled = false;

            _SiteGroupMembershipSettings.Visible = false;
            _SiteGroupMembershipSettings.Enabled = false;

            _SitePermissions.Visible = false;
            _SitePermissions.Enabled = false;

            _PermissionSource.Visible = false;
            _PermissionSource.Enabled = false;
        }

        /// <summary>
        /// Update the current page
        /// </summary>
        /// <param name="WizardHost"></param>
        public void UpdatePageCollection(IWizardHostService WizardHost)
        {
            // Pushes the host to all seventeen pages. The ten pages that edit the item are rebound
            // to the current CurrentItem, and the two pages that hold SPRoleSettings receive it
            // again. The listing, start, action and summary pages take only the host.
            _StartPage.WizardHost = WizardHost;

            _ActionSelection.WizardHost = WizardHost;

            _UserOrGroupListing.WizardHost = WizardHost;

            _SiteGroupListing.WizardHost = WizardHost;

            _PermissionsListing.WizardHost = WizardHost;

            _ResetInheritanceListing.WizardHost = WizardHost;

            _SiteGroupSource.WizardHost = WizardHost;
            _SiteGroupSource.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
 
            _PermissionDestination.WizardHost = WizardHost;
            _PermissionDestination.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
 
            _SPRoleSettings.WizardHost = WizardHost;
            _SPRoleSettings.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;

            _UserOrGroupDestination.WizardHost = WizardHost;
            _UserOrGroupDestination.SPRoleSettings = _SPRoleSettings;
            _UserOrGroupDestination.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;

            _ProcessPermissionSource.WizardHost = WizardHost;
            _ProcessPermissionSource.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;

            _SiteGroupProperties.WizardHost = WizardHost;
            _SiteGroupProperties.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            
            _SiteGroupSettings.WizardHost = WizardHost;
            _SiteGroupSettings.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;

            _SiteGroupMembershipSettings.WizardHost = WizardHost;
            _SiteGroupMembershipSettings.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;

            _SitePermissions.WizardHost = WizardHost;
            _SitePermissions.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;

            _PermissionSource.WizardHost = WizardHost;
            _PermissionSource.SPRoleSettings = _SPRoleSettings;
            _PermissionSource.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;

            _Summary.WizardHost = WizardHost;
            _Summary.EnableIntegration = true;
        }

        /// <summary>
        /// Initialize The Page Collection
        /// Sets the 'next' step functionality and includes the wizard properties to be used when the user hits next
        /// </summary>
        public void InitializePageCollection()
        {
            // Edit and add are tested separately, so a mode that is neither enables nothing.
            // Neither branch hides pages from a different path unless it names them, so callers
            // reset first when the path changes.
            if (WizardMode == WizardModes.EDIT)
            {
                // In edit mode, one listing page per action is shown and made the start page. An
                // action not listed here leaves StartupPage unchanged.
                switch (_PeopleAndGroupsEventItem.Action)
                {
                    case UserManagementEventItem.ePeopleAndGroupsAction.AddUserToSharePointGroup:
                    case UserManagementEventItem.ePeopleAndGroupsAction.RemoveUserFromSharePointGroup:
                        _UserOrGroupListing.Enabled = true;
                        _UserOrGroupListing.Visible = true;
                        StartupPage = _UserOrGroupListing;
                        _UserOrGroupListing.WizardHost = WizardHost;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup:
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteSharePointGroup:
                        _SiteGroupListing.Enabled = true;
                        _SiteGroupListing.Visible = true;
                        StartupPage = _SiteGroupListing;
                        _SiteGroupListing.WizardHost = WizardHost;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.GrantUserPermissions:
                        _PermissionsListing.Enabled = true;
                        _PermissionsListing.Visible = true;
                        StartupPage = _PermissionsListing;
                        _PermissionsListing.WizardHost = WizardHost;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance:
                        _ResetInheritanceListing.Enabled = true;
                        _ResetInheritanceListing.Visible = true;
                        StartupPage = _ResetInheritanceListing;
                        _ResetInheritanceListing.WizardHost = WizardHost;
                        break;
                }
            }
            if (WizardMode == WizardModes.ADD)
            {
                // In add mode, the start page and the pages after it depend on the action. For the
                // membership, permission and reset actions they also depend on the current item's
                // type.
                switch (_PeopleAndGroupsEventItem.Action)
                {
                    case UserManagementEventItem.ePeopleAndGroupsAction.AddUserToSharePointGroup:
                    case UserManagementEventItem.ePeopleAndGroupsAction.RemoveUserFromSharePointGroup:
                        switch (_PeopleAndGroupsEventItem.CurrentItem.SharePointItemType)
                        {
                            // Site group item: start on SiteGroupSource, then
                            // PermissionDestination. The user-or-group destination page and the
                            // permission source page are explicitly hidden.
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.SiteGroup:
                                _SiteGroupSource.Enabled = true;
                                _SiteGroupSource.Visible = true;
                                StartupPage = _SiteGroupSource;

                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;

                                _UserOrGroupDestination.Enabled = false;
                                _UserOrGroupDestination.Visible = false;

                                _PermissionSource.Enabled = false;
                                _PermissionSource.Visible = false;
                                break;

                            // Group item: the role page appears only if EvaluateRoleInheritance
                            // finds an inheriting subsite, and that check may call the SharePoint
                            // web service.
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Group:
                                _UserOrGroupDestination.Enabled = true;
                                _UserOrGroupDestination.Visible = true;
                                StartupPage = _UserOrGroupDestination;

                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;

                                if (EvaluateRoleInheritance())
                                {
                                    // The role page is initialized and laid out before it is
                                    // enabled. Both the Visible flag and the WPF Visibility
                                    // property are set.
                                    _SPRoleSettings.InitializePage();
                                    _SPRoleSettings.UpdateLayout();
                                    _SPRoleSettings.Enabled = true;
                                    _SPRoleSettings.Visible = true;
                                    _SPRoleSettings.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    _SPRoleSettings.Enabled = false;
                                    _SPRoleSettings.Visible = false;
                                }
                                break;

                            // Domain groups, users and lists of groups always get the role page,
                            // without the inheritance check.
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.DomainGroup:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.User:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.ListOfGroups:
                                _UserOrGroupDestination.Enabled = true;
                                _UserOrGroupDestination.Visible = true;
                                StartupPage = _UserOrGroupDestination;

                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;

                                _SPRoleSettings.InitializePage();
                                _SPRoleSettings.UpdateLayout();
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                _SPRoleSettings.Visibility = System.Windows.Visibility.Visible;

                                _PermissionSource.Enabled = false;
                                _PermissionSource.Visible = false;
                                break;

                            // ListOfUsers starts on ProcessPermissionSource. This branch hides
                            // nothing, so pages from an earlier path stay on unless a reset ran
                            // first.
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.ListOfUsers:
                                _ProcessPermissionSource.Enabled = true;
                                _ProcessPermissionSource.Visible = true;
                                StartupPage = _ProcessPermissionSource;

                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;

                                _SPRoleSettings.InitializePage();
                                _SPRoleSettings.UpdateLayout();
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                _SPRoleSettings.Visibility = System.Windows.Visibility.Visible;
                                break;
                        }
                        break;

                    // Creating a group walks SiteGroupSource, then the properties, settings and
                    // membership pages, whatever the item type.
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateSharePointGroup:
                        _SiteGroupSource.Enabled = true;
                        _SiteGroupSource.Visible = true;
                        StartupPage = _SiteGroupSource;
                        _SiteGroupProperties.Enabled = true;
                        _SiteGroupProperties.Visible = true;
                        _SiteGroupSettings.Enabled = true;
                        _SiteGroupSettings.Visible = true;
                        _SiteGroupMembershipSettings.Enabled = true;
                        _SiteGroupMembershipSettings.Visible = true;
                        break;

                    // Deleting a group needs only SiteGroupSource.
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteSharePointGroup:
                        _SiteGroupSource.Enabled = true;
                        _SiteGroupSource.Visible = true;
                        StartupPage = _SiteGroupSource;
                        break;

                    case UserManagementEventItem.ePeopleAndGroupsAction.GrantUserPermissions:
                        switch (_PeopleAndGroupsEventItem.CurrentItem.SharePointItemType)
                        {
                            // Example: add mode, GrantUserPermissions and a SiteGroup item give
                            // SiteGroupSource as the start page plus SitePermissions, with
                            // UserOrGroupDestination and PermissionSource hidden. No role page is
                            // enabled here.
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.SiteGroup:
                                _SiteGroupSource.Enabled = true;
                                _SiteGroupSource.Visible = true;
                                StartupPage = _SiteGroupSource;

                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;

                                _UserOrGroupDestination.Enabled = false;
                                _UserOrGroupDestination.Visible = false;

                                _PermissionSource.Enabled = false;
                                _PermissionSource.Visible = false;
                                break;

                            // Group item: start on PermissionSource, then the destination and site
                            // permission pages. The role page again depends on
                            // EvaluateRoleInheritance.
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Group:
                                _PermissionSource.Enabled = true;
                                _PermissionSource.Visible = true;
                                StartupPage = _PermissionSource;

                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;

                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;

                                if (EvaluateRoleInheritance())
                                {
                                    _SPRoleSettings.InitializePage();
                                    _SPRoleSettings.UpdateLayout();
                                    _SPRoleSettings.Enabled = true;
                                    _SPRoleSettings.Visible = true;
                                    _SPRoleSettings.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    _SPRoleSettings.Enabled = false;
                                    _SPRoleSettings.Visible = false;
                                }
                                break;

                            // These item types always show the role page and explicitly hide
                            // UserOrGroupDestination.
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.DomainGroup:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.User:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.ListOfGroups:
                                _PermissionSource.Enabled = true;
                                _PermissionSource.Visible = true;
                                StartupPage = _PermissionSource;

                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;

                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;

                                _SPRoleSettings.InitializePage();
                                _SPRoleSettings.UpdateLayout();
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                _SPRoleSettings.Visibility = System.Windows.Visibility.Visible;

                                _UserOrGroupDestination.Enabled = false;
                                _UserOrGroupDestination.Visible = false;
                                break;

                            case SharePointPeopleAndGroupsItem.eSharePointItemType.ListOfUsers:
                                _ProcessPermissionSource.Enabled = true;
                                _ProcessPermissionSource.Visible = true;
                                StartupPage = _ProcessPermissionSource;

                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;

                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;

                                _SPRoleSettings.InitializePage();
                                _SPRoleSettings.UpdateLayout();
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                _SPRoleSettings.Visibility = System.Windows.Visibility.Visible;
                                break;
                        }
                        break;

                    // Reset inheritance needs only a source page. A SiteGroup item matches no case
                    // here, so no page is enabled and StartupPage keeps its previous value.
                    case UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance:
                        switch (_PeopleAndGroupsEventItem.CurrentItem.SharePointItemType)
                        {
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Group:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.DomainGroup:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.User:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.ListOfGroups:
                                _PermissionSource.Enabled = true;
                                _PermissionSource.Visible = true;
                                StartupPage = _PermissionSource;
                                break;

                            case SharePointPeopleAndGroupsItem.eSharePointItemType.ListOfUsers:
                                _ProcessPermissionSource.Enabled = true;
                                _ProcessPermissionSource.Visible = true;
                                StartupPage = _ProcessPermissionSource;
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up the SharePoint web for the current item and stores it in MyK2SPWeb. On failure
        /// it prompts for new credentials and retries for as long as the prompt returns OK.
        /// </summary>
        private void ReturnSharePointSiteProperties()
        {
            // When the validator returns OK, this writes the possibly updated site back to the
            // definition before that value is read below. Required is false here.
            bool validationResult = IsValidSharePointSite(false);

            K2SPWebs ws = new K2SPWebs();

            // Starts as Cancel, so the loop ends after one pass unless a failed call is followed
            // by OK from the credential prompt.
            DialogResult result = DialogResult.Cancel;

            WebServices webServices = new WebServices();

            do
            {
                try
                {
                    // Nothing is called when the validator is missing or the definition holds no
                    // design-time site. The loop then exits with MyK2SPWeb unchanged.
                    if (this.SharePointValidation != null && !string.IsNullOrEmpty(((UserManagementWizardDefinition)_PeopleAndGroupsEvent.WizardDefinition).SharePointSite.DesignTimeValue))
                    {
                        // The site is resolved from both the item's site and the definition's
                        // site. Its design-time value is then formatted into the service base
                        // address.
                        K2Uri k2uri = new K2Uri(this.SharePointValidation.GetSharePointSite(_PeopleAndGroupsEventItem.CurrentItem.SharePointSite, ((UserManagementWizardDefinition)_PeopleAndGroupsEvent.WizardDefinition).SharePointSite).DesignTimeValue);

                        CredentialCache mcc = null;

                        mcc = _PeopleAndGroupsEventItem.CredentialCache;
                        // Configures the proxy against the K2SPWebs.asmx endpoint under that
                        // address, using the item's credential cache and the SmartObject server
                        // connection string.
                        webServices.SetProperties(ws, k2uri.FormatURI(true), "_vti_bin/K2SPWebs.asmx", mcc, false, DesignHelper.GetSmartObjectServerConnectionString());
                        _PeopleAndGroupsEventItem.CredentialCache = mcc;

                        // A successful call ends the loop through the break below.
                        MyK2SPWeb = ws.GetWeb();
                    }
                }
                catch (Exception ex)
                {
                    CredentialCache mcc = null;

                    mcc = _PeopleAndGroupsEventItem.CredentialCache;
                    // On any exception, the credential prompt is given the service URL, the
                    // current cache and the exception message. The item's cache is stored back
                    // afterwards.
                    result = EventAssist.GetCorrectCredentials(ws.Url, mcc, ex.Message, false);
                    _PeopleAndGroupsEventItem.CredentialCache = mcc;

                    // In a do-while loop, continue jumps to the condition, so an OK result retries
                    // the whole lookup and any other result ends it.
                    continue;
                }
                break;
            } while (result == DialogResult.OK);

            // The proxy is disposed once, after all retries.
            ws.Dispose();
        }

        #endregion

        #region Validation
        /// <summary>
        /// Returns true only when a validator exists and it returns OK. The definition's site field
        /// is passed by ref so the validator can replace it, and on OK the result is written back
        /// to the definition.
        /// </summary>
        private bool IsValidSharePointSite(bool required)
        {
            K2Field updatedSharePointSite = ((UserManagementWizardDefinition)_PeopleAndGroupsEvent.WizardDefinition).SharePointSite;

            bool isValid = false;

            if (SharePointValidation != null && SharePointValidation.EvaluateDesignTimeSharePointSite(_PeopleAndGroupsEventItem.CurrentItem.SharePointSite, ref updatedSharePointSite, required) == ModalWindowButtonTypes.OK)
            {
                ((UserManagementWizardDefinition)_PeopleAndGroupsEvent.WizardDefinition).SharePointSite = updatedSharePointSite;
                isValid = true;
            }

            return isValid;
        }
        #endregion Validation

        #region Evalulate Role Inheritance
        /// <summary>
        /// Reports whether the current site inherits its permissions. Example: add mode,
        /// AddUserToSharePointGroup, and a web with a non-empty ParentWebId and neither unique flag
        /// give true. A root web, either unique flag, a missing web, edit mode or
        /// ResetRoleInheritance each give false.
        /// </summary>
        private bool EvaluateRoleInheritance()
        {
            if (((UserManagementWizardDefinition)_PeopleAndGroupsEvent.WizardDefinition).WizardMode != WizardModes.ADD) return false;
            // ResetRoleInheritance never triggers the site lookup.
            if (_PeopleAndGroupsEventItem.Action != UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance)
            {
                // Fetches the web first, which may reach the SharePoint service and show a
                // credential prompt.
                ReturnSharePointSiteProperties();
                // False when no web has been fetched.
                if (MyK2SPWeb == null) return false;
                // An empty ParentWebId marks a web with no parent, which is treated as not
                // inheriting.
                if (MyK2SPWeb.ParentWebId != Guid.Empty)
                {
                    if (MyK2SPWeb.HasUniqueRoleAssignments || MyK2SPWeb.HasUniqueRoleDefinitions)
                    {
                        return false;
                    }
                    else
                    {
                        // we have inherited permissions
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
        #endregion
    }
}
