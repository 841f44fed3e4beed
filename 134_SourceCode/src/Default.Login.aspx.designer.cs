// The controls of the page's markup (site/) that the code-behind uses.
public partial class _Default
{
    protected global::System.Web.UI.WebControls.Login Login1;
}
