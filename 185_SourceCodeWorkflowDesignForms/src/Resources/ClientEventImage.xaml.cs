/*
 * Code-behind for a XAML image control; construction only loads its markup.
 */
using System.Windows.Controls;

namespace SourceCode.Workflow.Design.Forms.Resources
{
	public partial class ClientEventImage : UserControl
	{
		public ClientEventImage()
		{
			this.InitializeComponent();
		}
	}
}
