/*
 * User control whose content comes from its XAML markup, with no added logic.
 */
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
  public partial class RequiredField : UserControl
  {
    /// <summary>
    /// Named XAML elements stay null until InitializeComponent runs.
    /// </summary>
    public RequiredField()
    {
      // Required to initialize variables
      InitializeComponent();
    }
  }
}
