/*
 * Code-behind for the delete menu icon; InitializeComponent loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.MenuIcons
{
	public partial class DeleteIcon
	{
		public DeleteIcon()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
