using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.DefaultClient.Resources;

namespace SourceCode.Workflow.Wizards.DefaultClient
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomePage"/> class.
        /// </summary>
        public WelcomePage()
        {
            InitializeComponent();
            InitializeResources();

            // Help topic key this page opens when the designer asks for help.
            PageHelpIndex = "06001";
        }

        #endregion Constructors

        #region Overridden methods

        /// <summary>
        /// Activate the current page (usually when a user navigates to the page).
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // The welcome page has no input, so activation, leaving and validation never block
            // navigation.
            return true;
        }

        /// <summary>
        /// Deactivate the current page (usually when a user navigates away from the page).
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// Override this method to check validation.
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            return true;
        }

        #endregion Overridden methods

        #region Private Methods

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            // Any failure while loading text or the background image is shown to the user instead
            // of being thrown, so the page still opens.
            try
            {
                using (ResManager rm = new ResManager("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource"))
                {
                    // Fills the page's named controls from the resource set; control names must
                    // match resource keys such as lblWelcomePage_WelcomeText.
                    rm.InitializeResources(this);
                    // The background is a GIF image converted to a WPF bitmap, replacing any
                    // background set in the XAML.
                    Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(Workflow.Wizards.Resources.DefaultClientEventWizardImage,System.Drawing.Imaging.ImageFormat.Gif));
                }
            }
            catch (Exception ex)
            {
                // Uses the host's window handle so the message box is modal to the designer; this
                // needs the page to already belong to a wizard with a host.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Framework.ModalWindowIconTypes.Stop, Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), Framework.ModalWindowButtonTypes.OK);
            }
        }

        #endregion Private Methods
    }
}
