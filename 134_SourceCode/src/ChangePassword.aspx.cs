/*
 * Sets up the change-password page. When a PageID query value is present, it rebuilds the
 * navigation query string and shows a breadcrumb back to the page designer. It also points the
 * preferences link and the cancel button at that same context. Without a PageID, it hides both the
 * breadcrumb and the preferences link. In every case, the password control's labels and button
 * texts then come from the "Profile" global resources.
 */
using System;
using System.Web;
using SourceCode.Security.Web;
using System.Web.Security;

public partial class Profile_ChangePassword : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["PageID"] != null)
        {
            // Each value is URL-encoded separately, so an & or = inside a name cannot split the
            // rebuilt query string into extra parameters.
            String querystring = "PageID=" + HttpUtility.UrlEncode(Request.QueryString["PageID"]) + "&AppName=" + HttpUtility.UrlEncode(Request.QueryString["AppName"]) + "&CatName=" + HttpUtility.UrlEncode(Request.QueryString["CatName"]) + "&PageName=" + HttpUtility.UrlEncode(Request.QueryString["PageName"]);

            // All request values here are written as raw markup, so names are HTML-encoded and the
            // link query is attribute-encoded.
            tdNavLayout.InnerHtml = HttpUtility.HtmlEncode(Request.QueryString["AppName"]) + "&nbsp;>&nbsp;" + HttpUtility.HtmlEncode(Request.QueryString["CatName"]) + "&nbsp;>&nbsp;<a href='../PageDesigner/PageDesigner.aspx?" + HttpUtility.HtmlAttributeEncode(querystring) + "'>" + HttpUtility.HtmlEncode(Request.QueryString["PageName"]) + "</a>&nbsp;>&nbsp;Change Password";
            tdNavLayout.Attributes.Add("PageID", querystring);
            this.UserPreferenceLink.HRef = this.UserPreferenceLink.HRef + "?" + querystring;
            this.ChangePassword1.CancelDestinationPageUrl = "../PageDesigner/PageDesigner.aspx?" + querystring;
        }
        else
        {
            UserPreferenceLink.Style.Add("display", "none");
            tdNavLayout.Style.Add("display", "none");
        }

        // These lookups run on every request, postbacks included, whichever branch ran above.
        ChangePassword1.UserNameLabelText = GetGlobalResourceObject("Profile", "UserNameLabelText").ToString();
        ChangePassword1.PasswordLabelText = GetGlobalResourceObject("Profile", "PasswordLabelText").ToString();
        ChangePassword1.NewPasswordLabelText = GetGlobalResourceObject("Profile", "NewPasswordLabelText").ToString();
        ChangePassword1.ChangePasswordButtonText = GetGlobalResourceObject("Profile", "ChangePasswordButtonText").ToString();
        ChangePassword1.ConfirmNewPasswordLabelText = GetGlobalResourceObject("Profile", "ConfirmNewPasswordLabelText").ToString();
        ChangePassword1.CancelButtonText = GetGlobalResourceObject("Profile", "CancelButtonText").ToString();
        ChangePassword1.ChangePasswordTitleText = GetGlobalResourceObject("Profile", "ChangePasswordTitleText").ToString();
    }
}
