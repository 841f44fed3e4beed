/*
 * Code-behind for a WPF user control; the constructor just loads its XAML markup via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.SimpleRules
{
	/// <summary>
	/// Interaction logic for PreceedingRuleImage.xaml
	/// </summary>
	public partial class PreceedingRuleImage : UserControl
	{
		public PreceedingRuleImage()
		{
			InitializeComponent();
		}
	}
}
