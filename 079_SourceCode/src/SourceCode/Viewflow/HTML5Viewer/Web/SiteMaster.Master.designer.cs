namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public partial class SiteMaster
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl HeaderLogo;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor A1;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainHeaderContentPlaceholder;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder SystemInfoContentPlaceHolder;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder HomeContentPlaceHolder;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder LocalVariables;
    }
}
