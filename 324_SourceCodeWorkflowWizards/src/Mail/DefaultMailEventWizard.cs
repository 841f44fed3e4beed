/*
 * Adds a mail event to a workflow and builds the wizard pages that edit it. Each of the four
 * initialize overrides calls its base method and then InitializeWizard. Depending on Status,
 * InitializeWizard either creates a new MailEvent and inserts it into the parent's event activity,
 * or reuses the parent when the parent is a MailEvent. It then adds the welcome, header, body,
 * attachment, advanced-settings and success pages. The shared fields _mailEvent and
 * _manageAdvancedSettings are read later by OnFinish, which writes the SMTP field back and blocks
 * finishing when an error page exists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Drawing;

using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.Mail
{
    [ConfigurationNameAttribute("Mail Event Wizard")]
    [DisplayNameAttribute("SourceCode.Workflow.Wizards.Mail.Resources.Resource", "MailEventWizardDisplayName", typeof(DefaultMailEventWizard))]
    [DescriptionAttribute("SourceCode.Workflow.Wizards.Mail.Resources.Resource", "MailEventWizardDescription", typeof(DefaultMailEventWizard))]
    [ToolboxBitmap(typeof(DefaultMailEventWizard), "Resources.MailEvent.ico")]
    internal class DefaultMailEventWizard : Wizard
    {
        #region Members

        /// <summary>
        /// Set only by InitializeWizard; stays null in the Delayed and Executed cases when the
        /// parent is not a MailEvent.
        /// </summary>
        MailEvent _mailEvent;
        /// <summary>
        /// Created only when InitializeWizard goes on to build pages, so it is unset after the
        /// NewDelayed path.
        /// </summary>
        ManageAdvancedSettings _manageAdvancedSettings;

        #endregion Members

        #region Constructor

        public DefaultMailEventWizard()
        {
            this.Definition = new MailWizardDefinition();
        }

        #endregion Constructor

        #region Properties
        /// <summary>
        /// The "as" cast yields null when no page of this type is stored under that key.
        /// </summary>
        public MailEventItemAttachmentPropertyPage MailAttachmentPage
        {
            get { return this.Pages["pageAttachments"] as MailEventItemAttachmentPropertyPage; }
        }
        /// <summary>
        /// Assigned in Execute and handed to the header page on every navigation; null before
        /// Execute runs.
        /// </summary>
        public IWizardHostService WizardHost { get; set; }
        #endregion

        #region InitializeForNewExecution

        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);

            InitializeWizard(e);

            // Assigned after InitializeWizard, so the page-visibility decision made inside it saw
            // the event's earlier Version.
            _mailEvent.EventItem.Version = 2;
        }

        #endregion InitializeForNewExecution

        #region InitializeForNewDelayedExecution

        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);

            InitializeWizard(e);

            // In the NewDelayed case InitializeWizard returned before adding pages, so this only
            // marks the new event's version.
            _mailEvent.EventItem.Version = 2;
        }

        #endregion InitializeForNewDelayedExecution

        #region InitializeForDelayedExecution

        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);

            InitializeWizard(e);
        }

        #endregion InitializeForDelayedExecution

        #region InitializeForReExecution

        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);

            InitializeWizard(e);
        }

        #endregion InitializeForReExecution

        #region OnCanConfigureInstance

        /// <summary>
        /// Only Activity or Process parents are accepted; any other object, including null, gives
        /// false.
        /// </summary>
        protected override bool OnCanConfigureInstance(object parent)
        {
            if (parent is Activity || parent is Process)
            {
                return true;
            }

            return false;
        }

        #endregion OnCanConfigureInstance

        #region OnFinish

        protected override bool OnFinish(IWizardHostService host)
        {
            bool Result = base.OnFinish(host);
            WizardPage ErrorPage = WizardHelper.GetErrorPage(Host, Pages);
            // Runs before the error check, so the event item receives the SMTP field even when
            // finishing is then refused.
            _mailEvent.EventItem.SMTPServer = _manageAdvancedSettings.Page.RequiredSettings[typeof(SMTPField)].Clone<K2Field>();


            // A page with an error takes precedence: the wizard moves to it and the base result is
            // overridden with false.
            if (ErrorPage != null)
            {
                if (host.CurrentWizard.CurrentPage != ErrorPage)
                {
                    host.CurrentWizard.CurrentPage = ErrorPage;
                }


                if (ErrorPage is SourceCode.Workflow.Wizards.AdvancedSettings.AdvancedSettingsPage)
                {
                    // Marks the advanced settings page again, matching the tag it received when it
                    // was created.
                    ErrorPage.Tag = "Required";
                }

                // Goes through this class's override, so the header page gets the host before
                // navigation.
                this.OnNavigateToPage(ErrorPage as SourceCode.Workflow.WizardFramework.WizardPage, SourceCode.Workflow.WizardFramework.Direction.Forward);

                Result = false;
            }
            return Result;
        }

        #endregion OnFinish

        #region Execute

        public override void Execute(IWizardHostService host)
        {
            base.Execute(host);
            this.WizardHost = host;
        }

        #endregion Execute

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region OnNavigateToPage

        protected override bool OnNavigateToPage(SourceCode.Workflow.WizardFramework.WizardPage destinationPage, SourceCode.Workflow.WizardFramework.Direction direction)
        {
            // Runs on every page change so the header page always holds the host stored by
            // Execute.
            MailEventItemHeaderPropertyPage HeaderPage = this.Pages["pageHeader"] as MailEventItemHeaderPropertyPage;
            HeaderPage.WizardHost = WizardHost;
            return base.OnNavigateToPage(destinationPage, direction);
        }

        #endregion OnNavigateToPage

        #region Helper Methods
        #region Initialize Wizard

        void InitializeWizard(WizardInitializeArgs e)
        {
            // New and NewDelayed create and insert a fresh event; Delayed and Executed edit the
            // existing one.
            switch (this.Status)
            {
                case WizardStatus.New:
                    _mailEvent = new MailEvent();

                    _mailEvent.WizardDefinition = this.Definition;

                    // The event is placed at e.InsertIndex in the activity derived from e.Parent.
                    WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, _mailEvent);
                    break;

                case WizardStatus.Delayed:
                case WizardStatus.Executed:
                    if (e.Parent is MailEvent)
                    {
                        _mailEvent = e.Parent as MailEvent;
                    }
                    break;

                case WizardStatus.NewDelayed:
                    _mailEvent = new MailEvent();

                    _mailEvent.WizardDefinition = this.Definition;
                    WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, _mailEvent);
                    // Returns rather than breaks, so no pages or mode handler are set up in this
                    // case.
                    return;
            }

            this.Pages.Add(new WelcomePage(_mailEvent));
            this.Pages.Add(new MailEventItemHeaderPropertyPage(_mailEvent));

            this.Pages.Add(new MailEventItemBodyPropertyPage(_mailEvent));

            this.Pages.Add(new MailEventItemAttachmentPropertyPage(_mailEvent));

            // Advanced Setting page creation
            _manageAdvancedSettings = new ManageAdvancedSettings(GetAdvancedSettings(_mailEvent.EventItem), this);
            _manageAdvancedSettings.Page.Tag = "Required";

            // Data is loaded up front only outside Advanced mode.
            if (WizardMode != WizardModes.Advanced)
                _manageAdvancedSettings.Page.LoadData();

            this.Pages.Add(_manageAdvancedSettings.Page);


            this.Pages.Add(new SuccessfulPage(_mailEvent));
            // Initial visibility follows the item's RunAdvanceMode flag, not the current wizard
            // mode.
            this.SetAdvancedModePagesVisibility(_mailEvent.EventItem.RunAdvanceMode);

            // Later mode switches reapply visibility through the handler below.
            this.WizardModeChanged += DefaultMailEventWizard_WizardModeChanged;
        }

        #endregion

        #region DefaultMailEventWizard_WizardModeChanged

        void DefaultMailEventWizard_WizardModeChanged(object sender, EventArgs e)
        {
            if (WizardMode == WizardModes.Advanced)
            {
                this.SetAdvancedModePagesVisibility(true);
            }
            else
            {
                this.SetAdvancedModePagesVisibility(false);
            }
        }
        #endregion DefaultMailEventWizard_WizardModeChanged

        /// <summary>
        /// Holds one entry keyed by typeof(SMTPField); OnFinish reads the same key back from the
        /// page's RequiredSettings.
        /// </summary>
        public Dictionary<Type, K2Field> GetAdvancedSettings(MailEventItem maileventitem)
        {
            Dictionary<Type, K2Field> _advancedSettings = new Dictionary<Type, K2Field>();
            _advancedSettings.Add(typeof(SMTPField), maileventitem.SMTPServer);
            return _advancedSettings;

        }

        #region Show/Hide Advanced Mode PropertyPages

        /// <summary>
        /// Controls visibility of Advanced mode propertypages
        /// </summary>
        public void SetAdvancedModePagesVisibility(bool visible)
        {
            // From Version 2 on, the advanced page stays hidden whatever is passed. For example,
            // Version 2 with visible true hides the advanced page but shows attachments, while
            // Version 1 with visible false hides both.
            if (this._mailEvent.EventItem.Version >= 2)
                _manageAdvancedSettings.Page.Visible = false;
            else
                _manageAdvancedSettings.Page.Visible = visible;

            this.MailAttachmentPage.Visible = visible;
        }

        #endregion

        #endregion
    }
}
