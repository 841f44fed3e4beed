/*
 * Code-behind for a WPF user control whose constructor only loads the control's XAML markup
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.SimpleRules
{
	/// <summary>
	/// Interaction logic for DestinationRulePropertyWizardImage.xaml
	/// </summary>
	public partial class DestinationRulePropertyWizardImage : UserControl
	{
		public DestinationRulePropertyWizardImage()
		{
			this.InitializeComponent();
		}
	}
}
