/*
 * Serves the action permissions page. It copies the action, category and application IDs from the
 * query string into hidden fields, lists the action's existing permissions in a table, and sets up
 * add and remove buttons and a user picker that call client script functions. If any of the three
 * IDs is missing, the response is cleared and ended with no page. Caching is disabled before the
 * page loads so the list reflects the current data.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.PageFramework;
using System.Xml;
using System.Configuration;
using System.Security.Principal;
using System.Web.Services;
using SourceCode.WorkSpace.Web.ApplicationFramework;

public class Administration_ActionPermissions : BaseForm
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected Management_Controls_TopButtonBar TopButtonBar1;
    protected System.Web.UI.HtmlControls.HtmlTable ActionPermissionTable;
    protected Management_Users Users1;
    protected System.Web.UI.HtmlControls.HtmlInputHidden txtApplicationID;
    protected System.Web.UI.HtmlControls.HtmlInputHidden txtCategoryID;
    protected System.Web.UI.HtmlControls.HtmlInputHidden txtActionID;

    /// <summary>
    /// Set only by GetLabels, as a side effect of reading the labels.
    /// </summary>
    public string defaultLabel = "";
    
    protected void Page_Load(object sender, System.EventArgs e)
    {
        TransformResourceToJSVar("Generic");

        System.Web.UI.ClientScriptManager clientScript = Page.ClientScript;
        // The file version is added to each script URL, so browsers fetch new script files when it
        // changes.
        clientScript.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        clientScript.RegisterClientScriptInclude("PageAJAX", "../Script/PageAJAX.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        clientScript.RegisterClientScriptInclude("Permissions", "../Script/ActionPermissions.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);

        string strActionID = "";

        // A missing query value stays an empty string, which sends the request to the else branch
        // below.
        if (Request.QueryString["ActionID"] != null)
        {
            strActionID = Request.QueryString["ActionID"].ToString();
        }
        
        txtActionID.Value = strActionID;

        string strCategoryID = "";

        if (Request.QueryString["CategoryID"] != null)
        {
            strCategoryID = Request.QueryString["CategoryID"].ToString();
        }

        txtCategoryID.Value = strCategoryID;

        string strApplicationID = "";

        if (Request.QueryString["ApplicationID"] != null)
        {
            strApplicationID = Request.QueryString["ApplicationID"].ToString();
        }

        txtApplicationID.Value = strApplicationID;

        // All three IDs must be non-empty before the table, buttons and user picker are set up.
        if (strApplicationID.Length > 0 && strCategoryID.Length > 0 && strActionID.Length > 0)
        {
            buildActionPermissionTable(strActionID);

            // The button bar holds parallel lists. Each button adds one item to every list in the
            // same order, so the lists stay aligned by index.
            TopButtonBar1._ID.Add("cmdAddPermissions");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../Images/add.gif");
            TopButtonBar1.Label.Add(GetGlobalResourceObject("ActionPermissions", "PermissionsAddButtonText").ToString());
            TopButtonBar1.OnClick.Add("javascript:addPermissions();");
            TopButtonBar1.IsSearch.Add(false);

            TopButtonBar1.ImagePath = "../";
            TopButtonBar1._ID.Add("cmdRemovePermissions");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../Images/search_cancel_dis.gif");
            TopButtonBar1.Label.Add(GetGlobalResourceObject("ActionPermissions", "PermissionsRemoveButtonText").ToString());
            TopButtonBar1.OnClick.Add("javascript:removePermissions();");
            TopButtonBar1.IsSearch.Add(false);

            // The HostingService and HostingServicePort settings must exist, because ToString on a
            // missing setting throws.
            Users1.HostServerName = System.Configuration.ConfigurationManager.AppSettings["HostingService"].ToString();
            Users1.HostServerPort = System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"].ToString();
            Users1.Domain = "";
            Users1.ShowUserFilter = true;
            Users1.ShowGroupFilter = true;
            Users1.ShowEmailFilter = true;
            Users1.ShowIncludeExclude = false ;
            Users1.IncludeFieldType = true;
            Users1.IsParentControl = false;
            Users1.IsRadio = false;
            Users1.RelativePath = "../";
            Users1.ShowRibbonBar = true;
            Users1.ExcludeGroups = true;
            Users1.DisableRoleSearch = true;
            Users1.ShowButton = false;
            Users1.IncludeObjectSID = true;
        }
        else
        {
            // Clears anything buffered and ends the response, so no markup is sent for an
            // incomplete request.
            Response.Clear();
            Response.End();            
        }
    }

    protected override void OnPreInit(System.EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;

        TransformResourceToJSVar("Generic");
        TransformResourceToJSVar("ActionPermissions", true);
    }


    /// <summary>
    /// Uses the same row layout as the AJAX handler, but adds rows to the page's existing
    /// ActionPermissionTable instead of a new table.
    /// </summary>
    private void buildActionPermissionTable(string ActionID)
    {
        SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework AppFramework = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();

        XmlDocument xdPermissions = AppFramework.ActionPermissionsGet(ActionID);

        if (xdPermissions.ChildNodes.Count > 0)
        {
            for (int x = 0; x < xdPermissions.ChildNodes[0].ChildNodes.Count; x++)
            {
                HtmlTableRow permissionRow = new HtmlTableRow();
                permissionRow.ID = "Permission_" + xdPermissions.ChildNodes[0].ChildNodes[x].Attributes["Name"].Value.ToString();
                
                HtmlTableCell userCell = new HtmlTableCell();
                userCell.InnerText = xdPermissions.ChildNodes[0].ChildNodes[x].Attributes["Name"].Value.ToString();
                userCell.Attributes.Add("onclick", "highlightPermission(event)");
                userCell.Attributes.Add("ID", xdPermissions.ChildNodes[0].ChildNodes[x].Attributes["ID"].Value.ToString());
                userCell.Style.Add("width", "51%");
                
                permissionRow.Cells.Add(userCell);

                userCell = new HtmlTableCell();
                userCell.InnerText = xdPermissions.ChildNodes[0].ChildNodes[x].Attributes["Type"].Value.ToString();

                permissionRow.Cells.Add(userCell);

                ActionPermissionTable.Rows.Add(permissionRow);
            }
        }
    }

    /// <summary>
    /// gets the labels from the user role manager and stores the default label
    /// </summary>
    private string[] GetLabels()
    {
        // Opens the user role manager, impersonating the Windows user unless the mode is "Forms".
        // It stores the default label name in defaultLabel and returns all labels, and the finally
        // block undoes impersonation and releases the connection even on failure.
        SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer userRoleSvr = null;
        System.Security.Principal.WindowsImpersonationContext ctx = null;
        try
        {
            userRoleSvr = new SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer();
            userRoleSvr.CreateConnection();

            if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                ctx = Impersonate();
            }

            userRoleSvr.Connection.Open(ConnectionClass.GetConnectionString(null, 0));

            defaultLabel = userRoleSvr.GetDefaultLabelName();
            string[] Labels = userRoleSvr.GetLabels();

            return Labels;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            // Restores the original identity before the connection is disposed.
            if (ctx != null) ctx.Undo();
            ConnectionClass.DisposeOfBaseApi(userRoleSvr);
        }
    }

    private System.Security.Principal.WindowsImpersonationContext Impersonate()
    {
        System.Security.Principal.IIdentity userCurrent = System.Web.HttpContext.Current.User.Identity;
        // The cast throws InvalidCastException when the current identity is not a Windows
        // identity, which is why callers skip this under Forms authentication.
        System.Security.Principal.WindowsIdentity windowsIdentity = (System.Security.Principal.WindowsIdentity)userCurrent;
        return windowsIdentity.Impersonate();
    }
}
