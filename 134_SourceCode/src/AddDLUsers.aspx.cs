/*
 * Sets up a page that hosts the UserFilter1 control, taking its server host and port from the
 * query string and keeping two more query-string values in public properties. The control is set
 * to show only the user filter and to use radio selection, and FindMethod names the client-side
 * function it calls. OnPreInit turns off client, proxy and server caching before the rest of the
 * page lifecycle runs. Impersonate can switch the thread to the requesting Windows account.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


using System.Security.Principal;

using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Management;
using SourceCode.Management;
using SourceCode.Framework;

public partial class Management_Plugins_SmartBox_Pages_AddDLUsers : System.Web.UI.Page
{
    private string _foreignKey;
    private string _systemName;

    public string SystemName
    {
        get { return this._systemName; }
        set { this._systemName = value; }
    }

    public string ForeignKey
    {
        get { return this._foreignKey; }
        set { this._foreignKey = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Both values come straight from the query string and are null when the parameter is
        // missing; nothing here checks them.
        ForeignKey = Request.QueryString["fkey"];
        SystemName = Request.QueryString["sysName"];

        UserFilter1.HostServerName = Request.QueryString["server"];
        UserFilter1.HostServerPort = Request.QueryString["port"];
        UserFilter1.ShowUserFilter = true;
        UserFilter1.ShowRoleFilter = false;
        UserFilter1.ShowGroupFilter = false;
        UserFilter1.ShowEmailFilter = false;
        UserFilter1.ShowIncludeExclude = false;
        UserFilter1.IsParentControl = false;
        UserFilter1.IncludeFieldType = false;
        UserFilter1.IsRadio = true;
        UserFilter1.FindMethod = "GetDLMappingUsers();";
        UserFilter1.RelativePath = "../../../../";
        UserFilter1.ShowRibbonBar = true;
        UserFilter1.HideSelectAndClear = true;
        UserFilter1.DisableRoleSearch = true;
    }

    #region private
    private WindowsImpersonationContext Impersonate()
    {
        IIdentity id = HttpContext.Current.User.Identity;
        WindowsIdentity wid;
        // The cast throws InvalidCastException when the request is not authenticated with a
        // Windows identity. The caller owns the returned context and must call Undo or Dispose on
        // it to restore the thread's identity.
        wid = (System.Security.Principal.WindowsIdentity)id;
        return wid.Impersonate();
    }
    #endregion

    #region private methods 
    protected override void OnPreInit(EventArgs e)
    {

        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        // An Expires of -1 marks the response as already expired, so it is fetched again each
        // time, along with the no-cache and no-store directives.
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }

    #endregion
}
