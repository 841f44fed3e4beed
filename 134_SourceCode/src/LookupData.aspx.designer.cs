public partial class Management_Plugins_SmartBox_Pages_LookupData
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::wizardControls.wizardButton btnOK;
    protected global::wizardControls.wizardButton btnClose;
}
