using System.Windows.Controls;
namespace SourceCode.Workflow.Design.Escalations 
{
	/// <summary>
	/// Image for 'EscalationIcon'.
	/// </summary>
	public partial class EscalationIcon:UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:EscalationIcon"/> class.
		/// </summary>
		public EscalationIcon() {
			// Loads the vector drawing declared in EscalationIcon.xaml.
			InitializeComponent();
		}
	}
}
