/*
 * Shows the wizard's welcome page and keeps an advanced-mode checkbox in step with the wizard's
 * mode. On load the box is set from Wizard.WizardMode, and checking or unchecking it switches the
 * wizard between Advanced and Normal. The box is hidden during initialization, so the user cannot
 * see it, but the code still reads and writes it.
 */
using System;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.References.SmartObject
{
    /// <summary>
    /// Interaction logic for ReferencesWelcome.xaml
    /// </summary>
    public partial class ReferencesWelcome
    {
        public ReferencesWelcome()
        {
            this.InitializeComponent();
            this.PageHelpIndex = "23101";
        }

        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
                base.Enabled = true;
                // Hidden rather than collapsed, so the checkbox keeps its space in the layout.
                this.chkRunAdvancedMode.Visibility = System.Windows.Visibility.Hidden;
                Common.InitializeResources(this); //Initialize all localizable Resources
                Common.CustomizeWizardBackgroundImage(this);  //Customization...
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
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
        /// Ticks the box only for Advanced mode, and any other mode clears it. Does nothing when no
        /// wizard is attached.
        /// </summary>
        private void LoadAdvancedMode()
        {
            if (Wizard == null)
                return;

            if (Wizard.WizardMode == WizardModes.Advanced)
                this.chkRunAdvancedMode.IsChecked = true;
            else
                this.chkRunAdvancedMode.IsChecked = false;
        }

        /// <summary>
        /// Does nothing when no wizard is attached, so the checkbox handlers cannot fail before the
        /// page is added to a wizard.
        /// </summary>
        private void SetAdvancedMode(WizardModes mode)
        {
            if (Wizard == null)
                return;
            else
                Wizard.SetWizardMode(mode);
        }

        private void WizardPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                LoadAdvancedMode();
                // Gives the checkbox focus after it has been synced.
                this.chkRunAdvancedMode.Focus();
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Checking the box maps to Advanced mode, and unchecking it maps to Normal.
        /// </summary>
        private void chkRunAdvancedMode_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            SetAdvancedMode(WizardModes.Advanced);
        }

        private void chkRunAdvancedMode_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            SetAdvancedMode(WizardModes.Normal);
        }
    }
}
