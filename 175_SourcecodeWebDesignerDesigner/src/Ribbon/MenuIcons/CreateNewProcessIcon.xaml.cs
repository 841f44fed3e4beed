/*
 * WPF code-behind whose only work is loading this user control's XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
  public partial class CreateNewProcessIcon : UserControl
  {
    /// <summary>
    /// Without InitializeComponent the XAML-defined content is never built.
    /// </summary>
    public CreateNewProcessIcon() => this.InitializeComponent();
  }
}
