/*
 * Opening wizard page that shows localized text and the list-and-library background image; it
 * holds no event data and has no validation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing.Imaging;
using SourceCode.Framework.PropertyGrid;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Design.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Common.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.Wizards.SharePoint.Common.Interface;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.WizardFramework.Modes;
using SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources;
using SourceCode.Workflow.Wizards.SharePoint.Common.Helpers;

namespace SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        /// <summary>
        /// Created eagerly with the page, unlike the lazily created managers on the other pages,
        /// and disposed in Dispose.
        /// </summary>
        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr = new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource");

        public WelcomePage()
        {
            this.InitializeComponent();
            this.PageHelpIndex = "14001";
        }

        /// <summary>
        /// OnInitialized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Resources are applied after base initialization, so the XAML elements they target
            // already exist.
            this._resMngr.InitializeResources(this);

            // Decodes the embedded image as a GIF for the page background.
            this.Background = new ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(Wizards.Resources.SharePointListAndLibrariesWizardImage, ImageFormat.Gif));
        }

        /// <summary>
        /// On disposing all controls used by this page will be disposed
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._resMngr != null)
                {
                    this._resMngr.Dispose();
                }
            }
            // Cleared even when disposing is false.
            this._resMngr = null;
            base.Dispose(disposing);
        }

    }
}
