namespace SourceCode.Forms.UserControls
{
    public partial class UserAvatar
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl MainControl;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl AvatarName;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl AvatarImageSmall;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl LblDisplayName;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl LblEmail;

        protected global::SourceCode.Forms.Web.Controls.Button EmailLink;

        protected global::SourceCode.Forms.Web.Controls.Button LogoutLink;
    }
}
