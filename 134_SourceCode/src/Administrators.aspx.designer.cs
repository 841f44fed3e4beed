public partial class Management_Plugins_OutOfOffice_Pages_Administrators
{
    protected global::System.Web.UI.HtmlControls.HtmlForm FormAdministrators;
    protected global::System.Web.UI.WebControls.Label lblProcName;
    protected global::Management_Controls_TopButtonBar TopButtonBar1;
    protected global::System.Web.UI.WebControls.Panel OOOEditScreenHolder;
}
