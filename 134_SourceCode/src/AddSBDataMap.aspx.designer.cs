public partial class Management_Plugins_SmartBox_Pages_AddSBDataMap
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
