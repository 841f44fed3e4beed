// The controls of the page's markup (site/) that the code-behind uses.
public partial class Profile_CredentialPrompt
{
    protected global::System.Web.UI.WebControls.Label lblProvider;
    protected global::System.Web.UI.WebControls.TextBox txtUsername;
    protected global::System.Web.UI.WebControls.TextBox txtPassword;
}
