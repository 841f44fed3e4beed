/*
 * Code-behind for a WPF user control that loads its markup when constructed.
 */
#pragma warning disable 1591

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
	public partial class PublishingServerIcon : System.Windows.Controls.UserControl
	{
		public PublishingServerIcon()
		{
			this.InitializeComponent();
		}
	}
}
