namespace SourceCode.Viewflow.SLViewer.Web
{
    public partial class ViewFlow
    {
        protected global::System.Web.UI.HtmlControls.HtmlInputControl Version;

        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden WebSiteUrl;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden WebServiceURL;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden InstanceID;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden K2Server;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden HostServer;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden HostServerPort;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden ViewType;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden ViewFlowRefreshTime;
    }
}
