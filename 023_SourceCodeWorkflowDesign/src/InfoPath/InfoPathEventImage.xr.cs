/*
 * Code-behind for a WPF user control whose constructor builds its markup-defined content via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
namespace SourceCode.Workflow.Design.InfoPath
{
  public partial class InfoPathClientEventImage : UserControl
  {
    public InfoPathClientEventImage()
    {
      // Required to initialize variables
      InitializeComponent();
    }
  }
}
