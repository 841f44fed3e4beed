/*
 * Code-behind for a WPF user control; the constructor just loads its XAML markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.SimpleRules
{
	/// <summary>
	/// Interaction logic for LineRulePropertyIcon.xaml
	/// </summary>
	public partial class LineRulePropertyIcon : UserControl
	{
		public LineRulePropertyIcon()
		{
			InitializeComponent();
		}
	}
}
