/*
 * Constructs the EqualIcon user control by loading its XAML-declared content.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.OperatorIcons
{
	public partial class EqualIcon : UserControl
	{
		public EqualIcon()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
