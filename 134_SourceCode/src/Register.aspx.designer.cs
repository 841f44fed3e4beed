// The controls of the page's markup (site/) that the code-behind uses.
public partial class Profile_Register
{
    protected global::System.Web.UI.WebControls.CreateUserWizard CreateUserWizard1;
}
