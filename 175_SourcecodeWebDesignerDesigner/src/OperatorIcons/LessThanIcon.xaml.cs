/*
 * Constructs the LessThanIcon user control by loading its XAML-declared content.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.OperatorIcons
{
	public partial class LessThanIcon : UserControl
	{
		public LessThanIcon()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
