/*
 * Configures the InfoPath settings of a workflow process and can chain an InfoPath client event
 * wizard after it. Each of the four Initialize overrides calls MainInitialization. That method
 * resolves the process from the parent, loads or creates the process settings, shares one
 * credential cache with the form templates and pages, and builds the welcome, settings and summary
 * pages. OnFinish takes the server fields from the advanced settings page and flags the start
 * template for update. It then either queues a client event wizard or removes the client event
 * this wizard was started from, and enables or disables the host's client event wizard to match.
 * OnCancel deletes form templates through the same helper OnFinish uses.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.Design.InfoPath;
using System.Net;

namespace SourceCode.Workflow.Wizards.InfoPath
{
    /// <summary>
    /// An InfoPath process wizard which provide the means to configure workflow properties
    /// </summary>
    [
    ConfigurationName("InfoPath Process Wizard"),
    DisplayName("SourceCode.Workflow.Wizards.InfoPath.Resources.Resource", "InfoPathProcessWizardDisplayName", typeof(InfoPathProcessWizard)),
    Description("SourceCode.Workflow.Wizards.InfoPath.Resources.Resource", "InfoPathProcessWizardDescription", typeof(InfoPathProcessWizard)),
    ToolboxBitmap(typeof(InfoPathProcessWizard), "Resources.infopath_process_wizard.ico")
    ]
    public class InfoPathProcessWizard : Wizard
    {
        #region Fields

        /// <summary>
        /// Recorded before InitializeProcessSettings runs, so it reflects whether the process
        /// already had InfoPath settings.
        /// </summary>
        private bool _hasIpProcessSettings;
        private InfoPathProcessPropertyWizardDefinition _ipProcessSettings;
        private Process _process;
        private CredentialCache _credentials;
        private WelcomePage _welcomePage;
        private SummaryPage _summaryPage;
        private AdvancedSettingsPage _advSettingsPage;
        /// <summary>
        /// A comma-separated list of wizard names that block this wizard; it holds one name, so
        /// splitting it yields one entry.
        /// </summary>
        private const string _processWizardsDenied = "Forms Process Property Wizard";

        private bool _hasBeenCalledFromClientEventWizard = false;
        private Event _clientEventCalledFrom = null;
        /// <summary>
        /// Filled lazily from _processWizardsDenied on the first call to OnCanConfigureInstance.
        /// </summary>
        private List<string> wizardsDenied = new List<string>();
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoPathProcessWizard"/> class.
        /// </summary>
        public InfoPathProcessWizard()
            : base()
        {
            this.Definition = new InfoPathProcessWizardDefinition();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Has been called from client event wizard which influences whether a client event wizard should be shown after this wizard or not.
        /// </summary>
        /// <value><c>true</c> if [it has been called from client event wizard]; otherwise, <c>false</c>.</value>
        public bool HasBeenCalledFromClientEventWizard
        {
            // Read by AddPages and by Execute to seed the summary page's client event option, and
            // by OnFinish to choose between adding a client event wizard and removing the
            // originating event.
            set { _hasBeenCalledFromClientEventWizard = value; }
        }

        /// <summary>
        /// Gets or sets the client event from which this wizard was called.
        /// </summary>
        /// <value>The client event called from.</value>
        public Event ClientEventCalledFrom
        {
            get
            {
                return _clientEventCalledFrom;
            }
            set
            {
                _clientEventCalledFrom = value;
            }
        }

        private bool HasStartFormTemplate
        {
            get
            {
                // The short-circuit order stops StartFormTemplate from being read when the
                // settings are null, and stops IsValid from being called on a null template.
                return (_ipProcessSettings != null) &&
                        (_ipProcessSettings.StartFormTemplate != null) &&
                        (_ipProcessSettings.StartFormTemplate.IsValid());
            }
        }

        #endregion Properties

        #region Event Handlers

        private void InfoPathWizard_WizardModeChanged(object sender, EventArgs e)
        {
            Common.ToggleInfoPathProcessSettingsAdvancedPages(this);
        }

        #endregion Event Handlers

        #region Wizard Methods

        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);

            MainInitialization(e, base.Status);
        }

        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);

            MainInitialization(e, base.Status);
        }

        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);

            MainInitialization(e, base.Status);
        }

        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);

            MainInitialization(e, base.Status);
        }

        /// <summary>
        /// Only a Process or Activity parent is checked; any other parent, or one that yields no
        /// process, allows configuration.
        /// </summary>
        protected override bool OnCanConfigureInstance(Object parent)
        {
            Process process = null;
            if (parent is Process)
            {
                process = parent as Process;
            }

            if (parent is Activity)
            {
                process = (parent as Activity).Process;
            }

            if (process != null)
            {
                if (wizardsDenied.Count.Equals(0))
                {
                    wizardsDenied.AddRange(_processWizardsDenied.Split(','));
                }
                // Returns false when the process already has a registered item from a denied
                // wizard, which tells the framework this wizard cannot configure the instance.
                if (WizardHelper.RegisteredItemExists(process, wizardsDenied))
                {
                    return false;
                }
            }
            return true;
        }

        public override void Execute(IWizardHostService host)
        {
            try
            {
                base.Execute(host);

                /* 
                 * Condition is put here because when the wizard is initialized for no field config 
                 * we need to do the check and it should not be taken from any saved process property wizards.
                 */
                _summaryPage.ConfigureClientEvent = _hasBeenCalledFromClientEventWizard;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        protected override bool OnFinish(IWizardHostService host)
        {
            try
            {
                bool success = base.OnFinish(host);

                if (!success)
                {
                    return false;
                }

                // Any page still in error aborts the finish by throwing into the catch below,
                // which shows the resource message and returns false.
                bool wizardSucceeded = Common.HasValidPages(this.Host);

                if (!wizardSucceeded)
                {
                    throw new Exception(Resources.Resource.errorWizardPagesContainErrors);
                }

                // The server and web service fields are taken from the advanced page's
                // RequiredSettings, keyed by field type.
                _ipProcessSettings.K2Server = _advSettingsPage.RequiredSettings[typeof(WorkflowServerField)].Clone<K2Field>();
                _ipProcessSettings.InfoPathWebServiceSiteUrl = _advSettingsPage.RequiredSettings[typeof(WebServiceField)].Clone<K2Field>();

                // Works with ResetAllItemsMustUpdate in MainInitialization: after that reset, the
                // start template is flagged here when it is valid.
                SetMustUpdate();

                Common.K2EnableFormTemplates(_ipProcessSettings.FormTemplates);

                Common.DeleteFormTemplates(_ipProcessSettings.FormTemplates);

                // Example: if this wizard was started from a client event wizard and the summary
                // option is left on, no new wizard is added and the host waits for all wizards. If
                // the option is cleared, the originating event and its activity are removed and
                // the host exits when any wizard cancels.
                if (_summaryPage.ConfigureClientEvent)
                {
                    if (_hasBeenCalledFromClientEventWizard == false)
                    {
                        // The client event wizard is created by name through the configuration
                        // manager, initialized on the process, and added to the host.
                        InfoPathClientEventWizard wizard = ConfigurationManager.Wizards["InfoPath Client Event Wizard"].CreateInstance() as InfoPathClientEventWizard;

                        wizard.Initialize(new WizardInitializeArgs(_process, false));

                        this.Host.AddWizard(wizard, _process);
                    }

                    this.Host.FinishButtonBehaviour = WizardHostFinishBehaviour.ExitWhenAllWizardsComplete;
                }
                else
                {
                    if (_hasBeenCalledFromClientEventWizard)
                    {
                        if (_clientEventCalledFrom == null)
                        {
                            // The removal below needs the originating event, so setting the flag
                            // without ClientEventCalledFrom is treated as an error.
                            throw new InvalidOperationException("There is no client event called from to delete when HasBeenCalledFromClientEvent has been set");
                        }

                        RemoveClientEventCalledFrom();

                        this.Host.FinishButtonBehaviour = WizardHostFinishBehaviour.ExitWhenAnyWizardCancels;
                    }
                }

                IList<IPropertyWizard> wizards = this.Host.GetWizards();

                // With exactly two wizards, the second one is handled directly. If it is a client
                // event wizard, it is disabled only when this wizard came from a client event
                // wizard and the user declined client event configuration; any other second wizard
                // is enabled.
                if (wizards.Count == 2)
                {
                    if (wizards[1] is InfoPathClientEventWizard)
                    {
                        if (_hasBeenCalledFromClientEventWizard && _summaryPage.ConfigureClientEvent == false)
                        {
                            wizards[1].Enabled = false;
                        }
                        else
                        {
                            wizards[1].Enabled = true;
                        }
                    }
                    else
                    {
                        wizards[1].Enabled = true;
                    }
                }
                else
                {
                    // Otherwise the first client event wizard found gets the same rule, and the
                    // other wizards are left unchanged.
                    foreach (IPropertyWizard wizard in this.Host.GetWizards())
                    {
                        if (wizard is InfoPathClientEventWizard)
                        {
                            if (_hasBeenCalledFromClientEventWizard && _summaryPage.ConfigureClientEvent == false)
                            {
                                wizard.Enabled = false;
                            }
                            else
                            {
                                wizard.Enabled = true;
                            }

                            break;
                        }
                    }
                }

                // A page that is still in error sends the user back to it and keeps the wizard
                // open.
                WizardPage page = WizardHelper.GetErrorPage(this.Host, this.Pages);

                if (page != null)
                {
                    OnNavigateToPage(page, Direction.Backward);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        private void RemoveClientEventCalledFrom()
        {
            // Removes the event from its activity and then removes the whole activity from the
            // process; breaking right away keeps the foreach off the changed Activities
            // collection.
            foreach (Activity activity in _process.Activities)
            {
                if (activity.Events.Contains(_clientEventCalledFrom))
                {
                    activity.Events.Remove(_clientEventCalledFrom);
                    _process.Activities.Remove(activity);
                    break;
                }
            }
        }

        protected override bool OnCancel(IWizardHostService host)
        {
            try
            {
                bool success = base.OnCancel(host);
                // Form templates are deleted after base cancellation, the same cleanup OnFinish
                // performs.
                Common.DeleteFormTemplates(_ipProcessSettings.FormTemplates);
                return success;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            try
            {
                // Page visibility is recomputed before every navigation, so the destination
                // reflects the current settings.
                TogglePages();
                return base.OnNavigateToPage(destinationPage, direction);
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        #endregion Wizard Methods

        #region Methods

        private void MainInitialization(WizardInitializeArgs e, WizardStatus status)
        {
            // A new credential cache is created for each initialization and handed to the form
            // templates and the settings pages.
            _credentials = new CredentialCache();

            // A null parent is rejected; a Process, Line or Activity parent is each resolved to
            // its process.
            if (e.Parent == null)
            {
                throw new InvalidOperationException("Infopath process wizard has an invalid parent.");
            }

            if (e.Parent is Process)
            {
                _process = e.Parent as Process;
            }
            else if (e.Parent is Line)
            {
                Line line = e.Parent as Line;
                _process = line.Process;
            }
            else if (e.Parent is Activity)
            {
                Activity activity = e.Parent as Activity;
                _process = activity.Process;
            }

            _hasIpProcessSettings = InfoPathProcessPropertyWizardDefinition.Exists(_process);

            _ipProcessSettings = Common.InitializeProcessSettings(_process);

            Common.SetCredentials(_ipProcessSettings.FormTemplates, _credentials);

            _ipProcessSettings.FormTemplates.ResetAllItemsMustUpdate();

            if (HasStartFormTemplate)
            {
                // The start template's XSN is loaded and its data connections are checked, using a
                // zero window handle.
                _ipProcessSettings.StartFormTemplate.InitializeXsn(false);
                Common.CheckIfFormTemplateHasInvalidConnections(System.IntPtr.Zero, _ipProcessSettings.StartFormTemplate);
            }

            // Pages must exist before TogglePages runs, and the mode-change handler is attached
            // last.
            AddPages();

            TogglePages();

            AddHandlers();
        }

        private void AddPages()
        {
            _welcomePage = new WelcomePage(WizardTypes.Process);
            this.Pages.Add(_welcomePage);

            Common.AddInfoPathProcessSettingsPages(this, _ipProcessSettings, _credentials);

            // The advanced settings page is found among the pages Common just added; OnFinish
            // reads its required settings.
            _advSettingsPage = Common.GetPage<AdvancedSettingsPage>(this);

            _summaryPage = new SummaryPage(WizardTypes.Process);
            // The summary page is added last, so it is the final page of the wizard.
            _summaryPage.ConfigureClientEvent = _hasBeenCalledFromClientEventWizard;

            this.Pages.Add(_summaryPage);
        }

        public void TogglePages()
        {
            Common.ToggleInfoPathProcessSettingsPages(this);
        }

        private void SetMustUpdate()
        {
            if (HasStartFormTemplate)
            {
                _ipProcessSettings.StartFormTemplate.MustUpdate = true;
            }
        }

        #endregion Methods

        #region Handlers

        private void AddHandlers()
        {
            // Switching wizard mode toggles the advanced pages again through Common.
            this.WizardModeChanged += new EventHandler(this.InfoPathWizard_WizardModeChanged);
        }

        #endregion Handlers
    }
}
