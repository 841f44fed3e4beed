/*
 * Code-behind for a WPF user control that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
  public partial class ExitIcon : UserControl
  {
    /// <summary>
    /// Constructs the content declared in the accompanying XAML.
    /// </summary>
    public ExitIcon() => this.InitializeComponent();
  }
}
