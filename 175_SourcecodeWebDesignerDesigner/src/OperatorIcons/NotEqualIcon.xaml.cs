/*
 * Constructs the NotEqualIcon user control by loading its XAML-declared content.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.OperatorIcons
{
	public partial class NotEqualIcon : UserControl
	{
		public NotEqualIcon()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
