/*
 * Sets up the page for finding a user and editing that user's action task rights on one server.
 * Page_Load takes HostServerName and HostServerPort from the deserialized xdata parameter and
 * writes the breadcrumb, with its last part in a separate label. It configures UserFilter1 for
 * user and email search with a custom FindUsers() find call and adds Search and Save buttons.
 * OnPreInit turns off caching of the response.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using SourceCode.Management.Plugins.K2Server;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using System.Web.UI.HtmlControls;
using WSXML = SourceCode.WorkSpace.Web.Xml;
using WSBOL = SourceCode.WorkSpace.Web.BOL;
using K2 = SourceCode.Management.Plugins.K2Server;



public partial class Management_Plugins_K2Server_Pages_TaskRightsPerUser : System.Web.UI.Page
{
    #region Properties
    private string _hostServerName;
    private string _hostServerPort;

    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }

    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }
    #endregion
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Both keys are read with the dictionary indexer, so xdata must contain them.
        Dictionary<string, string> QueryString = Management.DeserializeQueryString(this.Request.QueryString["xdata"]);
        HostServerName = QueryString["HostServerName"];
        HostServerPort = QueryString["HostServerPort"];
        // A missing viewType is treated like Functional, leading with the HTML-encoded host:port.
        // The header ends in " > " because the final crumb goes into lblHeaderLink.
        if (Request.QueryString["viewType"] == "Functional" || Request.QueryString["viewType"] == null)
        {
            lblHeader.Text = HttpUtility.HtmlEncode(HostServerName + ":" + HostServerPort) + " > " + Resources.Management.bcWorkflowServer + " > " + Resources.Management.bcUsersGroups + " > ";
            lblHeaderLink.Text = Resources.Management.bcActionTaskRights;
        }
        else
        {
            lblHeader.Text = Resources.Management.bcWorkflowServer + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", HostServerName, HostServerPort)) + " > " + Resources.Management.bcUsersGroups + " > ";
            lblHeaderLink.Text = Resources.Management.bcActionTaskRights;
        }

        UserFilter1.HostServerName = HostServerName;
        UserFilter1.HostServerPort = HostServerPort;
        UserFilter1.ShowUserFilter = true;
        UserFilter1.ShowRoleFilter = false;
        UserFilter1.ShowGroupFilter = false;
        UserFilter1.ShowEmailFilter = true;
        UserFilter1.ShowIncludeExclude = false;
        UserFilter1.IsParentControl = true;
        UserFilter1.IncludeFieldType = true;
        UserFilter1.IsRadio = true;
        // With FindMethod assigned here, the null test below selects this string for the Search
        // button instead of the generated Find(...) call.
        UserFilter1.FindMethod = "FindUsers()";
        UserFilter1.RelativePath = "../../../../";
        UserFilter1.ShowRibbonBar = false;
        UserFilter1.ExcludeGroups = true;
        UserFilter1.SearchOnRoles = true;
        UserFilter1.DisableRoleSearch = true;
        UserFilter1.EnableContentPageLayout = true;
        UserFilter1.DisableGroupSearch = true;

        TopButtonBar1._ID.Add("btnAdd");
		TopButtonBar1.Image.Add("../../../Images/gosearch.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSearch);
        if (UserFilter1.FindMethod == null)
        {
            TopButtonBar1.OnClick.Add("javascript:Find('" + UserFilter1.IsParentControl.ToString() + "', '" + UserFilter1.IncludeFieldType.ToString() + "', '" + UserFilter1.IsRadio.ToString() + "');");
        }
        else
        {
            TopButtonBar1.OnClick.Add(UserFilter1.FindMethod);
        }
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnSave");
        // Save starts disabled, while Search is enabled.
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.OnClick.Add("javascript:SaveActionRights();");
        TopButtonBar1.Image.Add("../../../../Images/save.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSave);
        TopButtonBar1.IsSearch.Add(false);
    }

    /// <summary>
    /// Casts the current user's identity to WindowsIdentity, which throws InvalidCastException for
    /// a non-Windows identity, and returns the context from Impersonate. The caller must undo that
    /// context to return to the process identity.
    /// </summary>
    private WindowsImpersonationContext Impersonate()
    {
        IIdentity i = HttpContext.Current.User.Identity;
        WindowsIdentity wi = (WindowsIdentity)i;
        return wi.Impersonate();
    }

    protected override void OnPreInit(EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }
}
