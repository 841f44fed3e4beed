using SourceCode.Workflow.Design.SharePoint.Search;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.SharePoint.Search.Pages
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage : WizardPage
    {
        #region Fields

        /// <summary>The SharePoint Search wizard definition.</summary>
        private SearchPropertyWizardDefinition _propWizDefinition;

        /// <summary>The resource manager.</summary>
        private ResManager _resMngr;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the property object.
        /// </summary>
        public SearchPropertyWizardDefinition PropWizDefinition
        {
            get
            {
                return _propWizDefinition;
            }
        }

        /// <summary>
        /// Gets the localized resources.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                // Created lazily on first access, so the resource set is loaded only when a page
                // actually needs localized text; Dispose relies on this field being null when it
                // never was.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources");
                }
                return _resMngr;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FinishPage"/> class.
        /// </summary>
        public FinishPage()
        {
            PageHelpIndex = "19007";
            InitializeComponent();
        }

        /// <summary>
        /// Handles Dispatcher.Initialized to implement custom logic that is otherwise
        /// supposed to be in ctor.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// This is the first time the PluginContext is made available
        /// and designed for one-time Activate logic.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            // Resources are applied here rather than in the constructor because this override is
            // the first point where the plugin context exists; it runs once per page.
            InitializeResources();
        }

        /// <summary>
        /// Activates the page.
        /// </summary>
        protected override bool OnActivate()
        {
            // Hidden rather than Collapsed keeps the check box's layout space, so the description
            // text does not shift when the page is shown again.
            chkRunPeoplesAndGroupsWizard.Visibility = Visibility.Hidden;

            return true;
        }

        /// <summary>
        /// Deactivates the page.
        /// </summary>
        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// Validates the page.
        /// </summary>
        protected override bool OnValidate()
        {
            return true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The resource manager is disposed only on explicit disposal; on the finalizer path
            // only the references are dropped.
            if (disposing && _resMngr != null)
            {
                _resMngr.Dispose();
            }
            _resMngr = null;
            _propWizDefinition = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            // Applies localized strings to the named controls of this page, so it must run after
            // InitializeComponent has created them.
            ResMngr.InitializeResources(this);

            // Decodes the embedded GIF into a bitmap on every call; the brush fills the whole page
            // behind the text and the check box.
            Background = new System.Windows.Media.ImageBrush(
                SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(
                global::SourceCode.Workflow.Wizards.SharePoint.Search.Resources.Resources.SharePointSearchWizardImage,
                System.Drawing.Imaging.ImageFormat.Gif));
        }
    }
}
