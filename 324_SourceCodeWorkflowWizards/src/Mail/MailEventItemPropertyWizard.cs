namespace SourceCode.Workflow.Wizards.Mail
{
    using SourceCode.Configuration;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.EnvironmentSettings;
    using SourceCode.Workflow.Design.Mail;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.Wizards.AdvancedSettings;
    using System;
    using System.Collections.Generic;

    [ConfigurationName("Mail Event Item Property Wizard")]
    [DisplayName("SourceCode.Workflow.Wizards.Mail.Resources.Resource", "MailEventItemPropertyWizardDisplayName", typeof(MailEventItemPropertyWizard))]
    [Description("SourceCode.Workflow.Wizards.Mail.Resources.Resource", "MailEventItemPropertyWizardDescription", typeof(MailEventItemPropertyWizard))]
    internal class MailEventItemPropertyWizard : PropertyWizard
    {
        private MailEvent _mailEvent;
        private ManageAdvancedSettings _advancedsettings;

        /// <summary>
        /// Gets or sets AdvancedSettings.
        /// </summary>
        public ManageAdvancedSettings AdvancedSettings
        {
            get { return _advancedsettings; }
            set { _advancedsettings = value; }
        }

        public MailEventItemPropertyWizard()
            : base()
        {
            base.Definition = new MailPropertyWizardDefinition();
        }

        /// <summary>
		/// Initializes the object and gives it access to the wizard's services, initial modeless, nonpublic properties, and other dependencies.
		/// </summary>
		/// <param name="e">A "WizardInitializeArgs" object containing dependencies and properties required to initialize a wizard. You can pass this object directly to the "Initialize" method of the base class.</param>
        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);

            // Only a MailEvent parent is kept; with any other parent _mailEvent stays null and the
            // next line throws a NullReferenceException.
            if (e.Parent is MailEvent)
                _mailEvent = (e.Parent as MailEvent);

            // The SMTP server field is handed over keyed by SMTPField, so the advanced page edits
            // the event item's own server field.
            this.AdvancedSettings = new ManageAdvancedSettings(GetAdvancedSettings(_mailEvent.EventItem), this);
            // Initial visibility follows the event item's stored mode; afterwards the
            // WizardModeChanged handler keeps it in step with the wizard mode.
            this.AdvancedSettings.Page.Visible = _mailEvent.EventItem.RunAdvanceMode;

            this.Pages.Add(new WelcomePage(_mailEvent));
            this.Pages.Add(new MailEventItemHeaderPropertyPage(_mailEvent));
            this.Pages.Add(new MailEventItemBodyPropertyPage(_mailEvent));
            this.Pages.Add(new MailEventItemAttachmentPropertyPage(_mailEvent));
            // The advanced page is added last, so hiding it leaves the welcome to attachment
            // sequence unchanged.
            this.Pages.Add(this.AdvancedSettings.Page);
            // Pages[1] is the header page, so the wizard opens past the welcome page; this relies
            // on the order of the Add calls above.
            this.StartupPage = Pages[1] as IWizardPage;

            // Subscribed only after the advanced page exists, because the handler dereferences
            // AdvancedSettings.Page.
            this.WizardModeChanged += new EventHandler(MailEventItemPropertyWizard_WizardModeChanged);
        }

        /// <summary>
        /// Shows the advanced settings page only in advanced mode.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MailEventItemPropertyWizard_WizardModeChanged(object sender, EventArgs e)
        {
            if (WizardMode == WizardModes.Advanced)
                this.AdvancedSettings.Page.Visible = true;
            else
                this.AdvancedSettings.Page.Visible = false;
        }

        /// <summary>
        /// Gets the advanced settings.
        /// </summary>
        /// <param name="maileventitem">The maileventitem.</param>
        public Dictionary<Type, K2Field> GetAdvancedSettings(MailEventItem maileventitem)
        {
            Dictionary<Type, K2Field> advancedSettings = new Dictionary<Type, K2Field>();
            advancedSettings.Add(typeof(SMTPField), maileventitem.SMTPServer);
            return advancedSettings;
        }

        /// <summary>
		/// Performs the actual validation logic of whether a wizard can operate on the Property Set with respect to a given Parent. Do not call this method directly; use the Public "CanConfigureInstance" method instead.
		/// </summary>
		/// <param name="parent">The object that you want to configure with this wizard, usually an "ECI", a "Service Object", or a "Service Object Property".</param>
		/// <returns>True if the wizard can operate on the Property Set with respect to the specified Parent, otherwise false.</returns>
        protected override bool OnCanConfigureInstance(object parent)
        {
            // Any Activity is accepted as a parent, yet Initialize only populates pages when the
            // parent is a MailEvent.
            if (parent is Authoring.Activity)
                return true;
            else
                return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_advancedsettings != null)
                {
                    _advancedsettings = null;
                }
                if (_mailEvent != null)
                {
                    _mailEvent = null;
                }
                // Unsubscribing here keeps a later mode change from reaching this wizard after
                // disposal, when AdvancedSettings is null.
                this.WizardModeChanged -= new EventHandler(MailEventItemPropertyWizard_WizardModeChanged);
            }
            base.Dispose(disposing);
        }
    }
}
