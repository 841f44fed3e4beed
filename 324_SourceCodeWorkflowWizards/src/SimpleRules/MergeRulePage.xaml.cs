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
    /// Nothing is set up here; the page's only element is the lbActivities list box.
    /// </summary>
    public MergeRulePage()
    {
    }
  }
}
