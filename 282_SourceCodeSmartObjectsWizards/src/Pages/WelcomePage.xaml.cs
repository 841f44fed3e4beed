using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.SmartObjects.Wizards.Properties;
using SourceCode.SmartObjects.Wizards.Associations.Resources;
using System.Windows.Controls;
namespace SourceCode.SmartObjects.Wizards.Pages
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        #region Constructors

        public WelcomePage()
        {
            // Help index is set before the page content is built.
            base.PageHelpIndex = "24001";
            this.InitializeComponent();
            //set titlebar text
            base.TitleBarContent = Resource.WelcomePageTitleBarContent;
            base.InfoBarContent = Resource.WelcomePageInfoBarContent;

            // Each of the three text blocks gets its own resource string; they wrap, so long text
            // needs no line breaks.
            WelcomeLine1.Text = Resource.WelcomeLine1;
            WelcomeLine2.Text = Resource.WelcomeLine2;
            WelcomeLine3.Text = Resource.WelcomeLine3;
            //set background image
            this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.SmartObjectAssociationWizardImage, ImageFormat.Gif));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// This method sets the wizard's mode to the given mode.
        /// </summary>
        private void SetAdvancedMode(Framework.WizardModes mode)
        {
            // The page may not belong to a wizard yet, so the mode change is skipped when there is
            // none.
            if (Wizard == null) return;
            Wizard.SetWizardMode(mode);
        }

        #endregion

        #region event handling

        /// <summary>
        /// this even fires when an instance of this page is made active
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {

            // The page holds no state to check, so activation, deactivation and validation always
            // allow moving on.
            return true;
        }
        /// <summary>
        /// this even fires when an instance of this page is de-activated
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// Validates page information
        /// </summary>
        protected override bool OnValidate()
        {
            return true;
        }

        /// <summary>
        /// Checking the box switches the wizard to Advanced mode, and unchecking it returns to
        /// Basic.
        /// </summary>
        private void chkAdvanced_Checked(object sender, RoutedEventArgs e)
        {
            this.SetAdvancedMode(Framework.WizardModes.Advanced);
        }

        private void chkAdvanced_UnChecked(object sender, RoutedEventArgs e)
        {
            this.SetAdvancedMode(Framework.WizardModes.Normal);
        }
        #endregion


    }
}
