/*
 * Shows and saves the role-assignment flags of a SharePoint people-and-groups item on a wizard
 * page. When the page becomes active or the plugin context changes, InitializePage sets the help
 * index and applies localized resources. It then sets the info bar text from the item's SharePoint
 * item type and loads the two check boxes from SharePointPeopleAndGroupsItem. Leaving or
 * validating the page writes both check box states back to that same item, so the item must be
 * assigned before the page activates. The break-inheritance box is shown read-only, and the
 * copy-assignments box is forced on and locked when the event creates a group.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Validation;
using SourceCode.Framework.Design;
using SourceCode.Framework.Design.Runtime;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    public partial class SPRoleSettings : WizardPage
    {
        #region Class Variables
        public IWizardHostService _IWizardHostService;
        /// <summary>
        /// Backing field of SharePointPeopleAndGroupsItem; LoadData, LoadPageContext and Save
        /// dereference it without a null check, so it must be set before activation or
        /// plugin-context change.
        /// </summary>
        public SharePointPeopleAndGroupsItem _SharePointPeopleAndGroupsItem;
        /// <summary>
        /// Created on first use by ResourceManager and disposed in Dispose.
        /// </summary>
        private ResManager _resourceManager;
        /// <summary>
        /// Created on first use by the SharePointValidation getter once a host is present, and
        /// disposed in Dispose.
        /// </summary>
        private SharePointValidation _sharePointValidation;
        #endregion Class Variables

        #region Constructor

        /// <summary>
        /// Creates the page for the given event.
        /// </summary>
        /// <param name="obj"></param>
        public SPRoleSettings(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            // The same handler is detached in Dispose; removal matches on target and method, so a
            // new delegate instance works.
            this.Loaded += new RoutedEventHandler(SPRoleSettings_Loaded);
        }
        #endregion Constructor

        #region Custom Properties
        private UserManagementEventItem EventItem
        {
            get
            {
                // DataObject must be a UserManagementEvent, because any other object makes the
                // 'as' cast yield null and the member access then throws.
                return (DataObject as UserManagementEvent).EventItem;
            }
        }

        /// <summary>
        /// IWizardHostService will be injected into the page before it is needed.  This allows the
        /// Plugin to have information about its dispay context.
        /// </summary>
        public IWizardHostService WizardHost
        {
            get
            {
                return this._IWizardHostService;
            }
            set
            {
                this._IWizardHostService = value;
            }
        }

        /// <summary>
        /// Casts the IEvent of the IWizard to a Wizard Definition.
        /// </summary>
        public UserManagementWizardDefinition WizardDefinition
        {
            get
            {
                // The two direct casts throw InvalidCastException for any other DataObject, while
                // the final 'as' yields null when the definition is not a
                // UserManagementWizardDefinition.
                return ((Event)((UserManagementEvent)DataObject)).WizardDefinition as UserManagementWizardDefinition;
            }
        }

        /// <summary>
        /// Provides access to all event information.
        /// </summary>
        public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
        {
            get
            {
                return this._SharePointPeopleAndGroupsItem;
            }
            set
            {
                this._SharePointPeopleAndGroupsItem = value;
            }
        }

        public SharePointValidation SharePointValidation
        {
            get
            {
                // While WizardHost is null, nothing is built and the getter returns the current
                // field value, which is null unless the setter assigned one; after a host appears,
                // the instance is built once and reused.
                if (WizardHost != null && _sharePointValidation == null)
                {
                    this._sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                }
                return this._sharePointValidation;
            }
            set
            {
                this._sharePointValidation = value;
            }
        }

        /// <summary>
        /// String representations for all display test for this wizard.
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

        public CultureInfo CultureInfo
        {
            get
            {
                // Read on each call, so resource lookups follow the current UI culture at the
                // moment of the lookup.
                return CultureInfo.CurrentUICulture;
            }
        }
        #endregion Custom Properties

        #region Events, Overrides
        /// <summary>
        /// Called when the page has been initialized.
        /// </summary>
        /// <param name="e">The arguments for the event.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Called when this page becomes active.
        /// </summary>
        protected override bool OnActivate()
        {
            // Reloads the controls from the item on every activation, so changes made to the item
            // elsewhere appear here.
            this.InitializePage();
            
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Saving on both deactivate and validate means the item holds the check box states
            // whichever way the page is left.
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Called when the wizard attempts to navigate to another page.  Provides the page
        /// an opportunity to validate state.
        /// </summary>
        /// <returns>True if the wizard is allowed to navigate.</returns>
        protected override bool OnValidate()
        {
            // Save always returns true and its result is ignored, so whether navigation is allowed
            // depends only on the base validation.
            Save();
            return base.OnValidate();
        }

        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        /// <summary>
        /// Called when the plugin context has been changed.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            this.InitializePage();
            base.OnSetPluginContext();
        }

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
                this.Loaded -= new RoutedEventHandler(SPRoleSettings_Loaded);
            }
            // These references are cleared even when disposing is false, so the page cannot be
            // reused after Dispose.
            this._SharePointPeopleAndGroupsItem = null;
            this._IWizardHostService = null;
            this._resourceManager = null;
            this.txbBreakRoleInheritance = null;
            this.txbBreakRoleInheritanceSummary = null;
            this.txbCopyRoleAssignments = null;
            this.txbCopyRoleAssignmentsSummary = null;

            this._sharePointValidation = null;

            base.Dispose(disposing);
        }
        #endregion Events, Overrides

        #region Page Events

        private void SPRoleSettings_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion Page Events

        #region Private Events

        private void CHKBreakRoleInheritance_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void CHKBreakRoleInheritance_Checked(object sender, RoutedEventArgs e)
        {
        }

        #endregion Private Events

        #region Private Methods

        /// <summary>
        /// Sets the help index and loads resources, page context and data.
        /// </summary>
        public void InitializePage()
        {
            // Resources are applied before the info bar text and check boxes are set, so the
            // values set by LoadPageContext and LoadData are the ones that end up shown.
            PageHelpIndex = "21028";
            this.InitializeResources();
            this.LoadPageContext();
            this.LoadData();
        }

        /// <summary>
        /// Loads the role settings into the controls.
        /// </summary>
        private void LoadData()
        {
            // The box is disabled, so the user cannot change it and Save writes back the same
            // BreakRoleInheritance value it was loaded with.
            this.CHKBreakRoleInheritance.IsChecked = this.SharePointPeopleAndGroupsItem.BreakRoleInheritance;
            this.CHKBreakRoleInheritance.IsEnabled = false;

            // When the event creates a group, the copy box is checked and locked. Save then stores
            // CopyRoleAssignments = true even if the item held false, while other actions show and
            // keep the stored value.
            if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateGroup)
            {
                this.CHKCopyRoleAssignments.IsChecked = true;
                this.CHKCopyRoleAssignments.IsEnabled = false;
            }
            else
            {
                this.CHKCopyRoleAssignments.IsChecked = this.SharePointPeopleAndGroupsItem.CopyRoleAssignments;
                this.CHKCopyRoleAssignments.IsEnabled = true;
            }
            this.LoadPageContext();
        }

        private void LoadPageContext()
        {
            // Item types not listed in this switch leave InfoBarContent unchanged.
            switch (this.SharePointPeopleAndGroupsItem.SharePointItemType)
            {
                case SharePointPeopleAndGroupsItem.eSharePointItemType.Site:
                    {
                        this.pageSPRoleSettings.InfoBarContent = ResourceManager.GetString("labelSPRoleSettingInfobarContentSharePointSite", CultureInfo);
                        break;
                    }
                case SharePointPeopleAndGroupsItem.eSharePointItemType.List:
                    {
                        {
                            this.pageSPRoleSettings.InfoBarContent = ResourceManager.GetString("labelSPRoleSettingInfobarContentSharePointList", CultureInfo);
                        }
                        break;
                    }
                case SharePointPeopleAndGroupsItem.eSharePointItemType.Folder:
                    {
                        this.pageSPRoleSettings.InfoBarContent = ResourceManager.GetString("labelSPRoleSettingInfobarContentSharePointFolder", CultureInfo);
                        break;
                    }
                case SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem:
                    {
                        this.pageSPRoleSettings.InfoBarContent = ResourceManager.GetString("labelSPRoleSettingInfobarContentSharePointListItem", CultureInfo);
                        break;
                    }
                case SharePointPeopleAndGroupsItem.eSharePointItemType.WorkflowItem:
                    {
                        this.pageSPRoleSettings.InfoBarContent = ResourceManager.GetString("labelSPRoleSettingInfobarContentSharePointProcessItem", CultureInfo);
                        break;
                    }
            }
        }

        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Called on page exit
        /// </summary>
        #region Save Code

        private bool Save()
        {
            // Both boxes are given a bool in LoadData, so IsChecked is non-null here after the
            // page has been activated.
            this.SharePointPeopleAndGroupsItem.BreakRoleInheritance = this.CHKBreakRoleInheritance.IsChecked.Value;
            this.SharePointPeopleAndGroupsItem.CopyRoleAssignments = this.CHKCopyRoleAssignments.IsChecked.Value;
            
            return true;
        }

        #endregion Save Code

        #endregion Private Methods
    }
}
