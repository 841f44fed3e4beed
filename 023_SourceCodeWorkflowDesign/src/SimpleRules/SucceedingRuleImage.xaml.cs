/*
 * Code-behind for the SucceedingRuleImage user control, which only loads its XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.SimpleRules
{
	/// <summary>
	/// Interaction logic for SucceedingRuleImage.xaml
	/// </summary>
	public partial class SucceedingRuleImage : UserControl
	{
		public SucceedingRuleImage()
		{
			this.InitializeComponent();
		}
	}
}
