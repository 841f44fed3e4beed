using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations.Actions;

namespace SourceCode.Workflow.Wizards.Escalations
{
    /// <summary>
    /// Interaction logic for EscalationEmailPage.xaml
    /// </summary>
    public partial class EscalationEmailPage : WizardPage
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EscalationEmailPage"/> class.
        /// </summary>
        /// <param name="escalation">The escalation.</param>
        public EscalationEmailPage(SourceCode.Workflow.Authoring.Escalation escalation)
            : base(escalation)
        {
            InitializeComponent();
            InitializeResources();
            InitializeK2Controls();
            this.PageHelpIndex = "38011";
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// This is the entry point from the Wizard each time this page is about to be displayed.
        /// OnActivate() should return true to display the page or false to force the Wizard to move
        /// to the next page.
        /// </summary>
        /// <returns>True if the page should be displayed.</returns>
        protected override bool OnActivate()
        {
            LoadData();
            return true;
        }

        /// <summary>
        /// This is the entry point from the Wizard each time this page is about to be hidden.
        /// OnDeactivate() should return true to continue or false to force the Wizard to 
        /// remain on the current page.
        /// </summary>
        /// <returns>True if the user is allowed move to the next page.</returns>
        protected override bool OnDeactivate()
        {
            SaveData();
            return true;
        }

        /// <summary>
        /// This is the single entrypoint for the UI to tell the page to validate all of its
        /// controls and report on any failures. If OnValidate() returns false then the Wizard
        /// will remain on the current page and not allow the user to finish.
        /// </summary>
        /// <returns>The result of the validation.</returns>
        protected override bool OnValidate()
        {
            bool blnResult = false;

            if (ValidateData())
                blnResult = true;
            return blnResult;
        }
        #endregion

        #region Private methods

        private void InitializeResources()
        {
            try
            {
                using (ResManager r = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    r.InitializeResources(this);
                }
            }
            catch (Exception ex)
            {
                // A resource failure is shown to the user but the page is still built.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Framework.ModalWindowIconTypes.Error, WizardFramework.Properties.Resources.MessageBoxTitle_General, ex.Message, Framework.ModalWindowButtonTypes.Close);
            }
        }

        #region Events
        /// <summary>
        /// Handles the Checked event of the chkEscalationEMailPage_ToBeEscalated control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void chkEscalationEMailPage_ToBeEscalated_Checked(object sender, RoutedEventArgs e)
        {
            // The manager picker and its user/role list are enabled only when the task is
            // escalated to a manager.
            cbEscEscalationManager.IsEnabled = chkEscalationEMailPage_ToBeEscalated.IsChecked.Value;
            EscalationEmailPage_EscalationManager.IsEnabled = chkEscalationEMailPage_ToBeEscalated.IsChecked.Value;
        }

        /// <summary>
        /// Handles the Checked event of the radEscalationEmailPAge_ManuallySpecified control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radioboxEscolationEmailPage_Manuallyspecified_Checked(object sender, RoutedEventArgs e)
        {
            txtEscEmailSubject.IsEnabled = radEscalationEmailPAge_ManuallySpecified.IsChecked.Value;
            EscalationEmailPage_CustomMessage.IsEnabled = radEscalationEmailPAge_ManuallySpecified.IsChecked.Value;
            btnContext_txtEscEmailSubject.IsEnabled = radEscalationEmailPAge_ManuallySpecified.IsChecked.Value;
            btnContext_txtEscEmailMessage.IsEnabled = radEscalationEmailPAge_ManuallySpecified.IsChecked.Value;

            cbEmailTemplateNameEsc.IsEnabled = radEscalationEmailPage_UseExistingTask.IsChecked.Value;
            btnContext_cbEmailTemplateNameEsc.IsEnabled = radEscalationEmailPage_UseExistingTask.IsChecked.Value;

            // set text zone direction for the text boxes
            if(radEscalationEmailPAge_ManuallySpecified.IsChecked.Value)
                txtEscEmailSubject.TextZoneDirection();
            txtEscEmailMessage.TextZoneDirection();
        }

        /// <summary>
        /// Handles the Checked event of the chkEscalationEMailPage_AddCommentsToTaskBeforeEscalating control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void chkEscalationEMailPage_AddCommentsToTaskBeforeEscalating_Checked(object sender, RoutedEventArgs e)
        {
            grEmailComments.IsEnabled = chkEscalationEMailPage_AddCommentsToTaskBeforeEscalating.IsChecked.Value;
        }

        /// <summary>
        /// Handles the Checked event of the radEscalationEmailPage_UseExistingTask control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radioboxEscalationEMail_UseExisting_Checked(object sender, RoutedEventArgs e)
        {
            cbEmailTemplateNameEsc.IsEnabled = radEscalationEmailPage_UseExistingTask.IsChecked.Value;
            btnContext_cbEmailTemplateNameEsc.IsEnabled = radEscalationEmailPage_UseExistingTask.IsChecked.Value;

            txtEscEmailSubject.IsEnabled = radEscalationEmailPAge_ManuallySpecified.IsChecked.Value;
            EscalationEmailPage_CustomMessage.IsEnabled = radEscalationEmailPAge_ManuallySpecified.IsChecked.Value;
            btnContext_txtEscEmailSubject.IsEnabled = radEscalationEmailPAge_ManuallySpecified.IsChecked.Value;
            btnContext_txtEscEmailMessage.IsEnabled = radEscalationEmailPAge_ManuallySpecified.IsChecked.Value;
        }

        /// <summary>
        /// Handles the Checked event of the chkEscalationEMailPage_AddCommentsToTask control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void chkEscalationEMailPage_AddCommentsToTask_Checked(object sender, RoutedEventArgs e)
        {
            grCommentsToTask.IsEnabled = chkEscalationEMailPage_AddCommentsToTask.IsChecked.Value;
        }

        /// <summary>
        /// Handles the Checked event of the radEscalationEMailPage_AddCommentsIncludeSample control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radioboxEscalationEmailPage_AddCommentsIncludeSample_Checked(object sender, RoutedEventArgs e)
        {
            txtEscEmailCommentsToTask.IsEnabled = radEscalationEMailPage_AddCommentsManuallySpecify.IsChecked.Value;
            EscalationEmailPage_CommentsActivityInstanceDestination.IsEnabled = radEscalationEMailPage_AddCommentsManuallySpecify.IsChecked.Value;
            btnContext_txtEscEmailCommentsToTask.IsEnabled = radEscalationEMailPage_AddCommentsManuallySpecify.IsChecked.Value;

            txtEscEmailComments.IsEnabled = radEscalationEMailPage_AddCommentsAppend.IsChecked.Value;
            EscalationEmailPage_AddCommentsAppend.IsEnabled = radEscalationEMailPage_AddCommentsAppend.IsChecked.Value;
            
            btnContext_txtEscEmailComments.IsEnabled = radEscalationEMailPage_AddCommentsAppend.IsChecked.Value;

            // set text zone direction for the text boxes
            if (radEscalationEMailPage_AddCommentsManuallySpecify.IsChecked.Value)
                txtEscEmailCommentsToTask.TextZoneDirection();
            else
                txtEscEmailComments.TextZoneDirection();
        }
        #endregion Events

        #region Data manipulation

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            if (EscItem.Action != null)
            {
                if (EscItem.Action is EmailMessageAction)
                {
                    EmailMessageAction eAction = (EmailMessageAction)EscItem.Action;

                    #region To Be Escalated
                    this.chkEscalationEMailPage_ToBeEscalated.IsChecked = eAction.ToBeEscalated;
                    chkEscalationEMailPage_ToBeEscalated_Checked(null, null);
                    if (!K2Field.IsNullOrEmpty( eAction.EscalationManager))
                        this.cbEscEscalationManager.K2Field = eAction.EscalationManager;
                    #endregion

                    #region Subject and message
                    // If no subject or message is stored, the fields are cleared so values from an
                    // earlier activation do not linger.
                    if (eAction.HasSpecifiedSubject())
                    {
                        this.txtEscEmailSubject.K2Field = eAction.Subject;
                    }
                    else
                    {
                        txtEscEmailSubject.K2Field = new K2Field(string.Empty);
                    }

                    if (eAction.HasSpecifiedMessage())
                    {
                        this.txtEscEmailMessage.K2Field = eAction.Message;
                    }
                    else
                    {
                        txtEscEmailMessage.K2Field = new K2Field(string.Empty);
                    }

                    // A stored template name means a template was chosen; otherwise the subject
                    // and message are typed in.
                    if (!K2Field.IsNullOrEmpty(eAction.EmailTemplateName))
                    {
                        this.cbEmailTemplateNameEsc.K2Field = eAction.EmailTemplateName;
                        this.radEscalationEmailPage_UseExistingTask.IsChecked = true;
                        // Both handlers are called so every control in both groups matches the
                        // selected radio button.
                        radioboxEscalationEMail_UseExisting_Checked(null, null);
                        radioboxEscolationEmailPage_Manuallyspecified_Checked(null, null);
                    }
                    else
                    {
                        this.cbEmailTemplateNameEsc.K2Field = K2Field.Empty;
                        this.radEscalationEmailPAge_ManuallySpecified.IsChecked = true;
                        radioboxEscalationEMail_UseExisting_Checked(null, null);
                        radioboxEscolationEmailPage_Manuallyspecified_Checked(null, null);
                    }
                    #endregion

                    #region Comments before escalation
                    chkEscalationEMailPage_AddCommentsToTaskBeforeEscalating.IsChecked = eAction.AppendComments;
                    chkEscalationEMailPage_AddCommentsToTaskBeforeEscalating_Checked(null, null);
                    if (eAction.AppendComments)
                    {

                        // No stored comment text means the append option; text present means the
                        // manual option.
                        if (K2Field.IsNullOrEmpty(eAction.AppendCommentsValue))
                        {
                            this.radEscalationEMailPage_AddCommentsAppend.IsChecked = true;
                            this.txtEscEmailComments.K2Field = new K2Field(string.Empty);
                        }
                        else
                        {
                            this.radEscalationEMailPage_AddCommentsManuallySpecify.IsChecked = true;
                            this.txtEscEmailCommentsToTask.K2Field = eAction.AppendComments ? eAction.AppendCommentsValue : new K2Field(string.Empty);
                        }
                        // Run after the radio is set so the matching comment box is enabled.
                        radioboxEscalationEmailPage_AddCommentsIncludeSample_Checked(null, null);
                    }
                    else
                    {
                        txtEscEmailComments.K2Field = new K2Field(string.Empty);
                        txtEscEmailCommentsToTask.K2Field = new K2Field(string.Empty);
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Saves the data.
        /// </summary>
        private void SaveData()
        {
            if (EscItem.Action != null)
            {
                if (EscItem.Action is EmailMessageAction)
                {
                    EmailMessageAction eAction = (EmailMessageAction)EscItem.Action;

                    #region To Be Escalated
                    eAction.ToBeEscalated = chkEscalationEMailPage_ToBeEscalated.IsChecked.Value;
                    if (chkEscalationEMailPage_ToBeEscalated.IsChecked.Value)
                    {
                        eAction.EscalationManager = cbEscEscalationManager.K2Field;
                    }
                    else
                    {
                        // Turning escalation off clears the manager so no stale recipient is kept.
                        eAction.EscalationManager = new K2Field();
                    }
                    #endregion

                    #region Subject, Message
                    // Only one source is kept: a typed subject and message clear the template, and
                    // a template clears both texts.
                    if (this.radEscalationEmailPAge_ManuallySpecified.IsChecked.Value)
                    {
                        eAction.EmailTemplateName = K2Field.Empty;
                        eAction.Subject = this.txtEscEmailSubject.K2Field;
                        eAction.Message = this.txtEscEmailMessage.K2Field;
                    }
                    else
                    {
                        eAction.EmailTemplateName = this.cbEmailTemplateNameEsc.K2Field;
                        eAction.Subject = K2Field.Empty;
                        eAction.Message = K2Field.Empty;
                    }
                    #endregion

                    #region Comments before escalation
                    eAction.AppendComments = chkEscalationEMailPage_AddCommentsToTaskBeforeEscalating.IsChecked.Value;
                    // When comments are off, AppendCommentsValue is left as it was.
                    if (chkEscalationEMailPage_AddCommentsToTaskBeforeEscalating.IsChecked.Value)
                    {
                        if (this.radEscalationEMailPage_AddCommentsManuallySpecify.IsChecked.Value)
                        {
                            eAction.AppendCommentsValue = this.txtEscEmailCommentsToTask.K2Field;
                        }
                        else
                        {
                            // An empty value is what LoadData reads as the append option on the
                            // next load.
                            eAction.AppendCommentsValue = new K2Field();
                        }
                    }
                    #endregion
                }
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Validates the data.
        /// </summary>
        private bool ValidateData()
        {
            bool blnResult = true;
            if (chkEscalationEMailPage_ToBeEscalated.IsChecked.Value)
            {
                // The manager field must not be empty or the page cannot be left.
                if (!K2Field.IsNullOrEmpty(cbEscEscalationManager.K2Field))
                {
                    HideK2Error(cbEscEscalationManager);
                }
                else
                {
                    ShowK2Error(cbEscEscalationManager, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationEmailPage_EscalationManager_K2Error);
                    blnResult = false;
                }
            }
            else
            {
                HideK2Error(cbEscEscalationManager);
                HideK2Error(EscalationEmailPage_EscalationManager);
            }

            return blnResult;
        }
        #endregion Validation

        #region K2 Controls
        /// <summary>
        /// Initializes the K2 controls.
        /// </summary>
        private void InitializeK2Controls()
        {
            this.cbEscEscalationManager.ContextBrowserButton = this.btnContext_cbEscEscalationManager;
            this.txtEscEmailSubject.ContextBrowserButton = this.btnContext_txtEscEmailSubject;
            this.txtEscEmailMessage.ContextBrowserButton = this.btnContext_txtEscEmailMessage;
            this.cbEmailTemplateNameEsc.ContextBrowserButton = this.btnContext_cbEmailTemplateNameEsc;
            this.txtEscEmailComments.ContextBrowserButton = this.btnContext_txtEscEmailComments;
            this.txtEscEmailCommentsToTask.ContextBrowserButton = this.btnContext_txtEscEmailCommentsToTask;

            if (EscItem.Parent is SourceCode.Workflow.Authoring.Event)
            {
                this.cbEscEscalationManager.PluginContext = (SourceCode.Workflow.Authoring.Event)EscItem.Parent;
                this.txtEscEmailSubject.PluginContext = (SourceCode.Workflow.Authoring.Event)EscItem.Parent;
                this.txtEscEmailMessage.PluginContext = (SourceCode.Workflow.Authoring.Event)EscItem.Parent;
                this.cbEmailTemplateNameEsc.PluginContext = (SourceCode.Workflow.Authoring.Event)EscItem.Parent;
                this.txtEscEmailComments.PluginContext = (SourceCode.Workflow.Authoring.Event)EscItem.Parent;
                this.txtEscEmailCommentsToTask.PluginContext = (SourceCode.Workflow.Authoring.Event)EscItem.Parent;
            }
            else
            {
                this.cbEscEscalationManager.PluginContext = EscItem.Parent;
                this.txtEscEmailSubject.PluginContext = EscItem.Parent;
                this.txtEscEmailMessage.PluginContext = EscItem.Parent;
                this.cbEmailTemplateNameEsc.PluginContext = EscItem.Parent;
                this.txtEscEmailComments.PluginContext = EscItem.Parent;
                this.txtEscEmailCommentsToTask.PluginContext = EscItem.Parent;
            }

            // The user/role list uses the same user and role sources as the manager combo so both
            // offer the same choices.
            this.EscalationEmailPage_EscalationManager.Roles = this.cbEscEscalationManager.Roles;
            this.EscalationEmailPage_EscalationManager.Users = this.cbEscEscalationManager.Users;

            // These share context buttons with their text boxes, so one button serves both
            // controls.
            this.EscalationEmailPage_CustomMessage.ContextBrowserButton = this.btnContext_txtEscEmailMessage;
            this.EscalationEmailPage_CustomMessage.Roles = this.txtEscEmailMessage.Roles;
            this.EscalationEmailPage_CustomMessage.Users = this.txtEscEmailMessage.Users;

            this.EscalationEmailPage_AddCommentsAppend.ContextBrowserButton = this.btnContext_txtEscEmailComments;
            this.EscalationEmailPage_AddCommentsAppend.Roles = this.txtEscEmailComments.Roles;
            this.EscalationEmailPage_AddCommentsAppend.Users = this.txtEscEmailComments.Users;

            this.EscalationEmailPage_CommentsActivityInstanceDestination.ContextBrowserButton = this.btnContext_txtEscEmailCommentsToTask;
            this.EscalationEmailPage_CommentsActivityInstanceDestination.Roles = this.txtEscEmailCommentsToTask.Roles;
            this.EscalationEmailPage_CommentsActivityInstanceDestination.Users = this.txtEscEmailCommentsToTask.Users;

            // Drag and drop is turned on for the subject, subject to the filters below.
            this.txtEscEmailSubject.IgnoreDragAndDrop = false;
            // Both handlers are attached; process instance id and activity destination parts are
            // kept out of the subject.
            this.txtEscEmailSubject.AddingFieldPart += (_sender, _part) => { return !(_part is ProcessInstanceIdFieldPart); };
            this.txtEscEmailSubject.AddingFieldPart += (_sender, _part) => { return !(_part is ActivityInstanceDestinationFieldPart); };
        }
        #endregion K2 Controls
        #endregion Private methods

        #region Public Properties
        /// <summary>
        /// Sets the base wizard.
        /// </summary>
        /// <value>The base wizard.</value>
        public PropertyWizard baseWizard
        {
            set { this.Wizard = value; }
        }
        #endregion

        #region Private Properties
        private SourceCode.Workflow.Authoring.Escalation EscItem
        {
            get { return this.DataObject as SourceCode.Workflow.Authoring.Escalation; }
        }
        #endregion
    }
}
