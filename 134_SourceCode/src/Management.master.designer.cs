public partial class Management_Controls_Management
{
    protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder HeaderSection;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder ToolBarHolder;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder FilterCriteriaBar;
}
