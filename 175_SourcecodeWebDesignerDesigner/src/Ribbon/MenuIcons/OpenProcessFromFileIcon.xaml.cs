/*
 * A WPF user control whose visuals come entirely from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
	public partial class OpenProcessFromFileIcon : UserControl
	{
		public OpenProcessFromFileIcon()
		{
			// Loads the XAML-defined content; without this call the control shows nothing.
			this.InitializeComponent();
		}
	}
}
