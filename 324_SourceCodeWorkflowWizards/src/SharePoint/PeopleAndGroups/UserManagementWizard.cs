/*
 * Runs a multi-page wizard that configures a user-management event inside a workflow activity and,
 * when finished, links that event with sibling events of the same kind. One of the four
 * InitializeFor* overrides either creates the event or binds an existing one, caches its event
 * item and calls CreatePageCollection. CreatePageCollection builds every page once and shows only
 * those that fit the current wizard mode, action and item type. Execute then stores the host,
 * builds SharePointValidation and pushes the host and current item into the pages, so an
 * Initialize call has to come first. Each forward navigation and each mode change recomputes which
 * pages are shown, and OnFinish uses IntegrationID on the activity's events to detach, create or
 * reopen companion wizards.
 */
#region Using directives

using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.ErrorStrategies;
using SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.WizardFramework.Localization;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Markup;
using System.Security.Permissions;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.Validation;
using System.Windows.Interop;
using System.Linq;
using System.Net;
using System.Globalization;
using System.Threading;

#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups {
    /// <summary>
    /// ConfigurationName is also the key that CreateWizard passes to ConfigurationManager.Wizards
    /// to build companion instances. Both strings have to stay identical, or that lookup no longer
    /// matches this wizard and companions cannot be created.
    /// </summary>
    [ConfigurationName("SharePoint User Management Server Event Wizard")]
    [Framework.DisplayName("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource", "PeopleAndGroupsEventWizardDisplayName", typeof(UserManagementWizard))]
    [Framework.Description("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource", "PeopleAndGroupsEventWizardDescription", typeof(UserManagementWizard))]
    [Framework.Category("SourceCode.Workflow.Wizards.Properties.Resources", "ToolboxCategoryOffice", typeof(UserManagementWizard))]
    [ToolboxBitmapAttribute(typeof(UserManagementWizard), "Common.Resources.PeopleAndGroupsServerToolboxBitmap.ico")]

    public class UserManagementWizard : Wizard {

        #region Fields

        /// <summary>
        /// This is the event the wizard edits. It is public because CreateWizard reaches into a
        /// companion instance and sets IntegrationType on that instance's event. OnFinish also
        /// calls CreateEventIntegration on the companion's event directly.
        /// </summary>
        public UserManagementEvent _PeopleAndGroupsEvent;
        /// <summary>
        /// Every Initialize path caches this from _PeopleAndGroupsEvent.EventItem. Its CurrentItem
        /// is the object handed to most pages, and UpdatePageCollection pushes it into them again
        /// on each refresh.
        /// </summary>
        public UserManagementEventItem _PeopleAndGroupsEventItem;
        /// <summary>
        /// Holds the web returned by the last successful GetWeb call in
        /// ReturnSharePointSiteProperties, and EvaluateRoleInheritance reads it. It is assigned
        /// only on success, so a lookup that ends in a cancelled credentials dialog leaves any
        /// earlier value in place.
        /// </summary>
        SourceCode.SharePoint.WebServices.K2SPWeb MyK2SPWeb;
        string _errorMessage;
        string _exceptionMessage;

        /// <summary>
        /// There is one field per page, and CreatePageCollection assigns all of them.
        /// ResetPageCollection, UpdatePageCollection, InitializePageCollection and Dispose
        /// dereference these fields without null checks, so those methods expect the page
        /// collection to exist already.
        /// </summary>
        StartPage _StartPage;
        ActionSelection _ActionSelection;
        PermissionsListing _PermissionsListing;
        SiteGroupListing _SiteGroupListing;
        UserOrGroupListing _UserOrGroupListing;
        ResetInheritanceListing _ResetInheritanceListing;
        SiteGroupSource _SiteGroupSource;
        PermissionDestination _PermissionDestination;
        UserOrGroupDestination _UserOrGroupDestination;
        SPRoleSettings _SPRoleSettings;
        ProcessPermissionSource _ProcessPermissionSource;
        SiteGroupProperties _SiteGroupProperties;
        SiteGroupSettings _SiteGroupSettings;
        SiteGroupMembershipSettings _SiteGroupMembershipSettings;
        SitePermissions _SitePermissions;
        PermissionSource _PermissionSource;
        Summary _Summary;

        /// <summary>
        /// Execute sets this host. Until then it is null, and pages built before Execute keep that
        /// null host until UpdatePageCollection runs.
        /// </summary>
        IWizardHostService _IWizardHostService;
        /// <summary>
        /// Execute creates this from the host and the event item's credential cache.
        /// IsValidSharePointSite treats a null value as an invalid site.
        /// </summary>
        SharePointValidation _sharePointValidation;
        /// <summary>
        /// OnFinish sets this once it has created or reopened companion wizards, and nothing clears
        /// it again. A second Finish on the same instance therefore skips the scan that reopens
        /// companions.
        /// </summary>
        bool bInitialized = false;
        public static CredentialCache _credentialCache = new CredentialCache();

        #endregion //"Fields"

        /// <summary>
        /// The definition is set before the mode-change handler is attached. That handler resets
        /// and rebuilds page visibility, so it relies on CreatePageCollection having filled the
        /// page fields before the mode first changes.
        /// </summary>
        public UserManagementWizard() {
            Definition = new UserManagementWizardDefinition();
            this.WizardModeChanged += new EventHandler(UserManagementWizard_WizardModeChanged);
        }

        #region "Properties"

        ResManager _resMngr;

        /// <summary>
        /// The first read creates the manager, and Dispose disposes and clears it. A read after
        /// Dispose therefore builds a fresh instance rather than returning the disposed one.
        /// </summary>
        public ResManager ResMngr {
            get {
                if (_resMngr == null)
                    _resMngr = new ResManager("");

                return _resMngr;
            }
        }

        /// <summary>
        /// The culture is read from the current thread on every access and not captured at
        /// construction. Callers on different threads, or after a culture change, each see their
        /// own thread's UI culture.
        /// </summary>
        public CultureInfo CI {
            get { return Thread.CurrentThread.CurrentUICulture; }
        }

        /// <summary>
        /// This exposes the same field that Execute sets. Pages receive their copy through
        /// UpdatePageCollection, and the listing pages also get it from InitializePageCollection.
        /// </summary>
        public IWizardHostService WizardHost {
            get { return _IWizardHostService; }
            set { _IWizardHostService = value; }
        }

        public SharePointValidation SharePointValidation {
            get { return _sharePointValidation; }
            set { _sharePointValidation = value; }
        }

        #endregion

        #region "Overrides"

        protected override ValidationErrorCollection Validate() {
            ValidationErrorCollection vec = base.Validate();
            return vec;
        }

        /// <summary>
        /// Public wrapper around the protected base Initialize. CreateWizard and OnFinish use it to
        /// set up another instance of this wizard against an activity or an existing event.
        /// </summary>
        public void InitializeWizard(WizardInitializeArgs e) {
            base.Initialize(e);
        }

        /// <summary>
        /// Creates a new event, links it to this wizard's definition and inserts it into the
        /// parent's event activity at e.InsertIndex. This happens before the pages are built
        /// because every page constructor receives that event.
        /// </summary>
        public override void InitializeForNewExecution(WizardInitializeArgs e) {
            base.InitializeForNewExecution(e);

            _PeopleAndGroupsEvent = new Design.SharePoint.PeopleAndGroups.UserManagementEvent();
            _PeopleAndGroupsEvent.WizardDefinition = Definition as UserManagementWizardDefinition;
            WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, _PeopleAndGroupsEvent);
            _PeopleAndGroupsEventItem = _PeopleAndGroupsEvent.EventItem;

            CreatePageCollection();
        }

        /// <summary>
        /// Follows the same sequence as InitializeForNewExecution: new event, link to definition,
        /// insert at e.InsertIndex, cache the item, build the pages. Only the base initialization
        /// call differs.
        /// </summary>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e) {
            base.InitializeForNewDelayedExecution(e);

            _PeopleAndGroupsEvent = new SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.UserManagementEvent();
            _PeopleAndGroupsEvent.WizardDefinition = Definition as UserManagementWizardDefinition;
            WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, _PeopleAndGroupsEvent);
            _PeopleAndGroupsEventItem = _PeopleAndGroupsEvent.EventItem;

            CreatePageCollection();
        }

        /// <summary>
        /// Edits an event that already exists rather than inserting one. e.Parent has to be a
        /// UserManagementEvent, because its EventItem is read straight after the cast and the pages
        /// are built around it.
        /// </summary>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e) {
            base.InitializeForDelayedExecution(e);

            _PeopleAndGroupsEvent = e.Parent as SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.UserManagementEvent;
            _PeopleAndGroupsEventItem = _PeopleAndGroupsEvent.EventItem;
            CreatePageCollection();
        }

        /// <summary>
        /// Like the delayed path, this reuses the event passed as e.Parent instead of inserting a
        /// new one, and the pages are rebuilt for it.
        /// </summary>
        public override void InitializeForReExecution(WizardInitializeArgs e) {
            base.InitializeForReExecution(e);

            _PeopleAndGroupsEvent = e.Parent as SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.UserManagementEvent;
            _PeopleAndGroupsEventItem = _PeopleAndGroupsEvent.EventItem;
            CreatePageCollection();
        }

        /// <summary>
        /// The host and the validation object are set before UpdatePageCollection, so the pages
        /// receive the real host. All of this happens before base.Execute runs the wizard.
        /// </summary>
        public override void Execute(IWizardHostService host) {
            _IWizardHostService = host;
            // The validation object shares the event item's credential cache, the same cache that
            // ReturnSharePointSiteProperties reads and writes back after its credentials dialog.
            this.SharePointValidation = new SharePointValidation(this.WizardHost, _PeopleAndGroupsEventItem, _PeopleAndGroupsEventItem.CredentialCache);
            UpdatePageCollection(_IWizardHostService);

            base.Execute(host);

            // A non-empty IntegrationID means this event already takes part in an integration,
            // either as owner or as companion. The host is then asked to show its wizards after
            // the base run.
            if (_PeopleAndGroupsEvent.IntegrationID != Guid.Empty) {
                host.ShowWizards();
            }
        }

        /// <summary>
        /// Only an Activity or a Process parent can hold this wizard. Any other parent, including
        /// null, fails both type tests and returns false.
        /// </summary>
        protected override bool OnCanConfigureInstance(object parent) {
            if (parent is Activity || parent is Process) {
                return true;
            }
            return false;
        }

        protected override bool OnNext(IWizardHostService host) {
            return base.OnNext(host);
        }

        /// <summary>
        /// UpdatePageCollection runs on every navigation so that pages hold the current host and
        /// CurrentItem. Visibility is recomputed only for Next, and Back leaves the visible set
        /// unchanged. OnFinish relies on that when it jumps back to an error page.
        /// </summary>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction) {

            UpdatePageCollection(WizardHost);

            if (direction == Direction.Next) {
                // When leaving ActionSelection after the definition reports a changed selection,
                // every dependent page is hidden first. InitializePageCollection mostly turns
                // pages on, so without this reset pages of the earlier action would remain.
                // Example: going from CreateSiteGroup to DeleteSiteGroup would otherwise keep
                // SiteGroupProperties, SiteGroupSettings and SiteGroupMembershipSettings enabled
                // next to SiteGroupSource.
                if (CurrentPage is ActionSelection && ((UserManagementWizardDefinition)_PeopleAndGroupsEvent.WizardDefinition).IsWizardSelectionUpdated) {
                    ResetPageCollection();
                }
                // This runs on every Next, not only after a reset. In Configuration mode with a
                // SiteGroup item it calls EvaluateRoleInheritance, which validates the site and
                // calls the site's web service each time.
                InitializePageCollection();
            }
            return base.OnNavigateToPage(destinationPage, direction);
        }

        /// <summary>
        /// Builds a companion wizard of the same registered type and gives it a fresh definition
        /// made from the registered item. It is initialized with this event's activity as parent
        /// and the current event count, the end of the Events list, as insert index. It is then
        /// inserted into the host at index 1 under this activity's process.
        /// </summary>
        private UserManagementWizard CreateWizard(bool bCreateUserOrGroupIntegration, bool bCreatePermissionIntegration, IWizardHostService host) {
            UserManagementWizard integratingWizard = ConfigurationManager.Wizards["SharePoint User Management Server Event Wizard"].CreateInstance() as UserManagementWizard;
            UserManagementWizardDefinition integratingDefinition = new UserManagementWizardDefinition(integratingWizard.Definition.RegisteredItem);
            integratingWizard.Definition = integratingDefinition;
            // The companion's _PeopleAndGroupsEvent is read right after this call, so
            // initialization has to leave that field set on the new instance.
            integratingWizard.InitializeWizard(new WizardInitializeArgs(_PeopleAndGroupsEvent.Activity, false, _PeopleAndGroupsEvent.Activity.Events.Count));
            host.InsertWizard(1, integratingWizard, _PeopleAndGroupsEvent.Activity.Process);

            // If both flags are true, the permission type wins. OnFinish always passes exactly one
            // true flag, so each companion gets a single integration type.
            if (bCreatePermissionIntegration) {
                integratingWizard._PeopleAndGroupsEvent.IntegrationType = UserManagementEvent.eIntegrationType.PermissionSource;
            } else if (bCreateUserOrGroupIntegration) {
                integratingWizard._PeopleAndGroupsEvent.IntegrationType = UserManagementEvent.eIntegrationType.UserOrGroupDestination;
            }
            return integratingWizard;
        }

        /// <summary>
        ///     In this method several things are done.
        ///     [1] Check the Wizard mode
        ///     [2] Create any appropriate Integrations
        ///     [3] Open Integrations from accross the process
        /// </summary>
        protected override bool OnFinish(IWizardHostService host) {
            // The base finish runs first. If it refuses, the method returns false at once, and no
            // mode is recorded and no companion is created or reopened.
            bool Success = base.OnFinish(host);
            if (!Success)
                return false;

            // A non-null page means some page still reports an error. That case is handled by the
            // final else branch, which navigates back to it.
            WizardPage errorPage = WizardHelper.GetErrorPage(host, Pages);
            if (errorPage == null) {
                // The chosen mode is stored on the definition of the item's owning event, so code
                // that reads a definition's mode sees the outcome of this finish.
                if (WizardMode == WizardModes.Execution) {
                    (_PeopleAndGroupsEventItem.Event.WizardDefinition as UserManagementWizardDefinition).WizardMode = WizardModes.Execution;
                } else {
                    (_PeopleAndGroupsEventItem.Event.WizardDefinition as UserManagementWizardDefinition).WizardMode = WizardModes.Configuration;

                    // In Configuration mode the item collection must hold at least one entry, so
                    // the item being edited is added when the collection is empty. Example: a
                    // fresh event with CurrentItem set and Count 0 ends with Count 1, holding that
                    // same CurrentItem.
                    if (_PeopleAndGroupsEventItem.SharePointPeopleAndGroupsItemCollection.Count == 0) {
                        _PeopleAndGroupsEventItem.SharePointPeopleAndGroupsItemCollection.Add(_PeopleAndGroupsEventItem.CurrentItem);
                    }
                }

                host.FinishButtonBehaviour = WizardHostFinishBehaviour.Close;

                // user has unchecked integrate with permissions
                if (_PeopleAndGroupsEvent.IntegrationID == _PeopleAndGroupsEvent.Guid) {


                    // Reaching this block means IntegrationID equals this event's own Guid, which
                    // marks it as the owner that companion events point at. IsChecked is a
                    // nullable bool, so == false matches only an explicitly unchecked box and not
                    // an indeterminate one.
                    if (_Summary.CHKIntegrateWithPermissions.IsChecked == false) {
                        // Detaches permission companions by clearing their IntegrationID. An event
                        // counts as one when its IntegrationID names this owner, differs from its
                        // own Guid and its IntegrationType is PermissionSource. Clearing the flag
                        // afterwards stops the creation block below from making a new one. The as
                        // casts assume any event with a UserManagementWizardDefinition is a
                        // UserManagementEvent.
                        foreach (Event curevent in _PeopleAndGroupsEvent.Activity.Events) {
                            if ((curevent.WizardDefinition is UserManagementWizardDefinition)) {
                                if (((curevent as UserManagementEvent).IntegrationID != (curevent as UserManagementEvent).Guid)
                                        && (((curevent as UserManagementEvent).IntegrationID == _PeopleAndGroupsEvent.Guid) && (((curevent as UserManagementEvent).IntegrationType == UserManagementEvent.eIntegrationType.PermissionSource)))) {
                                    (curevent as UserManagementEvent).IntegrationID = Guid.Empty;
                                }
                            }

                        }
                        (_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).CreatePermissionIntegration = false;


                    }
                    // user has unchecked integrate with users and groups
                    if (_Summary.CHKIntegrateWithUsersAndGroups.IsChecked == false) {
                        // Applies the same detach rule to companions of type
                        // UserOrGroupDestination, driven by the users-and-groups checkbox, and
                        // then clears CreateUserOrGroupIntegration.
                        foreach (Event curevent in _PeopleAndGroupsEvent.Activity.Events) {
                            if ((curevent.WizardDefinition is UserManagementWizardDefinition)) {
                                if (((curevent as UserManagementEvent).IntegrationID != (curevent as UserManagementEvent).Guid)
                                        && (((curevent as UserManagementEvent).IntegrationID == _PeopleAndGroupsEvent.Guid) && (((curevent as UserManagementEvent).IntegrationType == UserManagementEvent.eIntegrationType.UserOrGroupDestination)))) {
                                    (curevent as UserManagementEvent).IntegrationID = Guid.Empty;
                                }
                            }

                        }
                        (_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).CreateUserOrGroupIntegration = false;


                    }

                    // If this event is still the owner after the detaching above, look for any
                    // remaining companion of either type. One match is enough to keep ownership.
                    if (_PeopleAndGroupsEvent.IntegrationID == _PeopleAndGroupsEvent.Guid) {
                        // check that there is integration at all
                        bool bWizardFound = false;
                        foreach (Event curevent in _PeopleAndGroupsEvent.Activity.Events) {
                            if ((curevent.WizardDefinition is UserManagementWizardDefinition)) {
                                if (((curevent as UserManagementEvent).IntegrationID != (curevent as UserManagementEvent).Guid)
                                        && (((curevent as UserManagementEvent).IntegrationID == _PeopleAndGroupsEvent.Guid))) {
                                    bWizardFound = true;
                                    break;
                                }
                            }
                        }

                        // With no companion left, this event stops being an owner: IntegrationID
                        // returns to empty, and both checkboxes and both flags are cleared. The
                        // block below then sees an empty ID with both flags false, creates nothing
                        // and only calls ShowWizards.
                        if (bWizardFound == false) {
                            _PeopleAndGroupsEvent.IntegrationID = Guid.Empty;
                            _Summary.CHKIntegrateWithPermissions.IsChecked = false;
                            (_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).CreatePermissionIntegration = false;
                            _Summary.CHKIntegrateWithUsersAndGroups.IsChecked = false;
                            (_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).CreateUserOrGroupIntegration = false;

                        }
                    }



                }

                // An empty IntegrationID means this event is not integrated yet, so companions are
                // created from the definition's flags. Example: with both flags true, the owner's
                // IntegrationID becomes its own Guid. One UserOrGroupDestination companion and
                // then one PermissionSource companion are created, each linked to this event and
                // given this wizard's mode.
                if (_PeopleAndGroupsEvent.IntegrationID == Guid.Empty) {
                    if ((_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).CreateUserOrGroupIntegration == true) {
                        // The owner marks itself before the companion is built. Later finishes on
                        // this event then take the else branch instead of creating the companions
                        // again.
                        _PeopleAndGroupsEvent.IntegrationID = this._PeopleAndGroupsEvent.Guid;

                        UserManagementWizard IntegratingWizard1;

                        IntegratingWizard1 = CreateWizard(true, false, host);
                        IntegratingWizard1._PeopleAndGroupsEvent.CreateEventIntegration(_PeopleAndGroupsEvent);
                        // The mode is set both on the companion wizard and on its definition. Page
                        // selection reads the wizard's WizardMode, while other code reads the mode
                        // stored on a definition.
                        IntegratingWizard1.SetWizardMode(this.WizardMode);
                        (IntegratingWizard1.Definition as UserManagementWizardDefinition).WizardMode = this.WizardMode;
                    }

                    if ((_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).CreatePermissionIntegration == true) {
                        _PeopleAndGroupsEvent.IntegrationID = this._PeopleAndGroupsEvent.Guid;

                        UserManagementWizard IntegratingWizard2;
                        IntegratingWizard2 = CreateWizard(false, true, host);
                        IntegratingWizard2._PeopleAndGroupsEvent.CreateEventIntegration(_PeopleAndGroupsEvent);
                        IntegratingWizard2.SetWizardMode(this.WizardMode);
                        (IntegratingWizard2.Definition as UserManagementWizardDefinition).WizardMode = this.WizardMode;
                    }
                    // Set even when neither flag created a companion, so the reopen scan in the
                    // else branch is skipped for this instance from now on.
                    bInitialized = true;

                    host.ShowWizards();

                } else {
                    // find and open that wizard
                    if (bInitialized != true) {
                       
                        // Runs on the first finish of this instance when the event already has an
                        // IntegrationID. Each completed event in the activity whose IntegrationID
                        // equals this event's Guid, other than this event, gets a wizard
                        // initialized on that event and added to the host. Example: an owner with
                        // two completed companions opens two wizards, and an event whose Guid no
                        // other event references opens none.
                        foreach (Event curevent in _PeopleAndGroupsEvent.Activity.Events) {
                            if ((curevent.WizardDefinition is UserManagementWizardDefinition)) {
                                // Events whose wizard status is not Complete are skipped, so
                                // unfinished companions are not reopened here.
                                if ((curevent.WizardDefinition.Status == WizardStatus.Complete) && ((curevent as UserManagementEvent).IntegrationID == _PeopleAndGroupsEvent.Guid)) {
                                    if (curevent.Guid != _PeopleAndGroupsEvent.Guid) {
                                        // The stored definition builds the instance. It is cast to
                                        // IPropertyWizard for the host and to UserManagementWizard
                                        // to call InitializeWizard with the existing event as
                                        // parent.
                                        IPropertyWizard iWizard = (IPropertyWizard)curevent.WizardDefinition.CreateInstance();
                                        (iWizard as UserManagementWizard).InitializeWizard(new WizardInitializeArgs(curevent, false, this._PeopleAndGroupsEvent.Activity.Events.Count));
                                        host.InsertWizard(1, iWizard, _PeopleAndGroupsEvent.Activity.Process);
                                        iWizard.Enabled = true;
                                        host.ShowWizards();
                                    }

                                }

                            }
                        }
                        // Set after the scan whether or not anything matched, so the scan runs at
                        // most once per instance.
                        bInitialized = true;
                    }

                }
                Success = true;

            } else {
                // When a page still reports an error, this jumps back to that page. Direction.Back
                // refreshes the page hosts but skips the visibility recomputation, and the method
                // reports the finish as failed.
                this.OnNavigateToPage(errorPage, Direction.Back);
                Success = false;
            } 

            return Success;
        }

        protected override bool OnCancel(IWizardHostService host) {

            return base.OnCancel(host);
        }

        protected override void OnSave(ISerializationInfo content) {
            
            base.OnSave(content);
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Execution mode shows listing pages and Configuration mode shows dependent pages. A mode
        /// change therefore hides everything and rebuilds the set for the new mode.
        /// </summary>
        private void UserManagementWizard_WizardModeChanged(object sender, EventArgs e) {
            // page selection may have changed here
            ResetPageCollection();
            InitializePageCollection();
        }

        /// <summary>
        /// With disposing true, this drops the references to host and validation, disposes and
        /// clears each page, and detaches the mode handler. The page fields are dereferenced
        /// without null checks, so this expects CreatePageCollection to have run. The ResManager is
        /// released in both cases, before the base call.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (_IWizardHostService != null)
                    _IWizardHostService = null;

                if (_sharePointValidation != null)
                    _sharePointValidation = null;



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

                this._StartPage = null;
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

                // A newly created delegate removes the earlier subscription, because delegate
                // equality compares target and method, not the delegate instance.
                this.WizardModeChanged -= new System.EventHandler(this.UserManagementWizard_WizardModeChanged);
            }

            if (_resMngr != null) {
                _resMngr.Dispose();
                _resMngr = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of the Pages.Add calls sets the page sequence in the collection. StartPage,
        /// ActionSelection and Summary keep their default Visible and Enabled state. Every other
        /// page starts hidden and disabled, and the switches at the end enable the set for the
        /// current mode, action and item type.
        /// </summary>
        private void CreatePageCollection() {
            _StartPage = new StartPage(this._PeopleAndGroupsEvent);
            Pages.Add(_StartPage);

            _ActionSelection = new ActionSelection(this._PeopleAndGroupsEvent);
            Pages.Add(_ActionSelection);

            // SPRoleSettings is built here, ahead of the two pages that take a reference to it. It
            // is added to Pages only after SitePermissions, so its place in the sequence differs
            // from where it is created.
            _SPRoleSettings = new SPRoleSettings(this._PeopleAndGroupsEvent);
            _SPRoleSettings.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SPRoleSettings.Visible = false;
            _SPRoleSettings.Enabled = false;

            _PermissionSource = new PermissionSource(this._PeopleAndGroupsEvent);
            _PermissionSource.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            // PermissionSource and UserOrGroupDestination share this one SPRoleSettings instance,
            // and UpdatePageCollection assigns it to both again on each refresh.
            _PermissionSource.SPRoleSettings = _SPRoleSettings;
            _PermissionSource.Visible = false;
            _PermissionSource.Enabled = false;
            Pages.Add(_PermissionSource);

            _UserOrGroupDestination = new UserOrGroupDestination(this._PeopleAndGroupsEvent);
            _UserOrGroupDestination.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _UserOrGroupDestination.SPRoleSettings = _SPRoleSettings;
            _UserOrGroupDestination.Visible = false;
            _UserOrGroupDestination.Enabled = false;
            Pages.Add(_UserOrGroupDestination);

            _ProcessPermissionSource = new ProcessPermissionSource(this._PeopleAndGroupsEvent);
            _ProcessPermissionSource.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _ProcessPermissionSource.Visible = false;
            _ProcessPermissionSource.Enabled = false;
            Pages.Add(_ProcessPermissionSource);

            _SiteGroupSource = new SiteGroupSource(this._PeopleAndGroupsEvent);
            _SiteGroupSource.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SiteGroupSource.Visible = false;
            _SiteGroupSource.Enabled = false;
            Pages.Add(_SiteGroupSource);

            _PermissionDestination = new PermissionDestination(this._PeopleAndGroupsEvent);
            _PermissionDestination.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _PermissionDestination.Visible = false;
            _PermissionDestination.Enabled = false;
            Pages.Add(_PermissionDestination);

            _SiteGroupProperties = new SiteGroupProperties(this._PeopleAndGroupsEvent);
            _SiteGroupProperties.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SiteGroupProperties.Visible = false;
            _SiteGroupProperties.Enabled = false;
            Pages.Add(_SiteGroupProperties);

            _SiteGroupSettings = new SiteGroupSettings(this._PeopleAndGroupsEvent);
            _SiteGroupSettings.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SiteGroupSettings.Visible = false;
            _SiteGroupSettings.Enabled = false;
            Pages.Add(_SiteGroupSettings);

            _SiteGroupMembershipSettings = new SiteGroupMembershipSettings(this._PeopleAndGroupsEvent);
            _SiteGroupMembershipSettings.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SiteGroupMembershipSettings.Visible = false;
            _SiteGroupMembershipSettings.Enabled = false;
            Pages.Add(_SiteGroupMembershipSettings);

            _SitePermissions = new SitePermissions(this._PeopleAndGroupsEvent);
            _SitePermissions.SharePointPeopleAndGroupsItem = _PeopleAndGroupsEventItem.CurrentItem;
            _SitePermissions.Visible = false;
            _SitePermissions.Enabled = false;
            Pages.Add(_SitePermissions);

            Pages.Add(_SPRoleSettings);

            // The four listing pages receive the event but no SharePointPeopleAndGroupsItem.
            // UpdatePageCollection also sets only their host.
            _UserOrGroupListing = new UserOrGroupListing(this._PeopleAndGroupsEvent);
            _UserOrGroupListing.Visible = false;
            _UserOrGroupListing.Enabled = false;
            Pages.Add(_UserOrGroupListing);

            _SiteGroupListing = new SiteGroupListing(this._PeopleAndGroupsEvent);
            _SiteGroupListing.Visible = false;
            _SiteGroupListing.Enabled = false;
            Pages.Add(_SiteGroupListing);

            _PermissionsListing = new PermissionsListing(this._PeopleAndGroupsEvent);
            _PermissionsListing.Visible = false;
            _PermissionsListing.Enabled = false;
            Pages.Add(_PermissionsListing);

            _ResetInheritanceListing = new ResetInheritanceListing(this._PeopleAndGroupsEvent);
            _ResetInheritanceListing.Visible = false;
            _ResetInheritanceListing.Enabled = false;
            Pages.Add(_ResetInheritanceListing);

            // Summary gets integration enabled here. OnFinish later reads its two integration
            // checkboxes to decide whether companions are detached.
            _Summary = new Summary(this._PeopleAndGroupsEvent);
            _Summary.EnableIntegration = true;
            Pages.Add(_Summary);

            // show the required start screens

            if (WizardMode == WizardModes.Execution) {
                // Execution mode shows one listing page per action; for example, DeleteUser
                // enables UserOrGroupListing only. WizardHost is whatever Execute stored, which is
                // null when this runs first. UpdatePageCollection later sets the host on all
                // listing pages.
                switch (_PeopleAndGroupsEventItem.Action) {
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateUser:
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteUser:
                        _UserOrGroupListing.Enabled = true;
                        _UserOrGroupListing.Visible = true;
                        _UserOrGroupListing.WizardHost = WizardHost;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateSiteGroup:
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteSiteGroup:
                        _SiteGroupListing.Enabled = true;
                        _SiteGroupListing.Visible = true;
                        _SiteGroupListing.WizardHost = WizardHost;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.ProcessPermission:
                        _PermissionsListing.Enabled = true;
                        _PermissionsListing.Visible = true;
                        _PermissionsListing.WizardHost = WizardHost;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.ResetInheritance:
                        _ResetInheritanceListing.Enabled = true;
                        _ResetInheritanceListing.Visible = true;
                        _ResetInheritanceListing.WizardHost = WizardHost;
                        break;
                }
            }
            

            // show the dependent screens
            if (WizardMode == WizardModes.Configuration) {
                // Configuration mode picks dependent pages from the action and, for user and
                // permission actions, from CurrentItem's item type. Example: CreateUser with a
                // SiteGroup item enables UserOrGroupDestination and PermissionDestination, and
                // enables SPRoleSettings only when EvaluateRoleInheritance returns true.
                switch (_PeopleAndGroupsEventItem.Action) {
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateUser:
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteUser:
                        switch (_PeopleAndGroupsEventItem.CurrentItem.SharePointItemType) {
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Site:
                                _SiteGroupSource.Enabled = true;
                                _SiteGroupSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.SiteGroup:
                                _UserOrGroupDestination.Enabled = true;
                                _UserOrGroupDestination.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                // EvaluateRoleInheritance reads the mode from the event's
                                // definition, not this.WizardMode, and may call the site's web
                                // service during page construction.
                                if (EvaluateRoleInheritance()) {
                                    _SPRoleSettings.Enabled = true;
                                    _SPRoleSettings.Visible = true;
                                } else {
                                    _SPRoleSettings.Enabled = false;
                                    _SPRoleSettings.Visible = false;
                                }
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPDomain:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPGroup:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPUser:
                                _UserOrGroupDestination.Enabled = true;
                                _UserOrGroupDestination.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Process:
                                _ProcessPermissionSource.Enabled = true;
                                _ProcessPermissionSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                break;
                        }
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateSiteGroup:
                        _SiteGroupSource.Enabled = true;
                        _SiteGroupSource.Visible = true;
                        _SiteGroupProperties.Enabled = true;
                        _SiteGroupProperties.Visible = true;
                        _SiteGroupSettings.Enabled = true;
                        _SiteGroupSettings.Visible = true;
                        _SiteGroupMembershipSettings.Enabled = true;
                        _SiteGroupMembershipSettings.Visible = true;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteSiteGroup:
                        _SiteGroupSource.Enabled = true;
                        _SiteGroupSource.Visible = true;
                        break;
                    // Every ProcessPermission item type shows SitePermissions. The Site type pairs
                    // it with SiteGroupSource instead of the permission source and destination
                    // pages.
                    case UserManagementEventItem.ePeopleAndGroupsAction.ProcessPermission:
                        switch (_PeopleAndGroupsEventItem.CurrentItem.SharePointItemType) {
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Site:
                                _SiteGroupSource.Enabled = true;
                                _SiteGroupSource.Visible = true;
                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.SiteGroup:
                                _PermissionSource.Enabled = true;
                                _PermissionSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;
                                if (EvaluateRoleInheritance()) {
                                    _SPRoleSettings.Enabled = true;
                                    _SPRoleSettings.Visible = true;
                                } else {
                                    _SPRoleSettings.Enabled = false;
                                    _SPRoleSettings.Visible = false;
                                }
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPDomain:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPGroup:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPUser:
                                _PermissionSource.Enabled = true;
                                _PermissionSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Process:
                                _ProcessPermissionSource.Enabled = true;
                                _ProcessPermissionSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                break;
                        }
                        break;
                    // ResetInheritance has no case for a Site item, so that combination shows no
                    // dependent page.
                    case UserManagementEventItem.ePeopleAndGroupsAction.ResetInheritance:
                        switch (_PeopleAndGroupsEventItem.CurrentItem.SharePointItemType) {
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPDomain:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPGroup:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPUser:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.SiteGroup:
                                _PermissionSource.Enabled = true;
                                _PermissionSource.Visible = true;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Process:
                                _ProcessPermissionSource.Enabled = true;
                                _ProcessPermissionSource.Visible = true;
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Hides and disables every page except StartPage, ActionSelection and Summary. Callers
        /// follow it with InitializePageCollection, which enables the set for the current mode,
        /// action and item type.
        /// </summary>
        public void ResetPageCollection() {
            // disable the frequently changed pages, so the dependent pages can be enabled again later
            _UserOrGroupListing.Enabled = false;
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
        /// The parameter hides the WizardHost property, so pages receive the passed host rather
        /// than the stored field. CurrentItem is read again on each call, so pages pick up a
        /// replaced item. Listing pages and Summary get only the host, and Summary also has
        /// integration enabled again.
        /// </summary>
        public void UpdatePageCollection( IWizardHostService WizardHost) {
            this._StartPage.WizardHost = WizardHost;
            this._ActionSelection.WizardHost = WizardHost;
            this._UserOrGroupListing.WizardHost = WizardHost;
            this._SiteGroupListing.WizardHost = WizardHost;
            this._PermissionsListing.WizardHost = WizardHost;
            this._ResetInheritanceListing.WizardHost = WizardHost;
            this._SiteGroupSource.WizardHost = WizardHost;
            this._SiteGroupSource.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._PermissionDestination.WizardHost = WizardHost;
            this._PermissionDestination.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._SPRoleSettings.WizardHost = WizardHost;
            this._SPRoleSettings.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._UserOrGroupDestination.WizardHost = WizardHost;
            this._UserOrGroupDestination.SPRoleSettings = this._SPRoleSettings;
            this._UserOrGroupDestination.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._ProcessPermissionSource.WizardHost = WizardHost;
            this._ProcessPermissionSource.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._SiteGroupProperties.WizardHost = WizardHost;
            this._SiteGroupProperties.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._SiteGroupSettings.WizardHost = WizardHost;
            this._SiteGroupSettings.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._SiteGroupMembershipSettings.WizardHost = WizardHost;
            this._SiteGroupMembershipSettings.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._SitePermissions.WizardHost = WizardHost;
            this._SitePermissions.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._PermissionSource.WizardHost = WizardHost;
            this._PermissionSource.SPRoleSettings = this._SPRoleSettings;
            this._PermissionSource.SharePointPeopleAndGroupsItem = this._PeopleAndGroupsEventItem.CurrentItem;
            this._Summary.WizardHost = WizardHost;
            this._Summary.EnableIntegration = true;
        }

        /// <summary>
        /// Uses the same selection table as the end of CreatePageCollection but can run many times
        /// on the same pages. It mostly enables pages and disables one only where a branch says so,
        /// which is why a change of action is preceded by ResetPageCollection. It also
        /// reinitializes SPRoleSettings before showing it.
        /// </summary>
        public void InitializePageCollection() {

            // show the required start screens

            if (WizardMode == WizardModes.Execution) {
                switch (_PeopleAndGroupsEventItem.Action) {
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateUser:
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteUser:
                        _UserOrGroupListing.Enabled = true;
                        _UserOrGroupListing.Visible = true;
                        _UserOrGroupListing.WizardHost = WizardHost;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateSiteGroup:
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteSiteGroup:
                        _SiteGroupListing.Enabled = true;
                        _SiteGroupListing.Visible = true;
                        _SiteGroupListing.WizardHost = WizardHost;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.ProcessPermission:
                        _PermissionsListing.Enabled = true;
                        _PermissionsListing.Visible = true;
                        _PermissionsListing.WizardHost = WizardHost;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.ResetInheritance:
                        _ResetInheritanceListing.Enabled = true;
                        _ResetInheritanceListing.Visible = true;
                        _ResetInheritanceListing.WizardHost = WizardHost;
                        break;
                }
            }

            // show the dependent screens
            if (WizardMode == WizardModes.Configuration) {
                switch (_PeopleAndGroupsEventItem.Action) {
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateUser:
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteUser:
                        switch (_PeopleAndGroupsEventItem.CurrentItem.SharePointItemType) {
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Site:
                                _SiteGroupSource.Enabled = true;
                                _SiteGroupSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                // A Site item uses SiteGroupSource instead of the destination
                                // page. Pages that an earlier SiteGroup or LDAP selection may have
                                // enabled, UserOrGroupDestination and PermissionSource, are turned
                                // off.
                                _UserOrGroupDestination.Enabled = false;
                                _UserOrGroupDestination.Visible = false;
                                _PermissionSource.Enabled = false;
                                _PermissionSource.Visible = false;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.SiteGroup:
                                _UserOrGroupDestination.Enabled = true;
                                _UserOrGroupDestination.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                if (EvaluateRoleInheritance()) {
                                    // The page is reinitialized and a WPF layout pass is forced
                                    // before it is shown. Visibility sets the WPF element state
                                    // alongside the wizard's own Visible flag.
                                    _SPRoleSettings.InitializePage();
                                    _SPRoleSettings.UpdateLayout();
                                    _SPRoleSettings.Enabled = true;
                                    _SPRoleSettings.Visible = true;
                                    _SPRoleSettings.Visibility = Visibility.Visible;
                                } else {
                                    _SPRoleSettings.Enabled = false;
                                    _SPRoleSettings.Visible = false;
                                }
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPDomain:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPGroup:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPUser:
                                _UserOrGroupDestination.Enabled = true;
                                _UserOrGroupDestination.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SPRoleSettings.InitializePage();
                                _SPRoleSettings.UpdateLayout();
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                _SPRoleSettings.Visibility = Visibility.Visible;
                                // Within the user actions, LDAP types use the destination pages,
                                // so a PermissionSource left on by a ProcessPermission selection
                                // is turned off.
                                _PermissionSource.Enabled = false;
                                _PermissionSource.Visible = false;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Process:
                                _ProcessPermissionSource.Enabled = true;
                                _ProcessPermissionSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SPRoleSettings.InitializePage();
                                _SPRoleSettings.UpdateLayout();
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                _SPRoleSettings.Visibility = Visibility.Visible;
                                break;
                        }
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateSiteGroup:
                        _SiteGroupSource.Enabled = true;
                        _SiteGroupSource.Visible = true;
                        _SiteGroupProperties.Enabled = true;
                        _SiteGroupProperties.Visible = true;
                        _SiteGroupSettings.Enabled = true;
                        _SiteGroupSettings.Visible = true;
                        _SiteGroupMembershipSettings.Enabled = true;
                        _SiteGroupMembershipSettings.Visible = true;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteSiteGroup:
                        _SiteGroupSource.Enabled = true;
                        _SiteGroupSource.Visible = true;
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.ProcessPermission:
                        switch (_PeopleAndGroupsEventItem.CurrentItem.SharePointItemType) {
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Site:
                                _SiteGroupSource.Enabled = true;
                                _SiteGroupSource.Visible = true;
                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;
                                // In ProcessPermission a Site item uses SiteGroupSource and
                                // SitePermissions, so the user-destination and permission-source
                                // pages are turned off.
                                _UserOrGroupDestination.Enabled = false;
                                _UserOrGroupDestination.Visible = false;
                                _PermissionSource.Enabled = false;
                                _PermissionSource.Visible = false;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.SiteGroup:
                                _PermissionSource.Enabled = true;
                                _PermissionSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;
                                if (EvaluateRoleInheritance()) {
                                    _SPRoleSettings.InitializePage();
                                    _SPRoleSettings.UpdateLayout();
                                    _SPRoleSettings.Enabled = true;
                                    _SPRoleSettings.Visible = true;
                                    _SPRoleSettings.Visibility = Visibility.Visible;
                                } else {
                                    _SPRoleSettings.Enabled = false;
                                    _SPRoleSettings.Visible = false;
                                }
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPDomain:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPGroup:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPUser:
                                _PermissionSource.Enabled = true;
                                _PermissionSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;
                                _SPRoleSettings.InitializePage();
                                _SPRoleSettings.UpdateLayout();
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                _SPRoleSettings.Visibility = Visibility.Visible;
                                // LDAP types in ProcessPermission use PermissionSource, so a
                                // UserOrGroupDestination left on by a user action is turned off.
                                _UserOrGroupDestination.Enabled = false;
                                _UserOrGroupDestination.Visible = false;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Process:
                                _ProcessPermissionSource.Enabled = true;
                                _ProcessPermissionSource.Visible = true;
                                _PermissionDestination.Enabled = true;
                                _PermissionDestination.Visible = true;
                                _SitePermissions.Enabled = true;
                                _SitePermissions.Visible = true;
                                _SPRoleSettings.InitializePage();
                                _SPRoleSettings.UpdateLayout();
                                _SPRoleSettings.Enabled = true;
                                _SPRoleSettings.Visible = true;
                                _SPRoleSettings.Visibility = Visibility.Visible;
                                break;
                        }
                        break;
                    case UserManagementEventItem.ePeopleAndGroupsAction.ResetInheritance:
                        switch (_PeopleAndGroupsEventItem.CurrentItem.SharePointItemType) {
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPDomain:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPGroup:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.LDAPUser:
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.SiteGroup:
                                _PermissionSource.Enabled = true;
                                _PermissionSource.Visible = true;
                                break;
                            case SharePointPeopleAndGroupsItem.eSharePointItemType.Process:
                                _ProcessPermissionSource.Enabled = true;
                                _ProcessPermissionSource.Visible = true;
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fetches the selected site's web into MyK2SPWeb. The site is first validated without
        /// being required, and an invalid site fetches nothing. Each pass configures the proxy with
        /// the item's credential cache and calls GetWeb. A failure opens a credentials dialog, and
        /// the loop retries only while that dialog returns OK.
        /// </summary>
        private void ReturnSharePointSiteProperties() {
            //First validate that a site has been selected, and that it is valid
            bool IsValidSite = IsValidSharePointSite(false);
            if (IsValidSite == true) {
                SourceCode.SharePoint.WebServices.K2SPWebs websSite = new SourceCode.SharePoint.WebServices.K2SPWebs();
                System.Windows.Forms.DialogResult DialogAnswer = System.Windows.Forms.DialogResult.Cancel;
                SourceCode.Workflow.Common.Authentication.WebServices auth = new SourceCode.Workflow.Common.Authentication.WebServices();

                do {
                    try {
                        // SharePointValidation resolves the site from both the item's site field
                        // and the definition's site field, and its design-time value becomes the
                        // service address.
                        K2Uri sharePointUri1 = new K2Uri(SharePointValidation.GetSharePointSite(_PeopleAndGroupsEventItem.CurrentItem.SharePointSite, (_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).SharePointSite).DesignTimeValue);
                        System.Net.CredentialCache credentials = null;
                        //Copy details into passed parameter
                        credentials = _PeopleAndGroupsEventItem.CredentialCache;

                        // SetProperties receives the proxy, the formatted site URI, the service
                        // path relative to that URI, and the item's credentials.
                        auth.SetProperties(websSite, sharePointUri1.FormatURI(true), "_vti_bin/K2SPWebs.asmx", credentials, false,Design.DesignHelper.GetSmartObjectServerConnectionString());

                        _PeopleAndGroupsEventItem.CredentialCache = credentials;
                        // Success leaves the loop at once, and this is the only place MyK2SPWeb is
                        // assigned.
                        MyK2SPWeb = websSite.GetWeb();
                        break;
                    } catch (Exception ex) {
                        System.Net.CredentialCache credentials = null;
                        //Copy details into passed parameter
                        credentials = _PeopleAndGroupsEventItem.CredentialCache;
                        DialogAnswer = EventAssist.GetCorrectCredentials(websSite.Url, credentials, ex.Message, false);
                        _PeopleAndGroupsEventItem.CredentialCache = credentials;
                    }
                } while (DialogAnswer == System.Windows.Forms.DialogResult.OK);
                // The proxy is disposed once the loop ends, whether GetWeb succeeded or the
                // retries were cancelled.
                websSite.Dispose();
            }
        }

        /// <summary>
        /// Passes a copy of the definition's SharePointSite field by ref to
        /// EvaluateDesignTimeSharePointSite and writes the possibly updated field back only when
        /// the result is OK. A null SharePointValidation, as before Execute, returns false without
        /// touching the definition.
        /// </summary>
        private bool IsValidSharePointSite(bool required) {
            K2Field _Testdummy = (_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).SharePointSite;
            bool IsSiteValid = false;
            if (((SharePointValidation != null)) && (SharePointValidation.EvaluateDesignTimeSharePointSite(_PeopleAndGroupsEventItem.CurrentItem.SharePointSite, ref _Testdummy, required) == ModalWindowButtonTypes.OK)) {
                (_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).SharePointSite = _Testdummy;
                IsSiteValid = true;
            }
            return IsSiteValid;
        }

        /// <summary>
        /// Returns true only in Configuration mode, for an action other than ResetInheritance, and
        /// for a fetched web that is a subsite inheriting both role assignments and role
        /// definitions. Example: ParentWebId set with both unique flags false gives true. A web
        /// with an empty ParentWebId gives false.
        /// </summary>
        private bool EvaluateRoleInheritance() {
            // check the setting on the wizard definition
            if ((_PeopleAndGroupsEvent.WizardDefinition as UserManagementWizardDefinition).WizardMode != WizardModes.Configuration) {
                return false;
            }
            // check that the action is not reset inheritance
            if (_PeopleAndGroupsEventItem.Action != UserManagementEventItem.ePeopleAndGroupsAction.ResetInheritance) {
                // Refreshes MyK2SPWeb. When the site is invalid or the lookup is cancelled,
                // whatever value MyK2SPWeb already held is checked instead.
                this.ReturnSharePointSiteProperties();

                if (MyK2SPWeb != null) {
                    // if it is a sub site and it doesnt have unique role or role definitions then return true
                    // else return false
                    if ((MyK2SPWeb.ParentWebId != Guid.Empty)) {
                        // If either unique flag is set, the subsite has its own roles, so the
                        // method returns false and SPRoleSettings stays hidden.
                        if ((MyK2SPWeb.HasUniqueRoleAssignments == true) | (MyK2SPWeb.HasUniqueRoleDefinitions == true)) {
                            return false;
                        } else {
                            return true;
                        }
                    } else return false;
                } else return false;
            } else return false;
        }

        #endregion

    }
}
