using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    /// <summary>
    /// Interaction logic for SiteGroupProperties.xaml
    /// </summary>
    public partial class SiteGroupProperties : WizardPage
    {
        public IWizardHostService _IWizardHostService;
        public SharePointPeopleAndGroupsItem _SharePointPeopleAndGroupsItem;

        private WizardFramework.Localization.ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
        private Framework.IModalWindow _modalWindow;
        private SharePointValidation _sharePointValidation;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteGroupProperties"/> class.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public SiteGroupProperties(PersistableContainerObject obj) : base(obj)
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(SiteGroupProperties_Loaded);
        }

        /// <summary>
        /// Gets the event item.
        /// </summary>
        /// <value>The event item.</value>
        private UserManagementEventItem EventItem  { get { return (base.DataObject as UserManagementEvent).EventItem; } }

        #region Properties 

        /// <summary>
        /// Gets or sets the wizard host.
        /// </summary>
        /// <value>The wizard host.</value>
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
        /// Gets the user management wizard definition.
        /// </summary>
        /// <value>The user management wizard definition.</value>
        public UserManagementWizardDefinition WizardDefinition { get { return (base.DataObject as UserManagementEvent).WizardDefinition as UserManagementWizardDefinition; } }

        /// <summary>
        /// Gets or sets the people and groups item.
        /// </summary>
        /// <value>The people and groups item.</value>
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
        
        /// <summary>
        /// Gets or sets the share point validation.
        /// </summary>
        /// <value>The share point validation.</value>
        public SharePointValidation SharePointValidation
        {
            get
            {
                // Created lazily and only once a host is set; before that the getter returns null,
                // and OnValidate would fail on it.
                if (this.WizardHost != null && _sharePointValidation == null)
                {
                    // The validator is built from the event item's credential cache, so DataObject
                    // must already be a UserManagementEvent here.
                    _sharePointValidation = new SharePointValidation(this.WizardHost, this.EventItem, this.EventItem.CredentialCache);
                }
                return _sharePointValidation;
            }
            set
            {
                this._sharePointValidation = value;
            }
        }

        public WizardFramework.Localization.ResManager ResourceManager
        {
            get
            {
                // Created on first use and reused; Dispose releases it and clears the field, so a
                // later access builds a new one.
                if (_resourceManager == null)
                {
                    _resourceManager = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// Return the Culture Info for the Current UI Thread
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }
        #endregion

        #region Page Events

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event.
        /// This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Called when the caller is about to activate the page.
        /// </summary>
        /// <returns>Returns true if everything goes well, otherwise false.</returns>
        protected override bool OnActivate()
        {
            // Both branches run the same two steps, so the fields are re-initialized and rebound
            // from the item on every activation, whether or not a wizard is present.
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
        /// Called when the caller is about to deactivate the page.
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            // Leaving the page writes the text box values back to the item even when validation
            // was not run, so edits are kept on backward navigation.
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Raises the <see cref="SourceCode.Workflow.WizardFramework.WizardPage.Validate()"/> event.
        /// This method is invoked whenver the host wants to move to the next or preceding page
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            // The group name is checked first; when it fails the method returns before the owner
            // is checked, so only one error shows at a time.
            if (!this.SharePointValidation.EvaluateDesignTimeSharePointGroup(this.K2TXTSharePointGroup))
            {
                base.ShowK2Error(this.K2TXTSharePointGroup, this.SharePointValidation.ErrorMessage);
                return false;
            }
            // The error is hidden only after a passing check, so a fixed field clears its earlier
            // message on the next validation.
            base.HideK2Error(this.K2TXTSharePointGroup);

            // The owner is required; an empty field blocks moving on with a localized message,
            // while the comment may stay empty.
            if (this.K2TXTSharePointGroupOwner.IsEmpty)
            {
                base.ShowK2Error(this.K2TXTSharePointGroupOwner, this.ResourceManager.GetString("errorSharePointGroupOwnerRequired", this.CultureInfo));
                return false;
            }
            base.HideK2Error(this.K2TXTSharePointGroupOwner);

            // Values are saved only after both checks pass, and then again on deactivation; saving
            // twice writes the same values.
            Save();
            return base.OnValidate();
        }

        /// <summary>
        /// Raises the <see cref="SourceCode.Workflow.WizardFramework.WizardPage.SetPluginContext()"/> event.
        /// Inside this event you can do things like present plugin properties based on
        /// the information supplied by the host.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            // The page is initialized here as well as in OnActivate, so context services and
            // resources are set up again on each call.
            InitializePage();
            base.OnSetPluginContext();
        }

        #endregion

        #region InfoTip Engine

        /// <summary>
        /// Called when the page needs to construct info tip text.
        /// </summary>
        /// <returns>Returns user informaiton text.</returns>
        internal protected virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or  
        ///                 resetting unmanaged resources.
        ///                 </summary>
        ///                 <param name="disposing">
        ///                     Whether disposing of all resources.
        ///                 </param>
        protected override void Dispose(bool disposing)
        {
            // Managed members are released only when disposing; the field resets below run in both
            // cases.
            if (disposing)
            {
                if (_resourceManager != null)
                    _resourceManager.Dispose();

                if (_sharePointValidation != null)
                    _sharePointValidation.Dispose();

                if (_modalWindow != null)
                {
                    _modalWindow.Dispose();
                    _modalWindow = null;
                }

                // A new delegate for the same method and target removes the handler added in the
                // constructor, since delegates compare by method and target.
                this.Loaded -= new RoutedEventHandler(SiteGroupProperties_Loaded);
            }

            // The backing field cleared here is not the one used by the
            // SharePointPeopleAndGroupsItem property, which keeps its value.
            _sharePointPeopleAndGroupsItem = null;
            _IWizardHostService = null;
            _resourceManager = null;
            _sharePointValidation = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Page Specific Events
        
        /// <summary>
        /// Handles the Loaded event of the SiteGroupProperties control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SiteGroupProperties_Loaded(object sender, RoutedEventArgs e)
        {
        }
        
        #endregion

        #region Resources

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            this.ResourceManager.InitializeResources(this);
        }

        #endregion

        #region Page Logic

        /// <summary>
        /// Initializes the page.
        /// </summary>
        private void InitializePage()
        {
            // The help index is assigned on each initialization, overwriting any value set
            // earlier.
            this.PageHelpIndex = "21019";
            InitializeK2();
            InitializeResources();
        }

        /// <summary>
        /// Binds this instance.
        /// </summary>
        private void Bind()
        {
            // Binding reads from SharePointPeopleAndGroupsItem, which must be set before
            // activation; a null item or group throws here.
            this.K2TXTSharePointGroup.K2Field = this.SharePointPeopleAndGroupsItem.SharePointGroup.Name;
            this.K2TXTSharePointGroupComment.K2Field = this.SharePointPeopleAndGroupsItem.SharePointGroup.Comment;
            this.K2TXTSharePointGroupOwner.K2Field = this.SharePointPeopleAndGroupsItem.SharePointGroup.Owner;
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            Bind();
        }

        #endregion

        #region K2

        /// <summary>
        /// Initializes the k2.
        /// </summary>
        private void InitializeK2()
        {
            // With no wizard of its own, the page uses the host's current wizard, which must be a
            // PropertyWizard; otherwise null is passed on. When both are null, WizardHost
            // dereferences null.
            if (this.Wizard != null)
                Common.Shared.AddContextService(this.K2TXTSharePointGroup, this.Wizard);
            else
                Common.Shared.AddContextService(this.K2TXTSharePointGroup, this.WizardHost.CurrentWizard as WizardFramework.PropertyWizard);


            // The name and owner share the same settings; the comment differs only in the first
            // flag, which is false for it.
            Common.Shared.SetK2TextboxProperties(this.K2TXTSharePointGroup, true, true, true, false);
            this.K2TXTSharePointGroup.ContextBrowserButton = this.CMDK2CTXSharePointGroup;
            if (this.Wizard != null)
                Common.Shared.AddContextService(this.K2TXTSharePointGroupComment, this.Wizard);
            else
                Common.Shared.AddContextService(this.K2TXTSharePointGroupComment, this.WizardHost.CurrentWizard as WizardFramework.PropertyWizard);

            Common.Shared.SetK2TextboxProperties(this.K2TXTSharePointGroupComment, false, true, true, false);
            this.K2TXTSharePointGroupComment.ContextBrowserButton = this.CMDK2CTXSharePointGroupComment;
            // The comment field takes Enter and Tab as text, so it holds multiple lines and Tab
            // does not move focus; formatting is turned off.
            this.K2TXTSharePointGroupComment.AcceptsReturn = true;
            this.K2TXTSharePointGroupComment.AcceptsTab = true;
            this.K2TXTSharePointGroupComment.EnableFormatting = false;


            if (this.Wizard != null)
                Common.Shared.AddContextService(this.K2TXTSharePointGroupOwner, this.Wizard);
            else
                Common.Shared.AddContextService(this.K2TXTSharePointGroupOwner, this.WizardHost.CurrentWizard as WizardFramework.PropertyWizard);

            Common.Shared.SetK2TextboxProperties(this.K2TXTSharePointGroupOwner, true, true, true, false);
            this.K2TXTSharePointGroupOwner.ContextBrowserButton = this.CMDK2CTXSharePointGroupOwner;
        }
       
        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <returns>Returns true if save was successful, otherwise false.</returns>
        private bool Save()
        {
            // This mirrors Bind field for field; a field added to one must be added to the other,
            // or its value is lost on the next round trip.
            this.SharePointPeopleAndGroupsItem.SharePointGroup.Name = this.K2TXTSharePointGroup.K2Field;
            this.SharePointPeopleAndGroupsItem.SharePointGroup.Comment = this.K2TXTSharePointGroupComment.K2Field;
            this.SharePointPeopleAndGroupsItem.SharePointGroup.Owner = this.K2TXTSharePointGroupOwner.K2Field;

            // Always returns true; callers cannot tell from the result whether anything failed.
            return true;
        }
        #endregion
    }
}
