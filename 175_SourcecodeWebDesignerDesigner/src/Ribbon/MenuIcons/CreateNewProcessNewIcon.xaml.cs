/*
 * WPF code-behind that only loads this user control's XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
  public partial class CreateNewProcessNewIcon : UserControl
  {
    /// <summary>
    /// InitializeComponent must run here so the markup's content exists before display.
    /// </summary>
    public CreateNewProcessNewIcon() => this.InitializeComponent();
  }
}
