/*
 * Final wizard page that only loads its localized resources and background image, and accepts
 * every activation, deactivation and validation without checks. The constructor builds the XAML
 * content first, then applies resources, then sets the help index. A failure while loading
 * resources is shown in an error dialog, and construction still completes.
 */
using System;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.SmartObjects.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
    /// <summary>
    /// Interaction logic for FinishedPage.xaml
    /// </summary>
    public partial class FinishedPage
    {
        /// <summary>
        /// Constructor for FinishedPage
        /// </summary>
        public FinishedPage()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the page's XAML content already exists when
            // resources are applied to it.
            InitializeResources();
            PageHelpIndex = "22005";
        }

        /// <summary>
        /// pre Activation of the next page
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // Returns true in all cases, so the wizard can enter or leave this page with no state
            // to restore or check.
            return true;
        }

        /// <summary>
        /// pre Deactivation of the page and movement to the next page
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            return true;
        }

        #region Language Initialization

        private void InitializeResources()
        {
            //
            // Fix the language resources
            //
            try
            {
                using (var resources = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource"))
                {
                    resources.InitializeResources(this);
                    // The embedded GIF resource is decoded into a bitmap and painted across the
                    // page through an ImageBrush.
                    Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(Wizards.Resources.SmartObjectMethodWizardImage, ImageFormat.Gif));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the resources or the image is shown in a modal error box,
                // owned by the host window, with only an OK button.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), new SourceCode.Framework.ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }

        #endregion
    }
}
