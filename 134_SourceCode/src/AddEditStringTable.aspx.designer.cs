// The controls of the page's markup (site/) that the code-behind uses.
public partial class Management_Plugins_K2Server_Pages_AddEditStringTable
{
    protected global::System.Web.UI.WebControls.TextBox txtName;
    protected global::System.Web.UI.WebControls.TextBox txtValue;
}
