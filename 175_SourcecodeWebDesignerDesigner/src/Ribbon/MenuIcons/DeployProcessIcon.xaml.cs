/*
 * WPF user control code-behind; its appearance comes solely from the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
  public partial class DeployProcessIcon : UserControl
  {
    /// <summary>
    /// Skipping InitializeComponent would leave this control with no content.
    /// </summary>
    public DeployProcessIcon() => this.InitializeComponent();
  }
}
