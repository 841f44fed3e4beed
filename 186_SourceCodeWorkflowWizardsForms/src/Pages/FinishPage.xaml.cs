/*
 * Final page of the forms wizard, which shows only a background image.
 */
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework.ComponentModel;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.Resources;
using WinMediaImageBrush = System.Windows.Media.ImageBrush;

namespace SourceCode.Workflow.Wizards.Forms.Pages
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public sealed partial class FinishPage : FormsPage
    {
        #region Constructors

        internal FinishPage()
        {
            InitializeComponent();
        }

        protected override void InitializeResources()
        {
            // The embedded PNG is converted to a bitmap and wrapped in a WPF ImageBrush before the
            // base resources are initialized.
            Background = new WinMediaImageBrush(CommonMethods.CreateBitmapFromSource(Images.SmartForms_Integration_Wizard, ImageFormat.Png));
            base.InitializeResources();
        }
        #endregion
    }
}
