/*
 * Localises the create-user wizard's buttons. After an account is created, it builds that user's
 * default site map through ApplicationFramework, keyed by the membership provider's user key as
 * text. It then saves the Domain textbox value into the new user's profile when that value is not
 * empty. Continuing from the finished wizard sends the browser to the forms login page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Profile_Register : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        this.CreateUserWizard1.CancelButtonText = GetGlobalResourceObject("Profile", "CancelButtonText").ToString();
        this.CreateUserWizard1.CreateUserButtonText = GetGlobalResourceObject("Profile", "CreateUserButtonText").ToString();
    }
    protected void CreateUserWizard1_CreatedUser(object sender, EventArgs e)
    {
        try
        {
            //Add Default Site Structure
            SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework webParts = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();
            // CreatedUser fires after the provider has stored the account, so looking it up by the
            // wizard's user name finds the new user.
            webParts.UsersSystemSitemap(Membership.GetUser(this.CreateUserWizard1.UserName).ProviderUserKey.ToString());

            // save the profile
            TextBox tb = this.CreateUserWizard1.CreateUserStep.ContentTemplateContainer.FindControl("Domain") as TextBox;

            // An empty Domain leaves the profile unchanged and unsaved.
            if (!(tb.Text.Length == 0))
            {
                SourceCode.WorkSpace.Web.WebProfile p = SourceCode.WorkSpace.Web.WebProfile.GetProfile(CreateUserWizard1.UserName, true);
                p.Domain = tb.Text;
                p.Save();
            }
        }

        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {

        }

    }
    protected void CreateUserWizard1_CreatingUser(object sender, LoginCancelEventArgs e)
    {
    }
    protected void CreateUserWizard1_Continue(object sender, EventArgs e)
    {
        // LoginUrl is the login page set in the forms authentication configuration.
        Response.Redirect(FormsAuthentication.LoginUrl);
    }
}
