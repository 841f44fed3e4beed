/*
 * Builds the escalation wizard's last page, which has no data object and no logic beyond setup. It
 * loads its localized strings and its background image, and each page hook returns true, so the
 * user can always finish.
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

namespace SourceCode.Workflow.Wizards.Escalations
{
    /// <summary>
    /// Interaction logic for FinishedPage.xaml
    /// </summary>
    public partial class FinishedPage : WizardPage
    {
        #region Constructors
        
        /// <summary>
        /// Unlike the other escalation pages, this one passes no data object to the base page.
        /// </summary>
        public FinishedPage()
        {
            InitializeComponent();

            InitializeResources();

            PageHelpIndex = "38017";
        }

        #endregion

        #region Overrides

        protected override bool OnActivate()
        {
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// There is nothing to check or save here, so the wizard can always finish from this page.
        /// </summary>
        protected override bool OnValidate()
        {
            return true;
        }

        private void InitializeResources()
        {
            try
            {
                // The localized strings and the GIF background are set inside one try block. If
                // either step throws, a modal error box shows the exception message, and the page
                // stays up without them.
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
        #endregion
    }
}
