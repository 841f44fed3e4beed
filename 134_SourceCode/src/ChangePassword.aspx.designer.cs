// The controls of the page's markup (site/) that the code-behind uses.
public partial class Profile_ChangePassword
{
    protected global::System.Web.UI.WebControls.ChangePassword ChangePassword1;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdNavLayout;
    protected global::System.Web.UI.HtmlControls.HtmlAnchor UserPreferenceLink;
}
