public partial class Management_Plugins_SmartBox_Pages_AddDLUsers
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::Management_UserFilter UserFilter1;
}
