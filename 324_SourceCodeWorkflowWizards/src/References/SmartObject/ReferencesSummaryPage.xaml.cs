/*
 * Shows the wizard's last page, where only setup happens. It loads localized resources and the
 * background image, and it never blocks moving forward or back.
 */
using System;

using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.References.SmartObject
{
    /// <summary>
    /// Interaction logic for ReferencesSummaryPage.xaml
    /// </summary>
    public partial class ReferencesSummaryPage
    {
        public ReferencesSummaryPage()
        {
            this.InitializeComponent();
            this.PageHelpIndex = "23104";
        }

        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
                base.Enabled = true;
                Common.InitializeResources(this); //Initialize all localizable Resources
                Common.CustomizeWizardBackgroundImage(this);  //Customization...
            }
            catch (Exception ex)
            {
                // Setup errors are shown in a message box on the host window instead of being
                // thrown.
                Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Always allows the page to be entered and left.
        /// </summary>
        protected override bool OnActivate()
        {
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }
    }
}
