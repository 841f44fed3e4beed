using System.Drawing.Imaging;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.SmartObjects.Wizards.Properties;
using SourceCode.SmartObjects.Wizards.Associations.Resources;


namespace SourceCode.SmartObjects.Wizards.Pages
{
    /// <summary>
    /// Interaction logic for SummaryPage.xaml
    /// </summary>
    public partial class SummaryPage : WizardPage
    {

        #region Constructors

        /// <summary>
        /// Sets help, title, info text and background for the wizard's finishing page.
        /// </summary>
        public SummaryPage()
        {
            //build the page control
            this.InitializeComponent();

            //set page help
            base.PageHelpIndex = "24007";
            //set titlebar text
            base.TitleBarContent = Resource.FinishedTitleBarContent;
            base.InfoBarContent = Resource.FinishInfoBarContent;
            //set page text
            lblSummaryPage_Text.Content = Resource.lblSummaryPage_Text;
            //set background image
            this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(Properties.WizardSmartObjectResources.SmartObjectAssociationWizardImage, ImageFormat.Png));
        }
        #endregion

    }
}
