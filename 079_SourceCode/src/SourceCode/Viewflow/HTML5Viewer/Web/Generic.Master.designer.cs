namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public partial class Generic
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MetaPlaceHolder;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder PageContent;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder PageVariables;
    }
}
