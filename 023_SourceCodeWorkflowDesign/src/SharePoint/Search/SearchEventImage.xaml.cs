namespace SourceCode.Workflow.Design.SharePoint.Search
{
	/// <summary>
	/// Interaction logic for SearchEventImage.xaml
	/// </summary>
	
	public partial class SearchEventImage : System.Windows.Controls.UserControl
	{
		public SearchEventImage()
		{
			// Loads the XAML canvas; the named shapes exist only after this call.
			this.InitializeComponent();
		}
	}
}
