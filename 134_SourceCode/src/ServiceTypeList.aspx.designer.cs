public partial class Management_Plugins_SmartObjects_Pages_ServiceTypeList
{
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::Management_Controls_TopButtonBar TopButtonBar1;
}
