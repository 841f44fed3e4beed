public partial class Management_Controls_Default
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
