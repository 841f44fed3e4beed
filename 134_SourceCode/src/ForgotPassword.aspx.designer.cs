// The controls of the page's markup (site/) that the code-behind uses.
public partial class Profile_ForgotPassword
{
    protected global::System.Web.UI.WebControls.PasswordRecovery PasswordRecovery1;
}
