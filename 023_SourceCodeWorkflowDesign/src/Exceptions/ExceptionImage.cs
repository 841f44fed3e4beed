using System.Windows.Controls;
namespace SourceCode.Workflow.Design.Exceptions 
{
	/// <summary>
	/// Image for 'ExceptionImage'.
	/// </summary>
	public partial class ExceptionImage:UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:ExceptionImage"/> class.
		/// </summary>
		public ExceptionImage() {
			// Loads the vector drawing declared in ExceptionImage.xaml.
			InitializeComponent();}
	}
}
