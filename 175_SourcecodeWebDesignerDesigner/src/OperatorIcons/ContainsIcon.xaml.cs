/*
 * Constructs the ContainsIcon user control by loading its XAML-declared content.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.OperatorIcons
{
	public partial class ContainsIcon : UserControl
	{
		public ContainsIcon()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
