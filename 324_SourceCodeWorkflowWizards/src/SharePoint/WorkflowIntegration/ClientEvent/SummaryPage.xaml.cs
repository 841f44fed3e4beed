/*
 * Shows the wizard's summary page with localized text and the integration wizard image as its
 * background. Its activate, deactivate and validate overrides all return true and do no checks, so
 * the page holds no state of its own. Resources are applied from OnInitialized.
 */
#region Namespace Imports
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using System.Resources;
using System.Globalization;
using System.Drawing.Imaging;
using SourceCode.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;

#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent
{
	/// <summary>
	/// Interaction logic for SummaryPage.xaml
	/// </summary>
	public partial class SummaryPage
	{
        #region ::: DataObject - Private Members :::
        /// <summary>
        /// Uses an `as` cast, so this gives null rather than throwing when the data object is not a
        /// SharePointEvent.
        /// </summary>
        private SharePointEvent ClientDefinition
        {
            get
            {
                return DataObject as SharePointEvent;
            }
        }
        #endregion

        #region ::: Globalization - Private Members :::
        private ResManager _resMngr = null;
        /// <summary>
        /// Created on first read and reused after that. The base name must match the embedded
        /// resource set for this namespace.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Read again each time, so it follows any change to the current UI culture.
        /// </summary>
        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }
        #endregion

        public SummaryPage(SourceCode.Framework.PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            this.PageHelpIndex = "18009";
        }

        #region :: INIT ::
        /// <summary>
        /// Localized strings go on first, then the GIF wizard image is turned into a bitmap and
        /// used as the page background brush.
        /// </summary>
        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
            this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(ClientEvent.Resources.SharePointWorkflowClientIntegrationWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
        }

        /// <summary>
        /// Activation always succeeds; the page loads nothing.
        /// </summary>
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

        /// <summary>
        /// The base call runs first so the Initialized event is raised before localized resources
        /// and the background are applied.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitializeResources();
        }
        #endregion
    }
}
