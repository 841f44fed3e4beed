public partial class Management_Plugins_SmartBox_Pages_AddUsers
{
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::Management_Users Users1;
}
