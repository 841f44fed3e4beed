using System.Windows;
using System.Windows.Controls;

using WizFramework = SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
  /// <summary>
  /// Interaction logic for MergeRulePage.xaml
  /// </summary>
  public partial class MergeRulePage : WizFramework.WizardPage
  {
    /// <summary>
    /// Loads the page's XAML content; the page's only element is the lbActivities list box.
    /// </summary>
    public MergeRulePage()
    {
      InitializeComponent();
    }
  }
}
