using System.Windows.Controls;
namespace SourceCode.Workflow.Design.FormsGeneration 
{
	/// <summary>
	/// Image for 'FormsGeneration'.
	/// </summary>
	public partial class FormsGenerationEventImage:UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:FormsGenerationEventImage"/> class.
		/// </summary>
		public FormsGenerationEventImage() {
			// Loads the vector drawing declared in the matching XAML file.
			InitializeComponent();
		}
	}
}
