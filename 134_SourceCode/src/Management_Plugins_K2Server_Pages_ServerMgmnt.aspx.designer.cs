// The controls of the page's markup (site/) that the code-behind uses.
public partial class Management_Plugins_K2Server_Pages_ServerMgmnt
{
    protected global::System.Web.UI.WebControls.Label lblPageDesc;
    protected global::Management_Controls_TopButtonBar TopButtonBar1;
}
