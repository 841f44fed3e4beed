using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;

using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.Export
{
    /// <summary>
    /// Interaction logic for SummaryPage.xaml
    /// </summary>
    public partial class SummaryPage : WizardPage
    {
        /// <summary>
        /// Created lazily by ResMngr from the shared ExportWizard resource string.
        /// </summary>
        private ResManager _resMngr;

        #region Constructors

        /// <summary>
        /// Initializes the page
        /// </summary>
        public SummaryPage()
        {
            InitializeComponent();
            // Help topic key passed to the wizard framework for this page.
            this.PageHelpIndex = "30004";
        }
        #endregion


        #region Public Properties

        /// <summary>
        /// Resource manager
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (this._resMngr == null)
                {
                    this._resMngr = new ResManager(ExportWizard.ResourceString);
                }
                return this._resMngr;
            }
        }

        /// <summary>
        /// Current culture that user is running
        /// </summary>
        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Called when page is opened.
        /// Nothing to do, just show the summary.
        /// <seealso cref="WizardPage.OnActivate()"/>
        /// </summary>
        protected override bool OnActivate()
        {
            // The summary is static text from resources, so activation has nothing to load and
            // always allows the page to show.
            return true;
        }

        // Resource Localization
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Localized text is applied after base initialization so that the named controls
            // already exist.
            ResMngr.InitializeResources(this);

            Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Resources.DeploymentWizardImage, ImageFormat.Gif));
        }

        #endregion
    }
}
