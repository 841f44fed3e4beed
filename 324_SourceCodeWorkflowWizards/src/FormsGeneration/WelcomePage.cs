using System;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using KW = SourceCode.Workflow.WizardFramework.Constants.K2WizardConstants;
using System.Drawing.Imaging;
using SourceCode.Framework;
using System.Windows;

namespace SourceCode.Workflow.Wizards.FormsGeneration
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        #region Constructor
        /// <summary>
        /// This sets the help topic for the first page and the wizard's background image.
        /// </summary>
        public WelcomePage()
        {
            InitializeComponent();
            InitializeResources();
            this.PageHelpIndex = "07001";
            //Try and set custom background  
            this.Background = new System.Windows.Media.ImageBrush(CommonMethods.CreateBitmapFromSource(Resources.FormsGenerationClientEvent, System.Drawing.Imaging.ImageFormat.Gif));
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
        /// The check box reflects the current wizard mode. The handlers are attached before
        /// IsChecked is set, so setting it calls SetWizardMode with the mode already in effect.
        /// </summary>
        protected override bool OnActivate()
        {
            this.chkRunAdvancedMode.Checked += new RoutedEventHandler(chkRunAdvancedMode_Checked);
            this.chkRunAdvancedMode.Unchecked += new RoutedEventHandler(chkRunAdvancedMode_UnChecked);
            if (Wizard.WizardMode == WizardModes.Advanced)
            {
                this.chkRunAdvancedMode.IsChecked = true;
            }
            else
            {
                this.chkRunAdvancedMode.IsChecked = false;
            }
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
                // shown as an error message, and the page still opens.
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

        #region Check Events
        /// <summary>
        /// Check box Checked Event:
        /// Change the mode of the wizard to Advanced
        /// </summary>
        private void chkRunAdvancedMode_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box switches the whole wizard to Advanced mode. Clearing it switches
            // back to Simple.
            Wizard.SetWizardMode(WizardModes.Advanced);
        }
        /// <summary>
        /// Check box UnChecked Event:
        /// Change the mode of the wizard to Simple
        /// </summary>
        private void chkRunAdvancedMode_UnChecked(object sender, RoutedEventArgs e)
        {
            Wizard.SetWizardMode(WizardModes.Normal);
        }
        #endregion
    }
}
