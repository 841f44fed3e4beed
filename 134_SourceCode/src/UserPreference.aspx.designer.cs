// The controls of the page's markup (site/) that the code-behind uses.
public partial class Profile_UserPreference
{
    protected global::System.Web.UI.HtmlControls.HtmlTable tblUserPreference;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdNavLayout;
    protected global::System.Web.UI.WebControls.Label lblPageName;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdSelectApp;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdSelectCategory;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdSelectAction;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdSelectLayout;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdSelectPart;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdSelectModes;
    protected global::System.Web.UI.HtmlControls.HtmlTableRow ChangePasswordRow;
    protected global::System.Web.UI.HtmlControls.HtmlAnchor ChangePasswordLink;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden DefaultApp;
}
