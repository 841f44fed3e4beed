/*
 * Final wizard page that only loads localized resources and a background image. Its activate,
 * deactivate and validate hooks always return true, so it never blocks navigation or finishing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using System.Drawing.Imaging;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage : WizardPage
    {
        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr = null;

        private SourceCode.Workflow.Design.SharePoint.Events.EventsPropertyWizardDefinition Definition
        {
            // Null when DataObject is of another type.
            get { return (this.DataObject as SourceCode.Workflow.Design.SharePoint.Events.EventsPropertyWizardDefinition); }
        }

        /// <summary>
        /// Gets the current ResManager instance
        /// </summary>
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                // Created lazily on first use and disposed with the page.
                if (_resMngr == null)
                {
                    _resMngr = new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Gets the current culture info from the resourcemanager
        /// </summary>
        public System.Globalization.CultureInfo CI { get { return System.Globalization.CultureInfo.CurrentUICulture; } }

        public FinishPage()
        {
            this.InitializeComponent();
            this.PageHelpIndex = "14005";
        }

        /// <summary>
        /// OnInitialized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Resources load once WPF initialization is done, after the base call.
            InitializeResources();
        }

        /// <summary>
        /// OnActivate
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            return true;
        }

        /// <summary>
        /// OnDectivate
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            return true;
        }
        /// <summary>
        /// OnValidate
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            return true;
        }

        /// <summary>
        /// Disposing page & resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._resMngr != null)
                {
                    // The resource manager is disposed only on explicit disposal.
                    this._resMngr.Dispose();
                }
            }
            // Cleared even when disposing is false, so a later ResMngr access builds a new one.
            this._resMngr = null;
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initiate resources for this page
        /// </summary>
        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);

            // Decodes the embedded image as a GIF and sets it as the page background, replacing
            // any background set earlier.
            this.Background = new ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(Wizards.Resources.SharePointListAndLibrariesWizardImage, ImageFormat.Gif));
        }
    }
}
