/*
 * Final wizard page that sets its help index, completion text, titles and a GIF background, and on
 * activation sends the user back to Pages[1] while the wizard's SoMethod is still null.
 */
using System.Drawing.Imaging;
using System.Windows.Media;
using SourceCode.SmartObjects.Wizards.Properties;

namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
    /// <summary>
    /// Finish Page
    /// </summary>
    public partial class FinishPage
    {
        public FinishPage()
        {
            InitializeComponent();

            PageHelpIndex = "42008";
            
            CompletedWizardTxt.Text = Methods.Resources.Resource.CompletedMethodWizard;

            TitleBarContent = Methods.Resources.Resource.FinishTitle;
            InfoBarContent = Methods.Resources.Resource.FinishInfo;
            Background = new ImageBrush(Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.SmartObjectMethodWizardImage, ImageFormat.Gif));
        }

        protected override bool OnActivate()
        {
            // When SoMethod is null, the current page is switched and true is returned, so base
            // activation of this page is skipped.
            if (((SOMethodDefaultWizard) Wizard).SoMethod == null)
            {
                Wizard.CurrentPage = Wizard.Pages[1];
                return true;
            }
            return base.OnActivate();
        }
    }
}
