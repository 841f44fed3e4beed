// The controls of the page's markup (site/) that the code-behind uses.
public partial class Management_Plugins_K2Server_Pages_AddUsers
{
    protected global::Management_Users Users1;
}
