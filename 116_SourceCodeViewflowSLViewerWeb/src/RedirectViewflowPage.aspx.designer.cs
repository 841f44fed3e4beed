namespace SourceCode.Viewflow.SLViewer.Web
{
    public partial class RedirectViewflow
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Button WebViewButton;

        protected global::System.Web.UI.WebControls.Button ProcessViewButton;
    }
}
