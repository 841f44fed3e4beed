public partial class Management_Controls_Header
{
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::Management_Controls_TopButtonBar TopButtonBar1;
}
