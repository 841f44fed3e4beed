/*
 * Edits a SharePoint group's membership-request settings: whether requests are allowed, whether
 * they are auto-accepted, and the K2 field that supplies the request email address. Activation
 * wires the context service into the email box, applies resources, binds the box to the group's
 * MembershipRequestEmail field and sets the radio buttons from the group. The radio Checked
 * handlers enable or disable the auto-accept choice and the email box. A user or workflow-context
 * part dropped into the email box is replaced by a single part that yields an email string.
 * Validation requires an email when requests are allowed, and both validation and deactivation
 * copy the radio states and the field back to the group.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.WorkflowContextBrowser;
using SourceCode.Framework;
using SourceCode.Framework.Design.Runtime;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    public partial class SiteGroupMembershipSettings : WizardPage
    {
        #region Class Variables
        public IWizardHostService _IWizardHostService;
        /// <summary>
        /// Backing field of SharePointPeopleAndGroupsItem; Bind, LoadData, the Yes handler and Save
        /// dereference it and its SharePointGroup without null checks, so both must be set before
        /// activation.
        /// </summary>
        public SharePointPeopleAndGroupsItem _SharePointPeopleAndGroupsItem;
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
        private IModalWindow _modalWindow;
        private SharePointValidation _sharePointValidation;
        private string _errorMessage = null;
        private string _exceptionMessage = null;
        #endregion Class Variables

        #region Constructor

        /// <summary>
        /// Creates the page for the given event.
        /// </summary>
        /// <param name="obj"></param>
        public SiteGroupMembershipSettings(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SiteGroupMembershipSettings_Loaded);
            // The dependent controls change only when one of these two buttons becomes checked;
            // LoadData triggers this by setting IsChecked from the group's stored flags.
            this.radAllowRequestsYes.Checked += new RoutedEventHandler(radAllowRequestsYes_Checked);
            this.radAllowRequestsNo.Checked += new RoutedEventHandler(radAllowRequestsNo_Checked);
        }
        #endregion Constructor

        #region Custom Properties
        private UserManagementEventItem EventItem
        {
            get
            {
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
                if (WizardHost != null && _sharePointValidation == null)
                {
                    // Built once a host is present and reused afterwards; while WizardHost is
                    // null, the getter returns whatever the field holds.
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
            if (Wizard == null)
            {
                this.InitializePage();
                // LoadData runs after InitializePage so the email box already has its context
                // service and properties when Bind assigns the group's field to it.
                this.LoadData();
            }
            else
            {
                this.InitializePage();
                this.LoadData();
            }

            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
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
            // The email checks apply only when requests are allowed. With No selected, the page
            // saves and navigates even if the email box is empty.
            if (radAllowRequestsYes.IsChecked.Value == true)
            {
                // An empty email box with requests allowed blocks navigation and shows the
                // localized membership-email error on the box.
                if (K2TXTMembershipRequestEmail.IsEmpty)
                {
                    ShowK2Error(K2TXTMembershipRequestEmail, ResourceManager.GetString("errorMembershipEmail", CultureInfo));
                    return false;
                }
                else if (!K2TXTMembershipRequestEmail.IsEmpty && !((SourceCode.Workflow.Authoring.K2FieldPart)this.K2TXTMembershipRequestEmail.K2Field.Parts[0]).GetType().Equals(typeof(SourceCode.Workflow.Design.UserFieldPart)) && !this.IsProcessOrigFieldPart(this.K2TXTMembershipRequestEmail.K2Field.Parts[0]) && !this.IsActivityInstDestOrigFieldPart(this.K2TXTMembershipRequestEmail.K2Field.Parts[0]))
                {
                    // Reached only when the first part is not a UserFieldPart and both
                    // workflow-context helper checks return false. Such a field must be
                    // string-typed, or navigation stops with an error on the box.
                    if (!SourceCode.Workflow.Wizards.Validation.StandardValidation.IsStringType(K2TXTMembershipRequestEmail.K2Field))
                    {
                        ShowK2Error(K2TXTMembershipRequestEmail, _errorMessage);
                        return false;
                    }
                    // The error is cleared only after the field passes the string-type check.
                    HideK2Error(K2TXTMembershipRequestEmail);
                }
            }
            // Runs only when the checks above did not return false, so a rejected email is not
            // written to the group.
            Save();
            return base.OnValidate();
        }

        /// <summary>
        /// Called when the plugin context has been changed.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            this.InitializePage();
            base.OnSetPluginContext();
        }

        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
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
                this.Loaded -= new RoutedEventHandler(SiteGroupMembershipSettings_Loaded);
                // Both radio handlers are detached alongside Loaded, undoing the subscriptions
                // made in the constructor.
                this.radAllowRequestsYes.Checked -= new RoutedEventHandler(radAllowRequestsYes_Checked);
                this.radAllowRequestsNo.Checked -= new RoutedEventHandler(radAllowRequestsNo_Checked);
            }
            this._sharePointPeopleAndGroupsItem = null;
            this._IWizardHostService = null;
            this._resourceManager = null;

            this.txbAllowRequests = null;
            this.txbAutoAcceptRequests = null;
            this._sharePointValidation = null;

            base.Dispose(disposing);
        }
        #endregion Events, Overrides

        #region Page Events

        private void SiteGroupMembershipSettings_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        #endregion Page Events

        #region Private Events

        private void radAllowRequestsNo_Checked(object sender, RoutedEventArgs e)
        {
            if (radAllowRequestsNo != null)
            {
                this.radAutoAcceptRequestsNo.IsEnabled = false;
                this.radAutoAcceptRequestsYes.IsEnabled = false;
                this.K2TXTMembershipRequestEmail.IsEnabled = false;
                this.K2TXTMembershipRequestEmail.IsRequired = false;
            }
        }

        private void radAllowRequestsYes_Checked(object sender, RoutedEventArgs e)
        {
            if (radAutoAcceptRequestsYes != null)
            {
                this.radAutoAcceptRequestsNo.IsEnabled = true;
                this.radAutoAcceptRequestsYes.IsEnabled = true;
                if (this.SharePointPeopleAndGroupsItem.SharePointGroup.AutoAcceptMembershipRequests)
                {
                    this.radAutoAcceptRequestsYes.IsChecked = true;
                }
                else
                {
                    this.radAutoAcceptRequestsNo.IsChecked = true;
                }
                this.K2TXTMembershipRequestEmail.IsEnabled = true;
                this.K2TXTMembershipRequestEmail.IsRequired = true;
            }
        }
        #endregion Private Events

        #region Private Methods
        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Sets the help index and initializes the controls and resources.
        /// </summary>
        private void InitializePage()
        {
            // InitializePage runs on every activation and plugin-context change. InitializeK2
            // needs either Wizard or, when that is null, a non-null WizardHost.
            PageHelpIndex = "21018";
            this.InitializeK2();
            this.InitializeResources();
        }

        /// <summary>
        /// Setups all binding for the controls on the page.
        /// </summary>
        private void Bind()
        {
            // The text box receives the group's own field object. Save assigns the box's current
            // field back, so a field rebuilt by txtList_FieldPartAdded replaces the group's one on
            // save.
            this.K2TXTMembershipRequestEmail.K2Field = this.SharePointPeopleAndGroupsItem.SharePointGroup.MembershipRequestEmail;
        }

        /// <summary>
        /// Loads the group's membership settings into the controls.
        /// </summary>
        private void LoadData()
        {
            this.Bind();
            // Setting IsChecked fires the matching Checked handler, which sets which controls are
            // enabled. The auto-accept buttons are then set again from the same stored value.
            if (this.SharePointPeopleAndGroupsItem.SharePointGroup.AllowMembershipRequests)
            {
                this.radAllowRequestsYes.IsChecked = true;
            }
            else
            {
                this.radAllowRequestsNo.IsChecked = true;
            }
            if (this.SharePointPeopleAndGroupsItem.SharePointGroup.AutoAcceptMembershipRequests)
            {
                this.radAutoAcceptRequestsYes.IsChecked = true;
            }
            else
            {
                this.radAutoAcceptRequestsNo.IsChecked = true;
            }
        }

        private void InitializeK2()
        {
            if (this.Wizard != null)
            {
                // The context service comes from the page's Wizard when present; otherwise it
                // comes from the host's current wizard cast to PropertyWizard, which yields null
                // for any other wizard type.
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TXTMembershipRequestEmail, Wizard);
            }
            else
            {
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(K2TXTMembershipRequestEmail, WizardHost.CurrentWizard as PropertyWizard);
            }
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(K2TXTMembershipRequestEmail, false, true, true, true);
            K2TXTMembershipRequestEmail.ContextBrowserButton = CMDK2CTXMembershipRequestEmail;
            // Every part added to the email box passes through txtList_FieldPartAdded, which may
            // replace the box's whole field.
            this.K2TXTMembershipRequestEmail.FieldPartAdded += new FieldPartAddedHandler(txtList_FieldPartAdded);

        }
        /// <summary>
        /// Rebuilds the email field around the part just added: a user part is narrowed to its
        /// Email return, and a workflow-context part is swapped for an Email string part. Other
        /// part types leave the field as it is.
        /// </summary>
        private void txtList_FieldPartAdded(object sender, K2FieldPart part)
        {
            if (part != null && part is UserFieldPart)
            {
                UserFieldPart fieldPart = (UserFieldPart)part;
                // The user part is flagged as not a value type before its returns are narrowed.
                fieldPart.IsValueType = false;

                if (fieldPart != null && fieldPart.SmartObjectFieldPart != null && fieldPart.SmartObjectFieldPart.Properties != null && fieldPart.SmartObjectFieldPart.Properties.Returns != null)
                {
                    // Every return is deselected first, so after the next step only the "Email"
                    // return is selected; that lookup by key requires an "Email" entry in Returns.
                    foreach (PersistableObjectDictionaryEntry entry in fieldPart.SmartObjectFieldPart.Properties.Returns)
                    {
                        if (entry.Value is SourceCode.Workflow.Design.Return)
                        {
                            ((SourceCode.Workflow.Design.Return)entry.Value).IsSelected = false;
                        }
                    }
                    fieldPart.SmartObjectFieldPart.Properties.Returns["Email"].IsSelected = true;
                }
                // The clone keeps the field's other settings while its parts are replaced by the
                // single new part. For example, a box holding typed text plus a dropped user part
                // ends up holding only that user part.
                K2Field tempField = K2TXTMembershipRequestEmail.K2Field.Clone<K2Field>();
                tempField.Parts.Clear();
                tempField.Parts.Add(fieldPart);
                K2TXTMembershipRequestEmail.Clear();
                K2TXTMembershipRequestEmail.K2Field = tempField;
            }
            else if (part != null && part is WorkflowContextFieldPart)
            {
                var pagePart = (WorkflowContextFieldPart)part;
                // A ProcessOriginator part is rebuilt as the ProcessOriginator Email string part;
                // any other part is rebuilt as the ActivityInstanceDestinationOriginator Email
                // string part.
                if (pagePart.WfProps.Equals(WorkflowContextProperties.ProcessOriginator.ToString()))
                {
                    pagePart = new WorkflowContextFieldPart();
                    pagePart.WfProps = WorkflowContextProperties.ProcessOriginator.ToString();
                    pagePart.DisplayText = "Email";
                    pagePart.ValueType = typeof(string);
                }
                else
                {
                    pagePart = new WorkflowContextFieldPart();
                    pagePart.WfProps = WorkflowContextProperties.ActivityInstanceDestinationOriginator.ToString();
                    pagePart.DisplayText = "Email";
                    pagePart.ValueType = typeof(string);
                }
                // Same rebuild as for user parts: the box keeps a clone of its field whose only
                // part is the new Email string part.
                K2Field tempField = K2TXTMembershipRequestEmail.K2Field.Clone<K2Field>();
                tempField.Parts.Clear();
                tempField.Parts.Add(pagePart);
                K2TXTMembershipRequestEmail.Clear();
                K2TXTMembershipRequestEmail.K2Field = tempField;
            }
        }

        private bool IsProcessOrigFieldPart(K2FieldPart part)
        {
            if (part is WorkflowContextFieldPart)
            {
                var pagePart = (WorkflowContextFieldPart)part;
                if (!pagePart.WfProps.Equals(WorkflowContextProperties.ProcessOriginator.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsActivityInstDestOrigFieldPart(K2FieldPart part)
        {
            if (part is WorkflowContextFieldPart)
            {
                var pagePart = (WorkflowContextFieldPart)part;
                if (!pagePart.WfProps.Equals(WorkflowContextProperties.ActivityInstanceDestinationOriginator.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called on page exit
        /// </summary>
        #region Save Code

        private bool Save()
        {
            // If neither button is checked, AllowMembershipRequests keeps its stored value, and
            // the same holds for the auto-accept pair below.
            if (radAllowRequestsYes.IsChecked.Value)
            {
                this.SharePointPeopleAndGroupsItem.SharePointGroup.AllowMembershipRequests = true;
            }
            else if (radAllowRequestsNo.IsChecked.Value)
            {
                this.SharePointPeopleAndGroupsItem.SharePointGroup.AllowMembershipRequests = false;
            }

            if (radAutoAcceptRequestsYes.IsChecked.Value)
            {
                this.SharePointPeopleAndGroupsItem.SharePointGroup.AutoAcceptMembershipRequests = true;
            }
            else if (radAutoAcceptRequestsNo.IsChecked.Value)
            {
                this.SharePointPeopleAndGroupsItem.SharePointGroup.AutoAcceptMembershipRequests = false;
            }

            // The email field is stored even when requests are not allowed, so a previously
            // entered address is kept on the group.
            this.SharePointPeopleAndGroupsItem.SharePointGroup.MembershipRequestEmail = K2TXTMembershipRequestEmail.K2Field;
            return true;
        }
        #endregion Save Code

        #endregion Private Methods

    }
}
