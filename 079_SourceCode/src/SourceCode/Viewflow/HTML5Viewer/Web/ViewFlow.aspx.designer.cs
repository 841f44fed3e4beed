namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public partial class ViewFlow
    {
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden WebSiteUrl;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden WebServiceURL;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden InstanceID;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden ViewFlowRefreshTime;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden ErrorMessage;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden Version;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden DateCulture;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden TimeCulture;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden LanguageCulture;
    }
}
