/*
 * Final page of the IPC event wizard; it has no inputs of its own. The constructor builds the XAML
 * controls, then applies localized strings from the IPC resource set and paints a GIF resource as
 * the page background. The help index links the page to its help topic. The activate, deactivate
 * and validate overrides all return true, so this page never stops the wizard from moving on or
 * finishing.
 */
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Design.IPC;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using System.Windows.Media;
using System.Drawing.Imaging;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards;

namespace SourceCode.Workflow.Wizards.IPC
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage : WizardPage
    {
        public FinishPage(IPCInternal dataObject)
            : base(dataObject)
        {
            InitializeComponent();
            // This must run after InitializeComponent, because the resource manager fills in
            // controls that the XAML creates.
            InitializeResources();

            PageHelpIndex = "11009";
        }

        #region Init

        private void InitializeResources()
        {
            ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.IPC.Resources.Resource");
            resManager.InitializeResources(this);

            //Background Image
            Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(Wizards.Resources.IPCEventWizardImage, ImageFormat.Gif));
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

        protected override bool OnValidate()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            txbFinishTitle = null;

            base.Dispose(disposing);
        }

        #endregion

    }
}
