/*
 * The last page of the client event wizard; on top of its base page it sets the wizard's resource
 * image as its background brush.
 */
using System.Windows;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
    /// <summary>
    /// Class handling the finalization of the client events wizard.
    /// </summary>
    public sealed partial class FinishPage : FormsPage
    {
        /// <summary>
        /// Internal, so only code in this assembly can create the page.
        /// </summary>
        internal FinishPage()
        {
            InitializeComponent();
        }

        protected override void InitializeResources()
        {
            this.Background = new System.Windows.Media.ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Forms.Resources.Images.SmartForms_Client_Event_Wizard, System.Drawing.Imaging.ImageFormat.Png));
            base.InitializeResources();
        }
    }
}
