/*
 * Code-behind for the data fields menu icon; InitializeComponent loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.MenuIcons
{
	public partial class DatafieldsIcon
	{
		public DatafieldsIcon()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
