namespace SourceCode.Workflow.Wizards.Forms.Pages
{
  using System.Drawing.Imaging;
  using System.Windows.Media;
  using SourceCode.Workflow.Wizards.Forms.Resources;
  using SourceCode.Workflow.WizardFramework;
  using SourceCode.Workflow.WizardFramework.Controls;

  /// <summary>
  /// Interaction logic for WelcomePage.xaml.
  /// </summary>
  public sealed partial class WelcomePage : FormsPage
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="WelcomePage"/> class.
    /// </summary>
    internal WelcomePage()
    {
      this.InitializeComponent();
    }

    protected override void InitializeResources()
    {
      // The background image is set before the base call so it is in place before any shared
      // resources are applied.
      this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(Images.SmartForms_Integration_Wizard, ImageFormat.Png));
      base.InitializeResources();
    }
  }
}
