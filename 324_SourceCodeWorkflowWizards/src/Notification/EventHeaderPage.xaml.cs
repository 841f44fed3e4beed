/*
 * Backs a wizard page that edits the header of an event's notification e-mail: whether to notify,
 * whether to customize, and the From, Cc, Bcc, Subject and Attachments fields. The wizard
 * framework drives it through OnSetPluginContext, OnActivate, OnValidate and OnDeactivate, which
 * load the page's NotificationMessage into the text boxes or write the boxes back through
 * SaveData. Drop handlers filter and rewrite field parts as they arrive: user, group and role
 * parts in Cc and Bcc become calls on an e-mail SmartObject, and recipient parts are kept apart by
 * semicolon parts. CheckCheckboxes ties control enablement and a companion page's visibility to
 * the two check boxes. Checking Customize also seeds a default subject and an HTML body built from
 * an installed template file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Win32;

using SourceCode.Framework;

using SourceCode.Hosting.Client.BaseAPI;

using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.HostedServers;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.Plugins.Wizard;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Mail;

using Resource = SourceCode.Workflow.Wizards.Notification.Resources.Resource;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using System.IO;

namespace SourceCode.Workflow.Wizards.Notification
{
    /// <summary>
    /// This class determines the design interface of the e-mail properties wizard.
    /// </summary>
    public partial class EventHeaderPage : WizardPage
    {
        /// <summary>
        /// Set by OnValidate to true when the last validation failed and to false when it passed.
        /// </summary>
        private bool pageInErrorState;
        /// <summary>
        /// Cached answer of the message-bus listener check; it only means something once
        /// _isSmartActionsEnabledSet is true.
        /// </summary>
        private bool _isSmartActionsEnabled;
        /// <summary>
        /// Marks the cache as filled. IsSmartActionsEnabled sets it before connecting, so if that
        /// attempt throws, later reads return false without trying again.
        /// </summary>
        private bool _isSmartActionsEnabledSet = false;

        /// <summary>
        /// Flag that determines a field part has been dropped.
        /// </summary>
        private bool _fieldPartDropped;

        private bool _bWizardContinue;

        /// <summary>
        /// Backing store for the WizardHost property; Dispose clears it whatever the disposing flag
        /// is.
        /// </summary>
        public SourceCode.Framework.IWizardHostService _IWizardHostService;

        private SourceCode.Workflow.Design.Mail.MailEventItem.eFieldType _fieldType;

        /// <summary>
        /// The Modal Window.
        /// </summary>
        private IModalWindow modalWindow;

        /// <summary>
        /// Resource Manager.
        /// </summary>
        private ResManager _resourceManager;

        private SourceCode.Workflow.Wizards.Mail.WizardPages.AddressPage _addressPage;

        #region Contructor
        /// <summary>
        /// Standard constructor
        /// </summary>
       public EventHeaderPage(EventItem eventItem)
            : base(eventItem)
        {
            this.PageHelpIndex = "41001";
            InitializeComponent();

            // Attachment drops are checked by k2txtAttachments_AddingFieldPart before insertion
            // and then wrapped by k2txtAttachments_FieldPartAdded. These two handlers are wired
            // once here, while the handlers of the other boxes are wired in ConfigureK2TextBoxes
            // on each activation.
            k2txtAttachments.FieldPartAdded += k2txtAttachments_FieldPartAdded;
            k2txtAttachments.AddingFieldPart += k2txtAttachments_AddingFieldPart;

            // Each box gets its own list instance holding the localized UpdateDataField name as
            // its item filter. Attachments gets the same filter, while the filtering itself is
            // done by the text box.
            k2txtFrom.ItemFilterByName = new List<string> {Resource.UpdateDataField};
            k2txtCc.ItemFilterByName = new List<string> {Resource.UpdateDataField};
            k2txtBcc.ItemFilterByName = new List<string> {Resource.UpdateDataField};
            k2txtSubject.ItemFilterByName = new List<string> {Resource.UpdateDataField};
            k2txtAttachments.ItemFilterByName = new List<string> {Resource.UpdateDataField};
        }

        #endregion

        #region Plugin Methods

        /// <summary>
        /// Runs once the plugin context is set. InitializeResources must come before LoadData,
        /// because its call to the ResourceManager getter is what creates _resourceManager, and
        /// LoadData reads that field directly.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializeResources();
            InitializeK2Controls();
            LoadData();
        }

        /// <summary>
        /// Attaches the wizard's context services to all five boxes and sets their display options;
        /// attachments also receive a list of field-part types. It is called from both
        /// OnSetPluginContext and OnActivate, so it runs more than once for each page instance.
        /// </summary>
        private void InitializeK2Controls()
        {
            Shared.AddContextService(k2txtFrom, Wizard);
            Shared.AddContextService(k2txtSubject, Wizard);
            Shared.AddContextService(k2txtAttachments, Wizard);
            Shared.AddContextService(k2txtCc, Wizard);
            Shared.AddContextService(k2txtBcc, Wizard);

            Shared.SetK2TextboxProperties(k2txtFrom, false);
            Shared.SetK2TextboxProperties(k2txtCc, false);
            Shared.SetK2TextboxProperties(k2txtBcc, false);

            // Field-part kinds handed to SetK2TextboxProperties for the attachments box. The data
            // and workflow-context kinds in this list are checked again by
            // k2txtAttachments_AddingFieldPart when dropped.
            Type[] FPType = new Type[]{typeof(FunctionFieldPart), typeof(SmartObjectFieldPart), typeof(DataFieldPart), typeof(XmlFieldPart), typeof(ComplexTypeReferenceFieldPart), typeof(ItemReferenceFieldPart), typeof(WorkflowContextFieldPart)};

            Shared.SetK2TextboxProperties(k2txtAttachments, false, true, false, FPType);

            // Links From, Subject and Attachments to their browse buttons here. Cc and Bcc are
            // linked in ConfigureK2TextBoxes, which only does so when a wizard host exists.
            k2txtFrom.ContextBrowserButton = cmdK2txtFrom;
            k2txtSubject.ContextBrowserButton = cmdK2txtSubject;
            k2txtAttachments.ContextBrowserButton = cmdK2txtAttachments;
        }

        /// <summary>
        /// Lazily asks the event-bus client whether message-bus listeners are enabled, opening a
        /// connection with the SmartObject server connection string. The using block disposes the
        /// connection after that single query. CheckCheckboxes, OnActivate and GetMessageTemplate
        /// read this value, so it decides both whether From is locked and which body template is
        /// read.
        /// </summary>
        public bool IsSmartActionsEnabled
        {
            get
            {
                if (_isSmartActionsEnabledSet == false)
                {
                    _isSmartActionsEnabledSet = true;
                    SourceCode.EventBus.ClientAPI.Client client = new SourceCode.EventBus.ClientAPI.Client();
                    client.CreateConnection();
                    using (BaseAPIConnection connection = client.Connection)
                    {
                        connection.Open(SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());
                        _isSmartActionsEnabled = client.IsMessageBusListenersEnabled();
                    }
                }
                return _isSmartActionsEnabled;
            }
        }

        /// <summary>
        /// Decides whether a dropped part may enter the attachments box. Data parts and
        /// workflow-context parts pass only if Mail.Common reports that they can be wrapped as an
        /// attachment, and any other kind passes without checks. For example, a FunctionFieldPart
        /// returns true at once.
        /// </summary>
        private bool k2txtAttachments_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is DataFieldPart)
            {
                if (SourceCode.Workflow.Wizards.Mail.Common.CanWrapDataFieldAsAttachment(part) == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (part is WorkflowContextFieldPart)
                {
                    if (SourceCode.Workflow.Wizards.Mail.Common.CanWrapWorkflowContextFieldPartAsAttachment(part) == true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// After a part has been accepted, Mail.Common.WrapFieldPart processes it using the event's
        /// activity and process as context, with the attachments box passed by reference.
        /// </summary>
        private void k2txtAttachments_FieldPartAdded(object sender, K2FieldPart part)
        {
            SourceCode.Workflow.Wizards.Mail.Common.WrapFieldPart(EventItem.Event.Activity.Process, EventItem.Event.Activity, part, ref k2txtAttachments);
        }

        /// <summary>
        /// Called when page is activated. Inheriting pages should initialise the UI if there controls here.
        /// </summary>
        /// <returns>False will prevent activation of the page.</returns>
        protected override bool OnActivate()
        {
            // The order matters: resources, then control setup, then host-dependent wiring, then
            // LoadData. LoadData overwrites each box from the message and reapplies enablement
            // before the settings below are made.
            InitializeResources();
            InitializeK2Controls();
            ConfigureK2TextBoxes();
            LoadData();
            // Cc and Bcc are made editable, droppable and browsable on every activation, whatever
            // state they had before.
            k2txtCc.IsReadOnly = false;
            k2txtBcc.IsReadOnly = false;
            k2txtCc.AllowDrop = true;
            k2txtBcc.AllowDrop = true;
            cmdK2txtCc.Visibility = Visibility.Visible;
            cmdK2txtBcc.Visibility = Visibility.Visible;
            // With smart actions on and a From value present, From and its browse button are
            // locked. CheckCheckboxes, run inside LoadData, disables them too whenever smart
            // actions are on and all controls exist.
            if (IsSmartActionsEnabled && !k2txtFrom.IsEmpty)
            {
                k2txtFrom.IsEnabled = false;
                cmdK2txtFrom.IsEnabled = false;
            }
            
            return true;
        }

        /// <summary>
        /// Called when the page should be validated. Inheriting pages should validate their controls here.
        /// </summary>
        /// <returns>False will prevent deactivation of the page.</returns>
        protected override bool OnValidate()
        {
            // ValidateData also saves when the data is valid, so a passing validation writes the
            // message once here and again when OnDeactivate runs.
            bool isValid = ValidateData();
            pageInErrorState = !isValid;
            return isValid;
        }

        /// <summary>
        /// Called when page is deactivated. Inheriting pages should save there data here.
        /// </summary>
        /// <returns>False will prevent deactivation of the page.</returns>
        protected override bool OnDeactivate()
        {
            // Returns true after saving, so this method does not keep the page from deactivating,
            // even after a failed validation.
            SaveData();
            return true;
        }

        /// <summary>
        /// For each text box that still exists, detaches the drop handlers this class added,
        /// disposes the box and nulls the field, so a repeated Dispose skips it. The resource
        /// manager is disposed only when disposing is true, but both references are cleared in
        /// either case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (k2txtFrom != null)
                {
                    k2txtFrom.AddingFieldPart -= new AddingPartHandler(k2txtFrom_AddingFieldPart);
                    k2txtFrom.Dispose();
                    k2txtFrom = null;
                }

                if (k2txtCc != null)
                {
                    k2txtCc.AddingFieldPart -= new AddingPartHandler(this.AddingFieldPart);
                    k2txtCc.Dispose();
                    k2txtCc = null;
                }
                if (k2txtBcc != null)
                {
                    k2txtBcc.AddingFieldPart -= new AddingPartHandler(this.AddingFieldPart);
                    k2txtBcc.Dispose();
                    k2txtBcc = null;
                }

                if (k2txtAttachments != null)
                {
                    k2txtAttachments.FieldPartAdded -= new FieldPartAddedHandler(k2txtAttachments_FieldPartAdded);
                    k2txtAttachments.AddingFieldPart -= new AddingPartHandler(k2txtAttachments_AddingFieldPart);
                    k2txtAttachments.Dispose();
                    k2txtAttachments = null;
                }

                if(_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }
            }

            _resourceManager = null;
            _IWizardHostService = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Expose data object of page as message
        /// </summary>
        public SourceCode.Workflow.Authoring.EventItem EventItem
        {
            get
            {
                // The as-cast yields null when DataObject is not an EventItem.
                return base.DataObject as SourceCode.Workflow.Authoring.EventItem;
            }
        }

        /// <summary>
        /// Get the notification message.
        /// </summary>
        public NotificationMessage NotificationMessage
        {
            get
            {
                // Reads through EventItem each time, so it follows the current data object instead
                // of caching a message.
                return this.EventItem.NotificationMessage;
            }
        }

        /// <summary>
        /// Get and Set the Current WizardHost
        /// </summary>
        public SourceCode.Framework.IWizardHostService WizardHost
        {
            get { return this._IWizardHostService; }
            set { this._IWizardHostService = value; }
        }

        /// <summary>
        /// Gets a reference for the WizardDefinition
        /// </summary>
        public MailWizardDefinition WizardDefinition
        {
            get
            {
                // Reads the definition through a MailEvent cast of the data object, and yields
                // null when the definition is not a MailWizardDefinition.
                return (base.DataObject as MailEvent).WizardDefinition as MailWizardDefinition;
            }
        }

        /// <summary>
        /// Sets the wizard hosting the page.
        /// </summary>
        public SourceCode.Workflow.WizardFramework.PropertyWizard baseWizard
        {
            // Write-only route for assigning the base Wizard from outside the page.
            set { base.Wizard = value; }
        }

        /// <summary>
        /// Get an instance of the Resource Manager.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                // Created on first read from the named resource base and then reused. Dispose
                // nulls it, so a read after Dispose builds a new one.
                if (_resourceManager == null)
                {
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.Notification.Resources.Resource");
                }
                return this._resourceManager;
            }
        }

        /// <summary>
        /// Return the Cultureinfo.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        private void InitializeResources()
        {
            try
            {
                // Applies localized strings to this page's controls. A failure is shown in an
                // error modal and swallowed, so the page continues to load without them.
                ResourceManager.InitializeResources(this);
            }
            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
        }
        #endregion

        #region Private Methods

        private void ConfigureK2TextBoxes()
        {
            // Does nothing when there is no host. Otherwise it gives each box the host's service
            // provider, hooks From, Cc and Bcc to their drop filters, and gives Cc and Bcc
            // semicolon tidying on lost focus and user-to-e-mail rewriting after a part is added.
            // It runs from OnActivate, so these subscriptions are added on each activation.
            if (Wizard.Host != null)
            {
                k2txtFrom.PluginContext = Wizard.Host.ServiceProvider;
                k2txtFrom.AddingFieldPart += new AddingPartHandler(k2txtFrom_AddingFieldPart);

                k2txtCc.PluginContext = Wizard.Host.ServiceProvider;
                k2txtCc.AddingFieldPart += new AddingPartHandler(AddingFieldPart);
                k2txtCc.LostFocus += LostFocus_Handler;
                k2txtCc.FieldPartAdded += new FieldPartAddedHandler(FieldPartAdded);
                k2txtCc.ContextBrowserButton = cmdK2txtCc;

                k2txtBcc.PluginContext = Wizard.Host.ServiceProvider;
                k2txtBcc.AddingFieldPart += new AddingPartHandler(AddingFieldPart);
                k2txtBcc.LostFocus += LostFocus_Handler;
                k2txtBcc.FieldPartAdded += new FieldPartAddedHandler(FieldPartAdded);
                k2txtBcc.ContextBrowserButton = cmdK2txtBcc;

                k2txtSubject.PluginContext = Wizard.Host.ServiceProvider;
                k2txtAttachments.PluginContext = Wizard.Host.ServiceProvider;
            }
        }

        /// <summary>
        /// Looks for the return keyed EMAIL, ignoring case, and reports whether it is selected. The
        /// first matching key decides the result, and a part without such a key gives false. For
        /// example, a selected "Email" return gives true.
        /// </summary>
        private bool IsEmailPropertySelected(UserFieldPart userFieldPart)
        {
            foreach (string key in userFieldPart.Properties.Returns.Keys)
            {
                if (key.ToUpper() == "EMAIL")
                {
                    if (userFieldPart.Properties.Returns[key].IsSelected)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// When a user part lands in Cc or Bcc, swaps it for a SmartObject part that looks up
        /// addresses. A user with Email or FQN selected uses Get_E_mail_For_User. A group with
        /// Email selected uses Get_E_mail_For_Group, and a group with only FQN selected uses the
        /// group-users method. Every role uses the role-users method. Any other selection leaves
        /// the user part as dropped.
        /// </summary>
        private void FieldPartAdded(object sender, K2FieldPart part)
        {
            if (part is UserFieldPart)
            {
                (sender as K2TextBox).FieldPartAdded -= new FieldPartAddedHandler(FieldPartAdded);
                UserFieldPart userFieldPart = (UserFieldPart)part;

                // The handler is detached just above and attached again at the end of this block,
                // so it stays off while the box's field is reassigned during the swap.
                SmartObjectFieldPart smartObjectFieldPart = null;
                // User
                if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
                {
                    if (IsEmailPropertySelected(userFieldPart) || this.IsRootSelected(userFieldPart) )
                    {
                        smartObjectFieldPart = GetFieldPartForEmailForUser(userFieldPart, smartObjectFieldPart);
                        // Each lookup selects its E_mail return so that the inserted part yields
                        // addresses. This needs the SmartObject to expose a return of exactly that
                        // name.
                        smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                    }
                }

                // Group
                if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                {
                    if (IsEmailPropertySelected(userFieldPart))
                    {
                        smartObjectFieldPart = GetFieldPartForEmailForGroup(userFieldPart, smartObjectFieldPart);
                        smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                    }
                    else if (this.IsRootSelected(userFieldPart))
                    {
                        smartObjectFieldPart = GetFieldPartForEmailForGroupUsers(userFieldPart, smartObjectFieldPart);
                        smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                    }
                }

                // Role
                if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Role)
                {
                    smartObjectFieldPart = GetFieldPartForEmailForRoleUsers(userFieldPart, smartObjectFieldPart);
                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                }

                // Removes the dropped part at its index, puts the lookup part in the same place,
                // and assigns the field back so the box shows it. Any exception during this is
                // ignored.
                if (smartObjectFieldPart != null)
                {
                    try
                    {
                        K2TextBox sourceTextbox = ((K2TextBox)sender);
                        int partIndex = sourceTextbox.GetPartIndex(part);
                        K2Field k2Field = sourceTextbox.K2Field;
                        k2Field.Parts.RemoveAt(partIndex);
                        k2Field.Parts.Insert(partIndex, smartObjectFieldPart);
                        sourceTextbox.K2Field = k2Field;
                    }
                    catch
                    {
                        // Do nothing
                    }
                }

                (sender as K2TextBox).FieldPartAdded += new FieldPartAddedHandler(FieldPartAdded);
            }
            
            // Runs for every added part, user or not, so separators are adjusted after each drop.
            FormatK2TextBox(sender);
        }

        /// <summary>
        /// Loads the e-mail lookup SmartObject by a fixed identifier from the SmartObject server
        /// and disposes the server wrapper afterwards. If the server returns no object, null is
        /// returned and passed on to CreateSmartObjectFieldPartFromSmartObject.
        /// </summary>
        private SmartObject GetEmailSmartObject()
        {
            using (SourceCode.Workflow.Common.HostedServers.SmartObjects smartObjects = new SourceCode.Workflow.Common.HostedServers.SmartObjects(DesignHelper.GetSmartObjectServerConnectionString()))
            {
                SmartObject smartObject = smartObjects.GetSmartObject(new Guid("2e15968c-ba36-4262-a5ee-716c7c9c75ed"));

                if (smartObject != null)
                {
                    return smartObject;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the text before the first colon, or an empty string when there is no colon. For
        /// example, "Label:Domain\Group" gives "Label".
        /// </summary>
        private string GetSecurityLabelName(string fqn)
        {
            if (fqn.Contains(":"))
            {
                return fqn.Substring(0, fqn.IndexOf(":"));
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Clears the selection on every return of the user part; a part without returns is left as
        /// it is.
        /// </summary>
        private void ResetUserFieldPart(UserFieldPart userFieldPart)
        {
            if (userFieldPart.Properties.Returns.Keys.Count > 0)
            {
                foreach (string key in userFieldPart.Properties.Returns.Keys)
                {
                    userFieldPart.Properties.Returns[key].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Wraps the SmartObject in a field part and points it at the environment's default
        /// SmartObject server field.
        /// </summary>
        private SmartObjectFieldPart CreateSmartObjectFieldPartFromSmartObject(SmartObject smartObject)
        {
            SmartObjectFieldPart result = new SmartObjectFieldPart(smartObject);
            result.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(SmartObjectField));
            return result;
        }

        /// <summary>
        /// Builds the Get_E_mail_For_Role_Users call. The role part's return selections are cleared
        /// before it is cloned, so the clone put into Role_Name carries no selection. True is
        /// passed as Initialize's third argument here, as in the group-users lookup, while the
        /// single user and group lookups pass false.
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForRoleUsers(UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            SmartObject smartObject = GetEmailSmartObject();
            // Create SmartObjectFieldPart
            smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(smartObject);

            // Get method
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_Role_Users", true);

            // Remove from the UserFieldPart Return properties.
            ResetUserFieldPart(userFieldPart);

            // Set the method inputs. 
            smartObjectFieldPart.Properties.Inputs["Role_Name"].Values[0] =  new K2Field(userFieldPart.Clone<UserFieldPart>());
            
            return smartObjectFieldPart;
        }

        /// <summary>
        /// Builds the Get_E_mail_For_Group_Users call from a clone of the group part reduced to its
        /// FQN return. A second input, User_Provider_Label, receives the label found before the
        /// colon in the part's text.
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForGroupUsers(UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            SmartObject smartObject = GetEmailSmartObject();
            // Create SmartObjectFieldPart
            smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(smartObject);

            // Get method
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_Group_Users", true);

            // Remove from the UserFieldPart Return properties.
            ResetUserFieldPart(userFieldPart);
            // FQN is selected again after the reset, so the clone fed to the method input yields
            // the group's fully qualified name. This needs a return keyed exactly FQN.
            userFieldPart.Properties.Returns["FQN"].IsSelected = true;

            // Set the method inputs.
            smartObjectFieldPart.Properties.Inputs["Group_Fully_Qualified_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());
            // Example: part text "Label:Domain\Sales" gives a User_Provider_Label of "Label",
            // while text without a colon gives an empty value.
            smartObjectFieldPart.Properties.Inputs["User_Provider_Label"].Values[0] = new K2Field(new ValueTypePart(GetSecurityLabelName(userFieldPart.Text)));

            return smartObjectFieldPart;
        }

        /// <summary>
        /// Single-group lookup, reached only when the group's Email return was selected. The clone,
        /// reduced to its FQN return, feeds Group_Fully_Qualified_Name.
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForGroup(UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            SmartObject smartObject = GetEmailSmartObject();
            // Create SmartObjectFieldPart
            smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(smartObject);

            // Get method
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_Group", false);

            // Remove from the UserFieldPart Return properties.
            ResetUserFieldPart(userFieldPart);
            userFieldPart.Properties.Returns["FQN"].IsSelected = true;

            // Set the method inputs.
            smartObjectFieldPart.Properties.Inputs["Group_Fully_Qualified_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>()); 
       
            return smartObjectFieldPart;
        }

        /// <summary>
        /// Single-user lookup, reached when the user part had Email or FQN selected. Either way the
        /// clone is reduced to FQN and feeds User_Fully_Qualified_Name, so an Email selection turns
        /// into a lookup by FQN.
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForUser(UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            SmartObject smartObject = GetEmailSmartObject();
            // Create SmartObjectFieldPart
            smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(smartObject);

            // Get method
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_User", false);

            // Remove from the UserFieldPart Return properties.
            ResetUserFieldPart(userFieldPart);
            userFieldPart.Properties.Returns["FQN"].IsSelected = true;

            // Set the method inputs.
            smartObjectFieldPart.Properties.Inputs["User_Fully_Qualified_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());

            return smartObjectFieldPart;
        }

        /// <summary>
        /// Searches for a selected return keyed FQN, ignoring case. Unlike IsEmailPropertySelected,
        /// it keeps scanning past an unselected match.
        /// </summary>
        private bool IsRootSelected(UserFieldPart userFieldPart)
        {
            foreach (string key in userFieldPart.Properties.Returns.Keys)
            {
                if (key.ToUpper() == "FQN")
                {
                    if (userFieldPart.Properties.Returns[key].IsSelected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Drop filter for From. A value-type user part is made a non-value part and its inner
        /// SmartObject part is narrowed to the Email return; if it has no returns, the drop is
        /// refused. Non-string data fields are refused and everything else is accepted. The flag is
        /// set for every drop that gets past the empty-returns check, including refused data
        /// fields, so k2txtFrom_TextChanged treats the next text change as coming from a drop.
        /// </summary>
        private bool k2txtFrom_AddingFieldPart(object sender, K2FieldPart part)
        {
            if ((part is UserFieldPart) && (part as UserFieldPart).IsValueType)
            {
                (part as UserFieldPart).IsValueType = false;

                if((part as UserFieldPart).SmartObjectFieldPart.Properties.Returns.Keys.Count == 0)
                {
                    return false;
                }

                foreach (string key in (part as UserFieldPart).SmartObjectFieldPart.Properties.Returns.Keys)
                {
                    // Exact, case-sensitive match on the name "Email". Every other return is
                    // deselected, so the part yields a single address.
                    if ((part as UserFieldPart).SmartObjectFieldPart.Properties.Returns[key].Name == "Email")
                    {
                        (part as UserFieldPart).SmartObjectFieldPart.Properties.Returns[key].IsSelected = true;
                    }
                    else
                    {
                        (part as UserFieldPart).SmartObjectFieldPart.Properties.Returns[key].IsSelected = false;
                    }
                }
            }
            
            _fieldPartDropped = true;

            if ((part is DataFieldPart) && ((DataFieldPart)part).Type != DataTypes.String)
            {
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A text change that leaves exactly one part in From while no drop is pending clears the
        /// box, and a change right after a drop only resets the flag. For example, a drop sets the
        /// flag, the change it causes resets it, and a later change with one part empties the
        /// field.
        /// </summary>
        private void k2txtFrom_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (k2txtFrom.FieldPartCount == 1 && !_fieldPartDropped)
            {
                K2Field k2Field = k2txtFrom.K2Field;
                k2Field.Parts.Clear();
                k2txtFrom.K2Field = k2Field;
            }
            else
            {
                _fieldPartDropped = false;
            }
        }


        /// <summary>
        /// Load the settings from the data provider.
        /// </summary>
        /// <returns>Success of the method.</returns>
        private bool LoadData()
        {
            // The two flags are copied onto the check boxes first, because CheckCheckboxes at the
            // end works out enablement from them.
            checkboxMailEventItemHeaderPropertyPage_Notify.IsChecked = EventItem.Notification;
            checkboxMailEventItemHeaderPropertyPage_Customize.IsChecked = EventItem.UseCustomNotification;

            /*
             * Begin From address
             */
            // When no From address is set, fall back to the environment's From address.
            k2txtFrom.K2Field = NotificationMessage.From;

            if (k2txtFrom.IsEmpty)
            {
                // The field name is read through _resourceManager directly, so this line relies on
                // the ResourceManager getter having already run through InitializeResources.
                k2txtFrom.K2Field = DesignHelper.GetFieldFromEnvironment(typeof (SMTPField), _resourceManager.GetString("Environment_From_Address"));
            }
            /*
             * End From address
             */

            k2txtCc.K2Field = NotificationMessage.Cc;
            k2txtBcc.K2Field = NotificationMessage.Bcc;
            k2txtSubject.K2Field = NotificationMessage.Subject;
            this.k2txtAttachments.K2Field = NotificationMessage.Attachments;

            // Applies enablement and the companion page's visibility for the flags just loaded.
            CheckCheckboxes();

            return true;
        }

        /// <summary>
        /// Does nothing unless both check boxes and all five text boxes exist. This covers calls
        /// made while a control is missing, such as after Dispose has nulled the text boxes.
        /// </summary>
        private void CheckCheckboxes()
        {
            if (this.checkboxMailEventItemHeaderPropertyPage_Notify != null && this.checkboxMailEventItemHeaderPropertyPage_Customize != null && this.k2txtFrom != null && this.k2txtCc != null && this.k2txtBcc != null && this.k2txtAttachments != null && this.k2txtSubject != null)
            {
                // There are three states. With Notify and Customize both on, all header fields are
                // enabled and EventNotificationPage463 is shown. With Notify on and Customize off,
                // or with Notify off, that page is hidden, Customize is forced off and the fields
                // and buttons are disabled.
                if (this.checkboxMailEventItemHeaderPropertyPage_Notify.IsChecked.Value)
                {
                    // if notified is checked then you can use the customized.
                    if (this.checkboxMailEventItemHeaderPropertyPage_Customize.IsChecked.Value)
                    {
                        // if customize is checked then enable everything. 
                        foreach (object pageobj in this.Wizard.Pages)
                        {
                            // Only the first EventNotificationPage463 found among the wizard pages
                            // is toggled.
                            if (pageobj is SourceCode.Workflow.Wizards.Notification.EventNotificationPage463)
                            {
                                (pageobj as EventNotificationPage463).Visible = true;
                                break;
                            }
                        }

                        labelMailEventItemHeaderPropertyPage_Customize.Opacity = 1;   
                        ((System.Windows.UIElement) (this.k2txtFrom)).IsEnabled = ((System.Windows.UIElement) (this.k2txtCc)).IsEnabled = ((System.Windows.UIElement) (this.k2txtBcc)).IsEnabled = ((System.Windows.UIElement) (this.k2txtAttachments)).IsEnabled = ((System.Windows.UIElement) (this.k2txtSubject)).IsEnabled = true;
                        this.cmdK2txtFrom.IsEnabled = this.cmdK2txtCc.IsEnabled = this.cmdK2txtBcc.IsEnabled = this.cmdK2txtAttachmentsBrowse.IsEnabled = this.cmdK2txtAttachments.IsEnabled = this.cmdK2txtSubject.IsEnabled = true;
                    }
                    else
                    {
                        foreach (object pageobj in this.Wizard.Pages)
                        {
                            if (pageobj is SourceCode.Workflow.Wizards.Notification.EventNotificationPage463)
                            {
                                (pageobj as EventNotificationPage463).Visible = false;
                                break;
                            }
                        }

                        labelMailEventItemHeaderPropertyPage_Customize.Opacity = .4;
                        // Customize is cleared, so checking Notify later starts with the header
                        // fields disabled until Customize is chosen again.
                        checkboxMailEventItemHeaderPropertyPage_Customize.IsChecked = false;
                        ((System.Windows.UIElement) (this.k2txtFrom)).IsEnabled = ((System.Windows.UIElement) (this.k2txtCc)).IsEnabled = ((System.Windows.UIElement) (this.k2txtBcc)).IsEnabled = ((System.Windows.UIElement) (this.k2txtAttachments)).IsEnabled = ((System.Windows.UIElement) (this.k2txtSubject)).IsEnabled = false;
                        this.cmdK2txtFrom.IsEnabled = this.cmdK2txtCc.IsEnabled = this.cmdK2txtBcc.IsEnabled = this.cmdK2txtAttachmentsBrowse.IsEnabled = this.cmdK2txtAttachments.IsEnabled = this.cmdK2txtSubject.IsEnabled = false;
                    }
                }
                else
                {
                    foreach (object pageobj in this.Wizard.Pages)
                    {
                        if (pageobj is SourceCode.Workflow.Wizards.Notification.EventNotificationPage463)
                        {
                            (pageobj as EventNotificationPage463).Visible = false;
                            break;
                        }
                    }

                    labelMailEventItemHeaderPropertyPage_Customize.Opacity = .4;
                    checkboxMailEventItemHeaderPropertyPage_Customize.IsChecked = false;
                    ((System.Windows.UIElement) (this.k2txtFrom)).IsEnabled = ((System.Windows.UIElement) (this.k2txtCc)).IsEnabled = ((System.Windows.UIElement) (this.k2txtBcc)).IsEnabled = ((System.Windows.UIElement) (this.k2txtAttachments)).IsEnabled = ((System.Windows.UIElement) (this.k2txtSubject)).IsEnabled = false;
                    this.cmdK2txtFrom.IsEnabled = this.cmdK2txtCc.IsEnabled = this.cmdK2txtBcc.IsEnabled = this.cmdK2txtAttachmentsBrowse.IsEnabled = this.cmdK2txtAttachments.IsEnabled = this.cmdK2txtSubject.IsEnabled = false;
                }

                // Customize itself can only be used while Notify is checked. This block also sets
                // the Customize label opacity again, whatever the branch above set.
                if (this.checkboxMailEventItemHeaderPropertyPage_Notify.IsChecked.Value)
                {
                    labelMailEventItemHeaderPropertyPage_Customize.Opacity = 1;
                    checkboxMailEventItemHeaderPropertyPage_Customize.IsEnabled = true;
                }
                else
                {
                    labelMailEventItemHeaderPropertyPage_Customize.Opacity = .4;
                    checkboxMailEventItemHeaderPropertyPage_Customize.IsEnabled = false;
                }

                // Header labels are dimmed to 0.4 unless Customize is checked, which matches the
                // enablement of their boxes.
                if (this.checkboxMailEventItemHeaderPropertyPage_Customize.IsChecked.Value)
                {
                    this.labelMailEventItemHeaderPropertyPage_From.Opacity = this.labelMailEventItemHeaderPropertyPage_Cc.Opacity = this.labelMailEventItemHeaderPropertyPage_Bcc.Opacity = this.labelMailEventItemHeaderPropertyPage_Attachments.Opacity = this.labelMailEventItemHeaderPropertyPage_Subject.Opacity = 1;
                }
                else
                {
                    this.labelMailEventItemHeaderPropertyPage_From.Opacity = this.labelMailEventItemHeaderPropertyPage_Cc.Opacity = this.labelMailEventItemHeaderPropertyPage_Bcc.Opacity = this.labelMailEventItemHeaderPropertyPage_Attachments.Opacity = this.labelMailEventItemHeaderPropertyPage_Subject.Opacity = .4;
                }
                // Applied last, so smart actions lock From and its browse button whatever the
                // check boxes say.
                if (IsSmartActionsEnabled)
                {
                    k2txtFrom.IsEnabled = false;
                    cmdK2txtFrom.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Validate the user entered data.
        /// </summary>
        /// <returns>Success of the method.</returns>
        private bool ValidateData()
        {
            // Checks fields only when Customize is checked. From must hold one address without
            // semicolons and pass StandardValidation.IsEmail, and Cc and Bcc, when not empty, must
            // pass it as well. Each failing box shows its own error, and a valid page is saved at
            // once.
            bool isValid = true;

            try
            {
                if (checkboxMailEventItemHeaderPropertyPage_Customize.IsChecked.Value)
                {
                    //
                    // From
                    // 
                    if (k2txtFrom.IsEmpty  || k2txtFrom.DesignTimeValue.Contains(";"))
                    {
                        ShowK2Error(k2txtFrom, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorFromAddressRequiresOne);
                        isValid = false;
                    }
                    else
                    {
                        if (!StandardValidation.IsEmail(k2txtFrom))
                        {
                            ShowK2Error(k2txtFrom, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorFromAddress);
                            isValid = false;
                        }
                        else
                        {
                            HideK2Error(k2txtFrom);
                        }
                    }

                    // Cc and Bcc errors are hidden first, so a corrected field loses its old
                    // message. From's error is set or hidden in its own branches above.
                    HideK2Error(k2txtCc);
                    HideK2Error(k2txtBcc);
                    // Don't validate the attachment, should not be required
                    if (!k2txtCc.IsEmpty)
                    {
                        if (!StandardValidation.IsEmail(k2txtCc))
                        {
                            ShowK2Error(k2txtCc, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorInvalidCCAddress);
                            isValid = false;
                        }
                    }

                    if (!k2txtBcc.IsEmpty)
                    {
                        if (!StandardValidation.IsEmail(k2txtBcc))
                        {
                            ShowK2Error(k2txtBcc, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorInvalidBCCAddress);
                            isValid = false;
                        }
                    }
                }

                // With Customize off, isValid stays true, so SaveData runs and blanks the header
                // fields.
                if (isValid)
                    {
                        SaveData();
                    }
            }
            catch (Exception ex)
            {
                isValid = false;
                throw ex;
            }

            return isValid;
        }

        /// <summary>
        /// Copies parts into a new string-typed field. A list part is wrapped in a decorator that
        /// flattens it with ";", so a list of three addresses yields one semicolon-joined value,
        /// while other parts are added as they are.
        /// </summary>
        private K2Field BuildRecipientField(K2Field recipientField)
        {
            K2Field addressField = new K2Field();

            foreach (K2FieldPart part in recipientField.Parts)
            {
                if (part.IsList)
                {
                    addressField.Parts.Add(new DecoratorPart(part, DecoratorPartOptions.FlattenList, ";"));
                }
                else
                {
                    addressField.Parts.Add(part);
                }
            }

            addressField.ValueType = typeof(string);
            return addressField;
        }

        /// <summary>
        /// Save the user entered data.
        /// </summary>
        private void SaveData()
        {
            // The check box state is written first, because the branch below reads
            // UseCustomNotification back from EventItem.
            EventItem.Notification = checkboxMailEventItemHeaderPropertyPage_Notify.IsChecked.Value;
            EventItem.UseCustomNotification = checkboxMailEventItemHeaderPropertyPage_Customize.IsChecked.Value;

            if (!EventItem.UseCustomNotification)
            {
                // When not in custom mail mode then blank out all the values entered to prevent this 
                // values from getting stranded.
                k2txtAttachments.K2Field = new K2Field();
                k2txtBcc.K2Field = new K2Field();
                k2txtCc.K2Field = new K2Field();
                k2txtFrom.K2Field = new K2Field();
                k2txtSubject.K2Field = new K2Field();
            }
            else
            {
                // Only Cc and Bcc are rebuilt; From, Subject and Attachments are saved as entered.
                k2txtBcc.K2Field = BuildRecipientField(k2txtBcc.K2Field);
                k2txtCc.K2Field = BuildRecipientField(k2txtCc.K2Field);

            }

            // Writes the box contents, blanked or flattened above, back to the message.
            NotificationMessage.From = k2txtFrom.K2Field;
            NotificationMessage.Cc = k2txtCc.K2Field;
            NotificationMessage.Bcc = k2txtBcc.K2Field;
            NotificationMessage.Subject = k2txtSubject.K2Field;
            NotificationMessage.Attachments = k2txtAttachments.K2Field;
        }

        #endregion

        #region Event Handlers
        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            k2txtFrom.Focus();
        }


        private PersistableContainerObject GetContextualParent(PersistableContainerObject persistableContainerObject)
        {
            if (persistableContainerObject is Escalation)
            {
                return (persistableContainerObject as Escalation).Action as EmailEscalationAction;
            }
            else if (persistableContainerObject is MailEventItem)
            {
                return (persistableContainerObject as MailEvent).EventItem;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// For an escalation input, finds the process through this page's DataObject: an activity,
        /// an event, or an escalation whose parent is an activity or an event; any other object
        /// gives null. A MailEvent input uses its activity's process, and any other input gives
        /// null.
        /// </summary>
        private Process GetContextualProcess(PersistableContainerObject persistableContainerObject)
        {

            if (persistableContainerObject is Escalation)
            {
                if (this.DataObject is Activity)
                {
                    return (this.DataObject as Activity).Process;
                }
                else if (this.DataObject is SourceCode.Workflow.Authoring.Event)
                {
                    return (this.DataObject as SourceCode.Workflow.Authoring.Event).Activity.Process;
                }
                else if (this.DataObject is SourceCode.Workflow.Authoring.Escalation)
                {
                    if ((this.DataObject as SourceCode.Workflow.Authoring.Escalation).Parent is Activity)
                    {
                        return ((this.DataObject as SourceCode.Workflow.Authoring.Escalation).Parent as Activity).Process;
                    }
                    else if ((this.DataObject as SourceCode.Workflow.Authoring.Escalation).Parent is SourceCode.Workflow.Authoring.Event)
                    {
                        return ((this.DataObject as SourceCode.Workflow.Authoring.Escalation).Parent as SourceCode.Workflow.Authoring.Event).Activity.Process;
                    }
                }
                return null;
            }

            else if (persistableContainerObject is MailEvent)
            {
                return (persistableContainerObject as MailEvent).Activity.Process;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Drop filter for Cc and Bcc. User parts pass so that FieldPartAdded can convert them.
        /// SmartObject parts pass only if at least one return is selected, non-string data fields
        /// are refused, and any other part passes.
        /// </summary>
        private bool AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is UserFieldPart)
            {
                return true;
            }

            if (part is SmartObjectFieldPart)
            {
                SmartObjectFieldPart smartObjectFieldPart = part as SmartObjectFieldPart;

                foreach (string key in smartObjectFieldPart.Properties.Returns.Keys)
                {
                    if (smartObjectFieldPart.Properties.Returns[key].IsSelected)
                    {
                        return true;
                    }
                }
                return false;
            }

            if ((part is DataFieldPart) && ((DataFieldPart)part).Type != DataTypes.String)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// When Cc or Bcc loses focus, rewrites plain value parts that hold addresses with spaces
        /// into separate address parts divided by ";" parts. Field events are disabled during the
        /// rewrite, and the result is assigned back at the end only when isValid is still true.
        /// </summary>
        private void LostFocus_Handler(object sender, RoutedEventArgs e)
        {
            K2TextBox sourceTextbox = sender as K2TextBox;
            bool isValid = true;

            // Get inserater
            K2Field k2Field = sourceTextbox.K2Field;
            k2Field.DisableEvents();

            try
            {
                if (k2Field.Parts.Count >= 1)
                {
                    for (int i = 0; i < k2Field.Parts.Count; i++)
                    {
                        // Only value parts containing both a space and "@" are rewritten. Field
                        // parts, and addresses typed without spaces, are left as they are.
                        if ((k2Field.Parts[i] is ValueTypePart) && k2Field.Parts[i].Text.Contains(" ") && k2Field.Parts[i].Text.Contains("@"))
                        {
                            string text = k2Field.Parts[i].Text;

                            if (text == " ")
                            {
                                // Insert ;
                                // Remove Space.
                                k2Field = sourceTextbox.K2Field;
                                k2Field.Parts.Insert(i, new ValueTypePart(";"));
                                k2Field.Parts.RemoveAt(i + 1);

                                sourceTextbox.K2Field = k2Field;

                                isValid = false;
                                break;
                            }

                            bool _beginsWithSpace = false, _endsWithSpace = false;

                            if (text.Substring(0, 1) == " ")
                            {
                                _beginsWithSpace = true;
                            }

                            if (text.Substring(text.Length - 1, 1) == " ")
                            {
                                _endsWithSpace = true;
                            }

                            // Spaces at either end are noted before trimming, so a ";" can be
                            // added on that side afterwards.
                            text = text.Trim();

                            if (text != ";")
                            {
                                if (text.Substring(0, 1) == " ")
                                {
                                    text = text.Substring(1);
                                    k2Field = sourceTextbox.K2Field;
                                    k2Field.Parts[i].Value = "";
                                    k2Field.K2Field.Parts.Insert(i, new ValueTypePart(text));
                                    k2Field.K2Field.Parts.Insert(i, new ValueTypePart(";"));
                                }
                                else if (text == "; ")
                                {
                                    string k = k2Field.Parts[i].Value.ToString();
                                    k2Field.Parts[i].Value = ";";
                                }
                                else if (text.Contains(";"))
                                {
                                    // Already separated by semicolons.
                                }
                                else
                                {
                                    string[] emails = text.Split(' ');
                                    if (i < k2Field.Parts.Count && emails.Length == 1)
                                    {
                                        k2Field.Parts.RemoveAt(i);
                                        k2Field.Parts.Insert(i, new ValueTypePart(emails[0].ToString()));
                                        if (_endsWithSpace)
                                        {
                                            k2Field.Parts.Insert(i + 1, new ValueTypePart(";"));
                                        }
                                        if (_beginsWithSpace)
                                        {
                                            k2Field.Parts.Insert(i, new ValueTypePart(";"));
                                        }
                                    }
                                    else
                                    {

                                        k2Field.Parts.RemoveAt(i);
                                        int count = 0;
                                        for (int m = 0; m < k2Field.Parts.Count; m++)
                                        {
                                            count++;
                                        }
                                        // A ";" is appended before the moved addresses only when
                                        // the field still has at least one part and its last part
                                        // is not already ";".
                                        int lastIndex = k2Field.Parts.Count - 1;
                                        if (lastIndex >= 0)
                                        {
                                            if (k2Field.Parts[lastIndex].Text.ToString() != ";")
                                            {
                                                k2Field.Parts.Insert(lastIndex + 1, new ValueTypePart(";"));
                                                count++;
                                            }
                                        }
                                        for (int j = 0; j < emails.Length; j++)
                                        {
                                            k2Field.Parts.Insert(j + count, new ValueTypePart(emails[j].ToString()));
                                            count++;
                                            if (j != emails.Length - 1)
                                            {
                                                k2Field.Parts.Insert(j + count, new ValueTypePart(";"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (isValid)
                    {
                        sourceTextbox.K2Field = k2Field;
                    }
                }
                // The focus event is marked handled whenever no exception occurs; otherwise the
                // exception's message is shown as an error on the box.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ShowK2Error(sourceTextbox, ex.Message);
            }
        }

        private void FormatK2TextBox(object sender)
        {
            K2TextBox sourceTextbox = sender as K2TextBox;
            // Get inserater
            K2Field k2Field = sourceTextbox.K2Field;

            try
            {
                // Check
                if (sourceTextbox.K2Field.Parts.Count > 1)
                {
                    int lastIndex = sourceTextbox.K2Field.Parts.Count - 1;

                    if (!(sourceTextbox.K2Field.Parts[lastIndex - 1].Text.Contains(";")))
                    {

                        k2Field.Parts.Insert(lastIndex, new ValueTypePart(";"));
                        sourceTextbox.K2Field = k2Field;
                    }
                }

                // loopCount moves forward with i, so it points to the part after i and each part
                // is compared with the one that follows it.
                int loopCount = 0;
                for (int i = 0; i < sourceTextbox.K2Field.Parts.Count; i++)
                {
                    string text = sourceTextbox.K2Field.Parts[i].Text;
                    if (i + 1 < sourceTextbox.K2Field.Parts.Count)
                    {
                        loopCount = loopCount + 1;

                        string nextText = sourceTextbox.K2Field.Parts[loopCount].Text;

                        if (text == nextText)
                        {
                            if (nextText == ";")
                            {
                                k2Field = sourceTextbox.K2Field;
                                K2FieldPart part = k2Field.Parts[loopCount];
                                k2Field.Parts.Remove(part);
                                sourceTextbox.K2Field = k2Field;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowK2Error(sourceTextbox, ex.Message);
            }
        }

        /// <summary>
        /// Builds a default notification body from a template file in the installation directory.
        /// It picks the TEXT or HTML file, and the smart-actions variant when
        /// IsSmartActionsEnabled, then replaces the tokens with workflow-context parts and keeps
        /// the literal text between them. A missing registry key or file throws. An unknown type or
        /// an empty template returns the empty field created at the start.
        /// </summary>
        private SourceCode.Workflow.Authoring.K2Field GetMessageTemplate(string type)
        {
            SourceCode.Workflow.Authoring.K2Field result = new SourceCode.Workflow.Authoring.K2Field(EventItem);
            string sTemplate = String.Empty, sGUID = String.Empty;
            StreamReader srTemplate = null;

            // The installation key is opened read-only under HKLM, and its INSTALLDIR value gives
            // the folder of the template files.
            RegistryKey InstallationRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SourceCode\BELBERA\BELBERA STUDIO");

            try
            {
                switch (type.ToUpper())
                {
                    case "TEXT":
                        if (IsSmartActionsEnabled)
                        {
                            srTemplate = File.OpenText(InstallationRegKey.GetValue("INSTALLDIR").ToString() + @"/Bin/SourceCode.Workflow.Wizards.Notification_TEXT_Template_SmartActions_Enabled");

                        }
                        else
                        {
                            srTemplate = File.OpenText(InstallationRegKey.GetValue("INSTALLDIR").ToString() + @"/Bin/SourceCode.Workflow.Wizards.Notification_TEXT_Template");
                        }
                        sTemplate = srTemplate.ReadToEnd();
                        break;
                    case "HTML":
                        if (IsSmartActionsEnabled)
                        {
                            srTemplate = File.OpenText(InstallationRegKey.GetValue("INSTALLDIR").ToString() + @"/Bin/SourceCode.Workflow.Wizards.Notification_HTML_Template_SmartActions_Enabled");
                        }
                        else
                        {
                            srTemplate = File.OpenText(InstallationRegKey.GetValue("INSTALLDIR").ToString() + @"/Bin/SourceCode.Workflow.Wizards.Notification_HTML_Template");
                        }
                        sTemplate = srTemplate.ReadToEnd();
                        break;
                }
            }
            finally
            {
                 // Closing the reader in finally releases the file even when reading throws.
                 if(srTemplate != null)
                 {
                     srTemplate.Close();
                     srTemplate.Dispose();
                 }
                srTemplate = null;
            }

            if (!string.IsNullOrEmpty(sTemplate))
            {
                // Define the token string constants used in the templates.
                const string ParticpantName = @"[PARTICIPANTNAME]";
                const string TaskItemURL = @"[TASKITEMURL]";
                const string ConfiguredActions = @"[CONFIGUREDACTIONS]";
                const string StandardActions = @"[STANDARDACTIONS]";
                const string SerialNumber = @"[WORKLISTITEM_SERIALNUMBER]";

                // Build a list of the token strings in the order they are supposed to appear
                // in the template.
                List<string> ordered_list = new List<string>();
                ordered_list.Add(ParticpantName);
                ordered_list.Add(TaskItemURL);
                ordered_list.Add(ConfiguredActions);
                ordered_list.Add(StandardActions);
                ordered_list.Add(SerialNumber);

                // Rebuilt the list of tokens in the found order: sorted by where they appear in the
                // template. A token absent from the template has IndexOf -1 and so comes first,
                // where the split below skips it. Example: with [TASKITEMURL] at 50 and
                // [PARTICIPANTNAME] at 120, [TASKITEMURL] comes before [PARTICIPANTNAME].
                List<string> found_order = new List<string>(ordered_list);
                found_order.Sort((a, b) => sTemplate.IndexOf(a).CompareTo(sTemplate.IndexOf(b)));

                Dictionary<string, SourceCode.Workflow.Authoring.K2FieldPart> serial_parts = new Dictionary<string, SourceCode.Workflow.Authoring.K2FieldPart>();
                // The participant token becomes a nested field showing the recipient's display
                // name, with a placeholder text part as its virtualizing part.
                serial_parts.Add(ParticpantName, new SourceCode.Workflow.Authoring.K2Field(new SourceCode.Workflow.Design.WorkflowContextFieldPart(SourceCode.Workflow.Design.WorkflowContextProperty.ActivityInstanceDestUserDisplayName)) { FormattingOptions = "<font:Verdana><size:10>", VirtualizingFieldPart = new SourceCode.Workflow.Design.ValueTypePart("{Recipient DisplayName}") });
                serial_parts.Add(TaskItemURL, new SourceCode.Workflow.Design.WorkflowContextFieldPart(SourceCode.Workflow.Design.WorkflowContextProperty.WorklistItemUrl) { FormattingOptions = "<font:Verdana><size:10>" });

                // [CONFIGUREDACTIONS] and [STANDARDACTIONS] are rendered as lists whose cell format depends on the message type.

                SourceCode.Workflow.Design.DecoratorPartFormatOptions formatOption = type.ToUpper() == "HTML" ? SourceCode.Workflow.Design.DecoratorPartFormatOptions.Html : SourceCode.Workflow.Design.DecoratorPartFormatOptions.PlainText;
                // The inner context part is disposed when this block ends, after the decorator has
                // been built around it; the same holds for the standard actions block below.
                using (SourceCode.Workflow.Design.WorkflowContextFieldPart wcfpConfiguredActions = new SourceCode.Workflow.Design.WorkflowContextFieldPart(SourceCode.Workflow.Design.WorkflowContextProperty.WorklistConfiguredActions))
                {
                    wcfpConfiguredActions.FormattingOptions = "<font:Verdana><size:10>";
                    serial_parts.Add(ConfiguredActions, new SourceCode.Workflow.Design.DecoratorPart(wcfpConfiguredActions)
                    {
                        DecoratorPartOption = SourceCode.Workflow.Design.DecoratorPartOptions.List,
                        DecoratorPartFormatOption = formatOption,
                        DecoratorBullet = "• "
                    });
                }

                using (SourceCode.Workflow.Design.WorkflowContextFieldPart wcfpStandardActions = new SourceCode.Workflow.Design.WorkflowContextFieldPart(SourceCode.Workflow.Design.WorkflowContextProperty.StandardActions))
                {
                    wcfpStandardActions.FormattingOptions = "<font:Verdana><size:10>";
                    serial_parts.Add(StandardActions, new SourceCode.Workflow.Design.DecoratorPart(wcfpStandardActions)
                    {
                        DecoratorPartOption = SourceCode.Workflow.Design.DecoratorPartOptions.List,
                        DecoratorPartFormatOption = formatOption,
                        DecoratorBullet = "• "
                    });
                }

                serial_parts.Add(SerialNumber, new SourceCode.Workflow.Design.WorkflowContextFieldPart(SourceCode.Workflow.Design.WorkflowContextProperty.WorklistItemSerialNumber) { FormattingOptions = "<font:Verdana><size:10>" });

                // Walks the tokens in template order, adding the text since the previous token and
                // then the token's part. For example, "Hi [PARTICIPANTNAME], open [TASKITEMURL]"
                // gives "Hi ", participant, ", open ", URL, and an empty tail. Only the first
                // occurrence of each token is replaced. If no token is found, the whole template
                // becomes one text part.
                int previousPosition = 0;
                int position = 0;
                int i1 = 0;
                foreach (string item in found_order)
                {
                    position = sTemplate.IndexOf(item);
                    if (position > -1)
                    {
                        // Put it into the field
                        result.Parts.Add(sTemplate.Substring(previousPosition, position - previousPosition));
                        result.Parts.Add(serial_parts[item]);
                        previousPosition = position + item.Length;
                    }
                    i1++;
                    if ((i1 == found_order.Count) && (position < sTemplate.Length))
                    {
                        result.Parts.Add(sTemplate.Substring(previousPosition, sTemplate.Length - previousPosition));
                    }
                }
                // For HTML the assembled field is loaded into a temporary Verdana 10 text box,
                // result's parts are cleared, and result becomes that box's HTML field.
                if (type.ToUpper() == "HTML")
                {
                    using (K2TextBox k2txtBodyGeneralConfiguration = new K2TextBox())
                    {
                        k2txtBodyGeneralConfiguration.FontFamily = new FontFamily("Verdana");
                        k2txtBodyGeneralConfiguration.FontSize = double.Parse("10");
                        k2txtBodyGeneralConfiguration.K2Field = result;
                        result.Parts.Clear();
                        result = k2txtBodyGeneralConfiguration.HTML;
                    }
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Both check boxes route checking and unchecking through CheckCheckboxes, so enablement
        /// follows their current state.
        /// </summary>
        private void checkboxMailEventItemHeaderPropertyPage_Notify_Checked(object sender, RoutedEventArgs e)
        {
            CheckCheckboxes();
        }

        private void checkboxMailEventItemHeaderPropertyPage_Notify_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckCheckboxes();
        }

        private void checkboxMailEventItemHeaderPropertyPage_Customize_Checked(object sender, RoutedEventArgs e)
        {
            CheckCheckboxes();

            // Besides refreshing enablement, seeds defaults: an empty subject becomes the event
            // name plus " Notification". For example, an event "Approve" gives "Approve
            // Notification".
            if (k2txtSubject != null)
            {
                if (k2txtSubject.K2Field != null)
                {
                    if (k2txtSubject.K2Field.Parts.Count == 0)
                    {
                        K2Field subject = new K2Field(EventItem);
                        subject.Parts.Add(new ValueTypePart(EventItem.Event.Name + " Notification"));
                        k2txtSubject.K2Field = subject;
                    }
                }
            }

            // An empty body gets the HTML template, or an empty field if building the template
            // throws. Either way the message is marked as HTML e-mail but not as an HTML template.
            if (EventItem.NotificationMessage.Body.Parts.Count == 0)
            {
                // Get the notification template.
                try
                {
                    EventItem.NotificationMessage.Body = GetMessageTemplate("HTML");
                }
                catch
                {
                    EventItem.NotificationMessage.Body = new K2Field();
                }
                EventItem.NotificationMessage.HTMLEmail = true;
                EventItem.NotificationMessage.IsHTMLTemplate = false;
            }
        }

        private void checkboxMailEventItemHeaderPropertyPage_Customize_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckCheckboxes();
        }

        private void cmdK2txtAttachmentsBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the attachment browser through Mail.Common with the attachments box passed
                // by reference. Errors appear in a modal owned by the host window.
                SourceCode.Workflow.Wizards.Mail.Common.BrowseForAttachment(ref k2txtAttachments, true);
            }
            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }  
        }
    }
}
