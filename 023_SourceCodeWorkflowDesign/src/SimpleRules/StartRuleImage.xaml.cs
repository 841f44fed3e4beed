/*
 * Code-behind for the StartRuleImage user control, which only loads its XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.SimpleRules
{
	/// <summary>
	/// Interaction logic for StartRuleImage.xaml
	/// </summary>
	public partial class StartRuleImage : UserControl
	{
		public StartRuleImage()
		{
			this.InitializeComponent();
		}
	}
}
