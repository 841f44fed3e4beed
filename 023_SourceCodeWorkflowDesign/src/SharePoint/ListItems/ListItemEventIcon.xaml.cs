namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ListItemEventIcon.xaml
	/// </summary>
	public partial class ListItemEventIcon : UserControl
	{
		/// <summary>
		/// Loads the vector layout declared in the XAML.
		/// </summary>
		public ListItemEventIcon()
		{
			this.InitializeComponent();
		}
	}
}
