/*
 * Welcome page of the associations wizard, holding an advanced-mode checkbox that is hidden during
 * initialization. When the page loads, the checkbox is set from the wizard's current mode and
 * focused; ticking or clearing it then switches the wizard between Advanced and Normal mode. Both
 * helpers return at once when no wizard is attached. Activation and deactivation always succeed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using System.Workflow.ComponentModel;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SC = SourceCode.Workflow.Design;
using CV = SourceCode.Workflow.Authoring;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.Workflow.Wizards.Associations
{
    /// <summary>
    /// Interaction logic for AssociationsWelcome.xaml
    /// </summary>
    public partial class AssociationsWelcome : WizardPage
    {
        #region Constructor

        public AssociationsWelcome()
        {
            InitializeComponent();
            this.PageHelpIndex = "23001";
        }

        #endregion

        #region Event Handlers

        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
                this.Enabled = true;
                this.chkRunAdvancedMode.Visibility = Visibility.Hidden;

                Common.InitializeResources(this);
                Common.CustomizeWizardBackgroundImage(this);
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, ex.Message);
            }
        }

        protected override bool OnActivate()
        {
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// Setting IsChecked here can raise the Checked or Unchecked handler, which calls
        /// SetWizardMode with the mode the wizard already has.
        /// </summary>
        void LoadAdvancedMode()
        {
            if (this.Wizard == null)
                return;

            if (this.Wizard.WizardMode == WizardModes.Advanced)
                this.chkRunAdvancedMode.IsChecked = true;
            else
                this.chkRunAdvancedMode.IsChecked = false;
        }

        void SetAdvancedMode(WizardModes mode)
        {
            if (this.Wizard == null)
                return;

            this.Wizard.SetWizardMode(mode);
        }

        #region Form components

        /// <summary>
        /// Errors from syncing or focusing the checkbox are shown in an error box instead of being
        /// raised.
        /// </summary>
        private void WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadAdvancedMode();
                chkRunAdvancedMode.Focus();
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, ex.Message);
            }
        }

        private void chkRunAdvancedMode_Checked(object sender, RoutedEventArgs e)
        {
            SetAdvancedMode(WizardModes.Advanced);
        }

        private void chkRunAdvancedMode_Unchecked(object sender, RoutedEventArgs e)
        {
            SetAdvancedMode(WizardModes.Normal);
        }
        #endregion
        #endregion
    }
}
