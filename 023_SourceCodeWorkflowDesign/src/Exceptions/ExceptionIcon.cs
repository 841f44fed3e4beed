using System.Windows.Controls;
namespace SourceCode.Workflow.Design.Exceptions 
{
	/// <summary>
	/// Image for 'ExceptionIcon'.
	/// </summary>
	public partial class ExceptionIcon:UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:ExceptionIcon"/> class.
		/// </summary>
		public ExceptionIcon() {
			// Loads the vector drawing declared in ExceptionIcon.xaml.
			InitializeComponent();}
	}
}
