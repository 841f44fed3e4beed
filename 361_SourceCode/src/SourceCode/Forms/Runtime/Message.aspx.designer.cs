namespace SourceCode.Forms.Runtime
{
    public partial class Message
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl MessageHeading;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl MessageBody;
    }
}
