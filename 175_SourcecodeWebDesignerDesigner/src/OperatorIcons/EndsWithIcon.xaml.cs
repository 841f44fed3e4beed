/*
 * Constructs the EndsWithIcon user control by loading its XAML-declared content.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.OperatorIcons
{
	public partial class EndsWithIcon : UserControl
	{
		public EndsWithIcon()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
