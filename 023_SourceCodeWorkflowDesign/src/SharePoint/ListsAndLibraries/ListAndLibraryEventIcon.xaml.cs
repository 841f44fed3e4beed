/*
 * User control used as the event's designer icon through the K2Image attribute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.SharePoint.ListsAndLibraries
{
  public partial class ListAndLibraryEventIcon : UserControl
  {
    public ListAndLibraryEventIcon()
    {
      // Loads the control's XAML-defined content.
      this.InitializeComponent();
    }
  }
}
