namespace SourceCode.WebDesigner.WebForms
{
    public partial class ErrorPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm ErrorDisplayPage;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorMessageNew;
    }
}
