using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework;
using System.Drawing.Imaging;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.FormsGeneration
{
	/// <summary>
	/// Interaction logic for FinishedPage.xaml
	/// </summary>
	public partial class FinishedPage : WizardPage
	{
		#region Constructor
		/// <summary>
		/// This sets the help topic for the last page, with the same background image as the
		/// welcome page.
		/// </summary>
		public FinishedPage()
        {
        	this.InitializeComponent();
            InitializeResources();
            this.PageHelpIndex = "07010";
            //Try and set custom background  
            this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(Resources.FormsGenerationClientEvent, System.Drawing.Imaging.ImageFormat.Gif));
        }
        #endregion

        #region OnInitialize
        protected override void OnInitialize()
        {
            base.OnInitialize();
        }
		#endregion

        #region OnActivate/DeActivate/Validate
		/// <summary>
		/// The finish page has no input, so activation, leaving and validation always succeed.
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
        #endregion

        #region InitializeResources
		/// <summary>
        /// Initialize the resource strings in this collection with any resources
        /// that need to be localized.
        /// </summary>
        /// <remarks>This method uses reflection to recursively iterate 
        /// through any controls that are the children of this page.
        /// This procedure assumes that any labels using localized resources
        /// have a Tag value that exactly matches the resource string key.</remarks>
        private void InitializeResources()
        {
            try
            {
                // Localized strings come from the resource set named here. Any load failure is
                // shown to the author, and the page is still created.
                ResManager res = new ResManager("SourceCode.Workflow.Wizards.FormsGenerationClientEvent.Resources.Resource");
                res.InitializeResources(this);
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error,
                    Resources.MessageBoxTitle_General,
                    ex.Message.ToString(),
                    SourceCode.Framework.ModalWindowButtonTypes.Ok);
            }
        }
        #endregion
	}
}
