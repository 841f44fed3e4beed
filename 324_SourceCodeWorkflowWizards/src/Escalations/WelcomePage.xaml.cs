/*
 * Builds the escalation wizard's first page, which lets the user switch between normal and
 * advanced wizard modes for email escalation actions. LoadData copies RunAdvanceMode into the
 * checkbox. It locks the checkbox to advanced when the attachments cannot be shown in the simple
 * view, then applies the mode. Turning on advanced mode, whether on load or through the checkbox,
 * first runs EnsureAdvancedMode, which splits a single combined attachment into one attachment per
 * content part. Save writes the checkbox state back to the action on both deactivate and validate.
 * Any other action type only gets its wizard mode applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using wf_common = SourceCode.Workflow.WizardFramework.Controls.CommonMethods;
using wf_resource = SourceCode.Workflow.Wizards;
using wf_escalation = SourceCode.Workflow.Authoring;
using wf_esc_design = SourceCode.Workflow.Design.Escalations;
using wf_esc_action = SourceCode.Workflow.Design.Escalations.Action;
using wf_mail_design = SourceCode.Workflow.Design.Mail;
using wf_design = SourceCode.Workflow.Design;
using wf_functions_design = SourceCode.Workflow.Functions.Design;

namespace SourceCode.Workflow.Wizards.Escalations
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        #region Constructors

        public WelcomePage(wf_escalation.Escalation escalation)
            : base(escalation)
        {
            InitializeComponent();

            InitializeResources();

            PageHelpIndex = "38008";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read from the escalation passed to the constructor. The page only acts on it when it is
        /// an EmailEscalationAction.
        /// </summary>
        public wf_escalation.EscalationAction EscalationAction
        {
            get
            {
                return (this.DataObject as wf_escalation.Escalation).Action;
            }
        }

        /// <summary>
        /// Holds the AdvancedMode flag that SetWizardMode keeps in step with the wizard's mode.
        /// </summary>
        public wf_esc_design.EscalationPropertyWizardDefinition WizardDefinition
        {
            get { return this.Wizard.Definition as wf_esc_design.EscalationPropertyWizardDefinition; }
        }

        public WizardFramework.PropertyWizard baseWizard
        {
            set { Wizard = value; }
        }
        #endregion

        #region Methods

        #region Overrides

        protected override bool OnActivate()
        {
            LoadData();

            return true;
        }

        protected override bool OnDeactivate()
        {
            // The checkbox state is saved whenever the user leaves the page, not only on
            // validation, so moving back and forth keeps it.
            Save();

            return true;
        }

        protected override bool OnValidate()
        {
            Save();

            return true;
        }

        private void InitializeResources()
        {
            try
            {
                using (ResManager rm =
                        new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    rm.InitializeResources(this);
                    this.Background = new ImageBrush(wf_common.CreateBitmapFromSource(wf_resource.Resources.EscalationWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle,
                    Framework.ModalWindowIconTypes.Error,
                    wf_resource.Resources.MessageBoxTitle_General,
                    ex.Message.ToString(),
                    Framework.ModalWindowButtonTypes.Ok);
            }
        }

        private void LoadData()
        {
            if (this.EscalationAction is wf_esc_action.EmailEscalationAction)
            {
                wf_esc_action.EmailEscalationAction tempEmailAction = (this.EscalationAction as wf_esc_action.EmailEscalationAction);

                chkAdvancedMode.IsChecked = tempEmailAction.RunAdvanceMode;

                // An attachment is complex when it is the only one, its file name is not the fixed
                // identifier string, and it is not marked single-line. More than one attachment
                // also counts as complex.
                var containsComplexAttachment = false;
                // determine there is any additional references
                if (tempEmailAction.Attachments.Count == 1)
                {
                    wf_mail_design.MailAttachmentItem attach = (tempEmailAction.Attachments[0] as wf_mail_design.MailAttachmentItem);
                    if (attach.FileName.Text != "{B5EEFC50-FDC9-4AE5-BDA8-4535A414887A}" && !attach.IsSingleLineAttachments)
                    {
                        containsComplexAttachment = true;
                    }
                }

                // if there is any complex attach ment lock to the advance view
                if (tempEmailAction.Attachments.Count > 1 || containsComplexAttachment)
                {
                    // The simple view cannot show these attachments, so the checkbox is forced on
                    // and disabled. For example, two attachments, or one named file that is not
                    // single-line, lock the page into advanced mode. Zero attachments leave the
                    // checkbox enabled.
                    chkAdvancedMode.IsEnabled = false;
                    chkAdvancedMode.IsChecked = true;
                }
                else
                {
                    chkAdvancedMode.IsEnabled = true;
                }
            }

            // This runs for every action type, so the wizard mode always follows the checkbox
            // after loading.
            SetWizardMode();
        }

        private void Save()
        {
            if (this.EscalationAction is wf_esc_action.EmailEscalationAction)
            { 
                (this.EscalationAction as wf_esc_action.EmailEscalationAction).RunAdvanceMode = chkAdvancedMode.IsChecked.Value;
            }
        }

        private void SetWizardMode()
        {
            // Without an attached wizard the mode cannot be switched, so nothing happens. The
            // checkbox state is still written later by Save.
            if (this.Wizard != null)
            {
                bool isAdvanced = chkAdvancedMode.IsChecked.Value;
                if (isAdvanced)
                {
                    // The attachments are split before the wizard enters advanced mode, so the
                    // advanced pages see one item per part.
                    EnsureAdvancedMode();
                    this.Wizard.SetWizardMode(Framework.WizardModes.Advanced);
                    this.WizardDefinition.AdvancedMode = true;
                }
                else
                {
                    this.Wizard.SetWizardMode(Framework.WizardModes.Normal);
                    this.WizardDefinition.AdvancedMode = false;
                }
            }
        }

        /// <summary>
        /// Acts only when there is exactly one attachment and it is either the fixed identifier
        /// string or marked single-line. That attachment is removed and rebuilt as one attachment
        /// per part of its Content. If Content is null or has no parts, the list is left empty.
        /// </summary>
        public void EnsureAdvancedMode()
        {
            if (this.EscalationAction is wf_esc_action.EmailEscalationAction)
            {
                wf_esc_action.EmailEscalationAction tempEmailAction = (this.EscalationAction as wf_esc_action.EmailEscalationAction);
                if (tempEmailAction != null && tempEmailAction.Attachments.Count == 1)
                {
                    if (tempEmailAction.Attachments[0].FileName.Text == "{B5EEFC50-FDC9-4AE5-BDA8-4535A414887A}" // Its all
                        || tempEmailAction.Attachments[0].IsSingleLineAttachments)                               // single-line
                    {
                        // The attachment is held in temp before Clear so its content can still be
                        // read while new items are added.
                        wf_mail_design.MailAttachmentItem temp = tempEmailAction.Attachments[0];
                        tempEmailAction.Attachments.Clear();
                        // get the attach
                        if (temp.Content != null && temp.Content.Parts.Count > 0)
                        {
                            // The counter numbers only the attachments that receive a generic
                            // name. It advances only when "Attachment n" is used.
                            int i = 1;
                            // loop the parts and add on each one
                            foreach (wf_escalation.K2FieldPart part in temp.Content.Parts)
                            {
                                // A function part becomes its own attachment wrapping that
                                // function. Any other part gets an attachment whose content comes
                                // from temp.Content.Clone, named with the next generic number.
                                if (part is wf_functions_design.FunctionFieldPart)
                                {
                                    wf_functions_design.FunctionFieldPart function = (part as wf_functions_design.FunctionFieldPart);

                                    var attachment = new wf_mail_design.MailAttachmentItem();
                                    attachment.Content = new wf_escalation.K2Field(function);
                                    // check for filename
                                    if (!string.IsNullOrEmpty(function.DesignTimeValue))
                                    {
                                        // The real file name is taken from the function's first
                                        // input only when all of these hold: the function has a
                                        // design-time value, it has more than one input, the first
                                        // input is named as a file-from-location or
                                        // file-from-content file name, and that input has a
                                        // design-time value. For example, parts [function naming
                                        // "report.pdf", plain field, function with no value]
                                        // produce "report.pdf", "Attachment 1", "Attachment 2".
                                        if (function.Inputs.Count > 1 &&
                                            (function.Inputs[0].Name == wf_resource.Mail.Resources.Resource.GetFileFromLocationFileName
                                                || function.Inputs[0].Name == wf_resource.Mail.Resources.Resource.GetFileFromContentFilename) &&
                                                function.Inputs[0].Value != null &&
                                                !string.IsNullOrEmpty(function.Inputs[0].Value.DesignTimeValue))
                                        {
                                            attachment.FileName = new wf_escalation.K2Field(new wf_design.ValueTypePart(function.Inputs[0].Value.DesignTimeValue));
                                        }
                                        else
                                        {
                                            attachment.FileName = new wf_escalation.K2Field(new wf_design.ValueTypePart("Attachment " + i));
                                            i++;
                                        }
                                    }
                                    else
                                    {
                                        attachment.FileName = new wf_escalation.K2Field(new wf_design.ValueTypePart("Attachment " + i));
                                        i++;
                                    }


                                    attachment.IsInlineFunction = true; // short hand for complex attach ment
                                    attachment.IsSingleLineAttachments = true;
                                    tempEmailAction.Attachments.Add(attachment);
                                }
                                else
                                {
                                    // Normal field
                                    var attachment = new wf_mail_design.MailAttachmentItem();
                                    attachment.Content = temp.Content.Clone<wf_escalation.K2Field>();
                                    attachment.FileName = new wf_escalation.K2Field(new wf_design.ValueTypePart("Attachment " + i));
                                    i++;
                                    attachment.IsInlineFunction = true;
                                    attachment.IsSingleLineAttachments = true;
                                    tempEmailAction.Attachments.Add(attachment);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The mode changes as soon as the box is toggled. RunAdvanceMode on the action is written
        /// only later, by Save.
        /// </summary>
        private void chkAdvancedMode_CheckChanged(object sender, RoutedEventArgs e)
        {
            this.SetWizardMode();
        }

        #endregion
        #endregion
    }
}
