namespace SourceCode.WorkSpace.Web
{
	public partial class Administration_Application
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.HtmlControls.HtmlTable ApplicationTable;
		protected System.Web.UI.HtmlControls.HtmlTable CategoryTable;
		protected System.Web.UI.HtmlControls.HtmlTable ActionTable;
		protected System.Web.UI.HtmlControls.HtmlTextArea txtApplicationDescription;
	}
}
