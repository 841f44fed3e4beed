/*
 * Shows a form template's "clear workflow actions on open" flag as a checkbox and writes the
 * checkbox back to the template. OnInitialized loads the flag from the FormTemplateItem given to
 * the constructor. Both OnDeactivate and OnValidate save the checkbox back, so leaving or
 * validating the page commits the choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design.InfoPath;

namespace SourceCode.Workflow.Wizards.InfoPath
{
    /// <summary>
    /// Interaction logic for FormTemplateOpenRulesPage.xaml
    /// </summary>
    public partial class FormTemplateOpenRulesPage : WizardPage
    {
        #region Fields

        /// <summary>
        /// Set in OnInitialized; until then the ClearWorkflowActionsOnOpen property returns false
        /// instead of reading the checkbox.
        /// </summary>
        private bool _isInitialized = false;

        #endregion Fields

        #region Constructors

        public FormTemplateOpenRulesPage(FormTemplateItem dataObject)
            : base(dataObject)
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null baseWizard is rejected before InitializeComponent runs, because the error paths
        /// in OnDeactivate and OnValidate reach the host window through Wizard.
        /// </summary>
        public FormTemplateOpenRulesPage(FormTemplateItem dataObject, PropertyWizard baseWizard)
            : base(dataObject)
        {
            if (baseWizard == null)
            {
                throw new ArgumentNullException("baseWizard");
            }

            this.Wizard = baseWizard;

            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        private FormTemplateItem FormTemplate
        {
            get { return this.DataObject as FormTemplateItem; }
        }

        private bool ClearWorkflowActionsOnOpen
        {
            get
            {
                if (_isInitialized == false) return false;
                // IsChecked is nullable, so comparing it with true turns both unchecked and
                // indeterminate into false.
                return this.chkClearWorkflowActions.IsChecked == true;
            }
        }

        #endregion Properties

        #region Wizard Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            PageHelpIndex = "02012";

            // Set before LoadData, so any later read of the property sees the real checkbox state.
            _isInitialized = true;

            Common.InitializeResources(this);

            LoadData();
        }

        protected override bool OnDeactivate()
        {
            try
            {
                SaveData();
                return true;
            }
            catch (Exception ex)
            {
                // When the save fails, the message is shown and false is returned, which tells the
                // framework that deactivation did not succeed.
                Common.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        protected override bool OnValidate()
        {
            try
            {
                SaveData();
                return true;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        #endregion

        #region Event Handlers

        private void WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Private Methods

        private void LoadData()
        {
            this.chkClearWorkflowActions.IsChecked = FormTemplate.ClearWorkflowActionsOnOpen;
        }

        private void SaveData()
        {
            FormTemplate.ClearWorkflowActionsOnOpen = ClearWorkflowActionsOnOpen;
        }

        #endregion
    }
}
