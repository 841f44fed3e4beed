// The controls of the page's markup (site/) that the code-behind uses.
public partial class Management_Plugins_SmartObjects_Pages_ServiceInstanceConfig
{
    protected global::System.Web.UI.HtmlControls.HtmlSelect selAuthMode;
    protected global::System.Web.UI.HtmlControls.HtmlSelect selAuthRes;
}
