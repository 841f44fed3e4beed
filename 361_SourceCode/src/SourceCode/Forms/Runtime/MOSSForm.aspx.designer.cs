namespace SourceCode.Forms.Runtime
{
    public partial class MOSSForm
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlIframe iframeRuntimeForm;
    }
}
