/*
 * Code-behind for a WPF user control that adds no logic beyond its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
  public partial class DeleteProcessIcon : UserControl
  {
    /// <summary>
    /// Builds the XAML-defined visual tree when the control is created.
    /// </summary>
    public DeleteProcessIcon() => this.InitializeComponent();
  }
}
