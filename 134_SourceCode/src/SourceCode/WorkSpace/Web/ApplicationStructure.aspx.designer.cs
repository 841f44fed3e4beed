namespace SourceCode.WorkSpace.Web
{
	public partial class Administration_ApplicationStructure
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.HtmlControls.HtmlTable CategoryTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden selectedApp;
	}
}
