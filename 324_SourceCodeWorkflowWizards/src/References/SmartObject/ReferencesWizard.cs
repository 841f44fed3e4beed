/*
 * Wizard that either adds a new dependency to a workflow process or edits an existing one.
 * InitializeForNewExecution finds the process from the parent object, which may be a process or an
 * activity. It then takes the references definition, picks the dependency named by
 * ModifyReferenceName or creates a new one, and builds four pages. The detail and bindings pages
 * share that dependency object. Execute stores the host in a static field, and OnFinish checks
 * every page before adding the dependency to the process, which happens only when no name to
 * modify was given.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

using SourceCode.Workflow.Wizards.References;
using SourceCode.Workflow.Wizards.References.Resources;

using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Authoring;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Hosting.Client.BaseAPI;

using SourceCode.Workflow.Design.References;
using SourceCode.Workflow.VisualDesigners.WizardHost;

using WizardInitializeArgs = SourceCode.Framework.WizardInitializeArgs;
using SourceCode.Workflow.VisualDesigners.WizardHost.ProcessValidation;


namespace SourceCode.Workflow.Wizards.References.SmartObject
{
    [SourceCode.Configuration.ConfigurationName("56DB858D-CC42-4119-A57D-06CBEAF66D2A")]
    [SourceCode.Framework.DisplayName("SourceCode.Workflow.Wizards.References.Resources.Resources", "ReferencesDisplayName", typeof(SourceCode.Workflow.Wizards.References.SmartObject.ReferencesWizard))]
    [SourceCode.Framework.Description("SourceCode.Workflow.Wizards.References.Resources.Resources", "ReferencesDescription", typeof(SourceCode.Workflow.Wizards.References.SmartObject.ReferencesWizard))]
    public class ReferencesWizard : SourceCode.Workflow.WizardFramework.Wizard
    {
        #region Steps

        private ReferencesWelcome _welcomepage;
        private ReferencesDetailPage _referencesDetailPage;
        private ReferencesBindingsPage _referencesBindingsPage;
        private ReferencesSummaryPage _summaryPage;

        private SourceCode.Workflow.Design.References.ReferencesWizardDefinition _referencesWizardDefinition;

        #endregion

        #region Proporties

        private SourceCode.Workflow.Authoring.Process _process;

        internal SourceCode.Workflow.Authoring.Process WizardProcess
        {
            get { return _process; }
        }
        /// <summary>
        /// Static, so it is shared by every wizard instance: the last Execute with a non-null host
        /// sets it, and a null host keeps the previous value.
        /// </summary>
        private static IWizardHostService _wizardHost;

        internal static IWizardHostService WizardHost
        {
            get { return _wizardHost; }
        }

        private ProcessDependency _currentReference;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor for the SmartObject Method Binding Wizard
        /// </summary>
        public ReferencesWizard()
            : base()
        {
            // Definition is created here, and InitializeDefinition later reads it back as
            // ReferencesWizardDefinition.
            this.Definition = new ReferencesWizardDefinition();
        }

        #endregion

        #region Execution Methods

        public override void Execute(IWizardHostService host)
        {
            if (host != null)
            {
                _wizardHost = host;
            }

            base.Execute(host);
        }

        protected override bool OnFinish(IWizardHostService host)
        {
            try
            {
                // If the base class refuses to finish, the method returns false without showing a
                // message.
                if (!base.OnFinish(host))
                    return false;

                if (!Common.HasValidPages(base.Host))
                {
                    // Thrown so the catch below shows the error and returns false; the wizard
                    // stays open on the page HasValidPages selected.
                    throw (new Exception(SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.errorWizardPagesContainErrors));
                }

                // The dependency is added only when no name to modify was given; otherwise the
                // dependency object found in the process is left where it is.
                if (string.IsNullOrEmpty(_referencesWizardDefinition.ModifyReferenceName))
                {
                    _process.Dependencies.Add(_currentReference);
                }

                return true;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Any exception from the base class or MainInitialization is swallowed here, so opening
        /// the wizard does not fail.
        /// </summary>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            try
            {
                base.InitializeForNewExecution(e);
                MainInitialization(e, base.Status);
            }
            catch (Exception) { }
        }

        private void MainInitialization(WizardInitializeArgs e, WizardStatus status)
        {
            // The order matters: the process must be known before the definition is taken, the
            // definition supplies ModifyReferenceName to InitializeCurrentReference, and the pages
            // need that reference.
            try
            {
                InitializeK2Process(e);
                InitializeDefinition();
                InitializeCurrentReference();
                AddPages();
            }
            catch (Exception ex)
            {
                // Initialization runs before Execute hands over a host, so the message is shown
                // over the designer's own window.
                Common.ShowMessage(IntPtr.Zero, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Chooses the dependency the pages will edit. An empty name, or a name that matches no
        /// dependency, yields a new ProcessDependency. A name such as "customer" finds an existing
        /// "Customer" dependency.
        /// </summary>
        private void InitializeCurrentReference()
        {
            try
            {
                String referenceName = _referencesWizardDefinition.ModifyReferenceName;
                if (string.IsNullOrEmpty(referenceName))
                {
                    _currentReference = null;
                }
                else
                {
                    _currentReference = Common.FindDependency(referenceName, _process);
                }

                if (_currentReference == null)
                {
                    _currentReference = new ProcessDependency();
                }
            }
            catch (Exception ex)
            {
                // Rethrown so MainInitialization's catch shows the message.
                throw ex;
            }
        }

        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            return base.OnNavigateToPage(destinationPage, direction);
        }

        private void InitializeK2Process(WizardInitializeArgs e)
        {
            // If Parent is neither a process nor an activity, _process is left unchanged, and
            // InitializeDefinition then skips taking the definition.
            if (e.Parent is SourceCode.Workflow.Authoring.Process)
            {
                _process = e.Parent as SourceCode.Workflow.Authoring.Process;
            }
            else if (e.Parent is SourceCode.Workflow.Authoring.Activity)
            {
                _process = (e.Parent as SourceCode.Workflow.Authoring.Activity).Process;
            }
        }

        private void InitializeDefinition()
        {
            try
            {
                if (_process != null)
                {
                    _referencesWizardDefinition = base.Definition as SourceCode.Workflow.Design.References.ReferencesWizardDefinition;
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        private void AddPages()
        {
            // Pages are added in navigation order: welcome, detail, bindings, summary. The detail
            // and bindings pages receive the same process and the same _currentReference object
            // that OnFinish may add to the process.
            _welcomepage = new ReferencesWelcome();
            _referencesDetailPage = new ReferencesDetailPage(_process, _currentReference);
            _referencesBindingsPage = new ReferencesBindingsPage(_process, _currentReference);
            _summaryPage = new ReferencesSummaryPage();

            base.Pages.Add(_welcomepage);
            base.Pages.Add(_referencesDetailPage);
            base.Pages.Add(_referencesBindingsPage);
            base.Pages.Add(_summaryPage);
        }

        #endregion
    }
}
