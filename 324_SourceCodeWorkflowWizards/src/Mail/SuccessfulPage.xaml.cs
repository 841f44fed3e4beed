namespace SourceCode.Workflow.Wizards.Mail
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using GAT = SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.Wizards.AdvancedSettings;
    using System.Drawing.Imaging;
    using SourceCode.Framework;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.Design.Mail;

    /// <summary>
    /// Successful Page
    /// </summary>
    public partial class SuccessfulPage : WizardPage
    {
        public SuccessfulPage(MailEvent mailEvent)
            : base(mailEvent)
        {
            // Help index used by the wizard framework to open this page's help topic.
            PageHelpIndex = "10006";
            InitializeComponent();
        }

        /// <summary>
		/// Initializes the page with the design mode services.
		/// </summary>
        protected override void OnSetPluginContext()
        {
            // Resources are loaded here rather than in the constructor, once the page has its
            // design mode services.
            base.OnSetPluginContext();

            // Initialize Resources
            InitializeResources();
        }

        /// <summary>
        /// Called before the page is displayed. Useful for initializing/loading/configuring display parameters.
        /// </summary>
        /// <returns>True always since resolution is not needed.</returns>
        protected override bool OnActivate()
        {
            // There is nothing to load or check, so the page can always be shown.
            return true;
        }

        /// <summary>
        /// Called before the page is dismissed.
        /// </summary>
        /// <returns>True always since action is not needed.</returns>
        protected override bool OnDeactivate()
        {
            // The page holds no input, so leaving it is never blocked.
            return true;
        }

        /// <summary>
        /// Called before the wizard is closed.
        /// Not called when the user clicks on cancel.
        /// </summary>
        /// <returns>True always since validation is not needed.</returns>
        protected override bool OnValidate()
        {
            // Returning true lets the wizard close; the page holds no input to validate.
            return true;
        }

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            // The ResManager is disposed when this block ends, after the labels and background are
            // set.
            using (ResManager resmgr = new ResManager("SourceCode.Workflow.Wizards.Mail.Resources.Resource"))
            {
                resmgr.InitializeResources(this);

                // The wizard image is converted to a GIF bitmap and drawn as the page background.
                this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(global::SourceCode.Workflow.Wizards.Resources.MailEventWizardImage, ImageFormat.Gif));
            }
        }
    }

}
