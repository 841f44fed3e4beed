using System;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.Design.SharePoint.Search;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SharePoint.Search.Pages
{
	/// <summary>
	/// Class defines the controls for the Welcome Page
	/// </summary>
    public partial class WelcomePage
    {
		private SearchPropertyWizardDefinition _propWizDefinition;

        private SearchEventItem EventItem => DataObject as SearchEventItem;

	    /// <summary>
	    /// Gets the Wizard Definition
	    /// </summary>
        public SearchPropertyWizardDefinition PropWizDefinition => _propWizDefinition;

	    /// <summary>
	    /// This stays null until ResMngr is first read. It uses the same base name as the generated
	    /// Resources class.
	    /// </summary>
	    private ResManager _resMngr;

	    /// <summary>
	    /// Gets the Resources Manager
	    /// </summary>
        public ResManager ResMngr => _resMngr ?? (_resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources"));

	    /// <summary>
		/// Constructor
		/// </summary>
        public WelcomePage(SearchEventItem searchEventItem, SearchPropertyWizardDefinition propWizDefinition) : base(searchEventItem)
        {      
            PageHelpIndex = "19001";
            _propWizDefinition = propWizDefinition;
            InitializeComponent();
        }

        #region Base Override Methods

	    //Runs before the page is collapsed and the next/Previous page is displayed
		/// <summary>
		/// Deactivate method
		/// </summary>
        protected override bool OnDeactivate()
        {
            // This always returns true, so this page never blocks moving to another page.
            return true;
        }

	    //Runs before the page is displayed
		/// <summary>
		/// Activate method
		/// </summary>
        protected override bool OnActivate()
        {
			return true;
        }

		/// <summary>
		/// Validation method
		/// </summary>
        protected override bool OnValidate()
        {
            // The welcome page has no input, so validation always passes.
            return true;
        }

		/// <summary>
		/// OnInitialized
		/// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

		/// <summary>
		/// OnSetPluginContext
		/// </summary>
        protected override void OnSetPluginContext()
        {          
            base.OnSetPluginContext();
            // This runs after the base context call, and InitializeComponent has already created
            // the named controls in the constructor.
            InitializeResources();
        }

        #endregion

	    #region Dispose Objects

		/// <summary>
		/// Override method to dispose objects from wizard page
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			//Dispose managed Objects
			if (disposing)
			{
               // The field is read directly, not through ResMngr, so disposing never creates a
               // manager just to throw it away.
               if(_resMngr != null)
                    _resMngr.Dispose();
			}

            // Both fields are cleared on either dispose path, including when disposing is false.
            _resMngr = null;
            _propWizDefinition = null;

			//Base Dispose()
			base.Dispose( disposing );
		}

	    #endregion

	    #region Helper Methods

        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
            // The background is rebuilt from the shared image, read as GIF, each time the plugin
            // context is set.
            Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(Pages.Resources.SharePointSearchWizardImage, ImageFormat.Gif));
        }
	    #endregion
    }
}
