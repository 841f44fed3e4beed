public partial class Management_Plugins_SmartObjects_Pages_ServiceTypeMgmnt
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
