// The controls of the page's markup (site/) that the code-behind uses.
public partial class Management_Plugins_K2Server_Pages_ActInstRights
{
    protected global::Management_UserFilter UserFilter1;
}
