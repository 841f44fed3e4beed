/*
 * Code-behind for a button control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class LookInSearchCloseButton : UserControl
	{
		public LookInSearchCloseButton()
		{
			this.InitializeComponent();
		}
	}
}
