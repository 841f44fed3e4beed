namespace SourceCode.WebDesigner.WebForms
{
    public partial class DownloadPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
