/*
 * Wizard page that settles which form parameter carries the serial number for a client event. On
 * the first load the parameter name comes from WizardExtensions.Init over the wizard's
 * FormParameters and is held in a field. SaveData copies that name into SerialNumberParameter on
 * the client event data and marks the page configured. Validate checks the saved value while the
 * page is inactive and the held name while it is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Categories.Client;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.ViewModels;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    /// <summary>
    /// Interaction logic for FormParametersControl.xaml
    /// </summary>
    public partial class FormParametersControl : BaseControl
    {
        /// <summary>
        /// Set only while the page is unconfigured, so later loads of the same instance reuse the
        /// name picked first.
        /// </summary>
        private String _formParamName;

        public FormParametersControl()
            : base()
        {
            InitializeComponent();
        }

        #region overrides

        internal override void LoadData()
        {
            if (!IsConfigured)
            {
                // The cast assumes the host wizard implements IFormsClientEventWizard and throws
                // InvalidCastException otherwise.
                IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;
                _formParamName = WizardExtensions.Init(wizard.FormParameters, FormsWizard);
            }
            base.LoadData();
        }

        internal override void SaveData()
        {
            IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;

            data.SerialNumberParameter = _formParamName;

            IsConfigured = true;
            base.SaveData();
        }

        internal override bool Validate()
        {
            IClientEventWizardData data = (IClientEventWizardData)FormsWizard.WizardData;
            // An inactive page is judged by what was already saved; an active one by the name it
            // will save, and an empty name fails either way.
            if (!IsActive)
                return base.Validate() && !String.IsNullOrEmpty(data.SerialNumberParameter);
            else
                return base.Validate() && !String.IsNullOrEmpty(_formParamName);
        }
        
        protected override void InitializeResources()
        {
            base.InitializeResources();
            // Column headers come from localized resources after the base resources are set up.
            colFormParameter.Header = Resources.Strings.colFormParameter;
            colValue.Header = Resources.Strings.colValue;
        }    
    
        #endregion

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
        {

        }

        private void lstParameters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection on every change keeps rows from ever staying selected.
            lstParameters.SelectedItems.Clear();
        }  
    }
}
