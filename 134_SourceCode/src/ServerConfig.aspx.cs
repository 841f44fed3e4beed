/*
 * Shows the server configuration page only to administrators of the target server. Page_Load reads
 * HostServerName and HostServerPort from the deserialized xdata parameter. CheckRights then asks
 * WorkflowManagement whether the current user is an admin and redirects to the error page if not,
 * or if the check fails. Afterwards Page_Load writes the breadcrumb and adds a Save button that
 * calls the client script SaveServerConfig.
 */
using System;
using System.Web;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web.UI.HtmlControls;
using SourceCode.Security.UserRoleManager.Management.Common;
using SourceCode.Security.UserRoleManager.Management;
using WSBOL = SourceCode.WorkSpace.Web.BOL;
using wsbol = SourceCode.WorkSpace.Web.BOL;
using WSXML = SourceCode.WorkSpace.Web.Xml;
using K2 = SourceCode.Management.Plugins.K2Server;

public partial class Management_Plugins_K2Server_Pages_ServerConfig : System.Web.UI.Page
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

    /// <summary>
    /// Cache for ProductVersion; string.Empty means it has not been computed yet.
    /// </summary>
    string productVersion = string.Empty;
    /// <summary>
    /// Returns the product version
    /// </summary>
    public string ProductVersion
    {
        // Reads AssemblyFileVersionAttribute from the assembly holding this page code and keeps
        // its Version in productVersion. When no attribute is found the field stays empty, so the
        // lookup repeats on each read and the result is an empty string, never null.
        get
        {
            if (productVersion == string.Empty)
            {
                System.Reflection.Assembly SmartObjectClientServerAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                if (SmartObjectClientServerAssembly != null)
                {
                    object[] objCustom = SmartObjectClientServerAssembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
                    if (objCustom != null && objCustom.Length > 0)
                    {
                        productVersion = ((System.Reflection.AssemblyFileVersionAttribute)objCustom[0]).Version;
                    }
                    if (string.IsNullOrEmpty(productVersion))
                    {
                        productVersion = string.Empty;
                    }
                }
            }
            return productVersion;
        }
    }


    #endregion

    protected void Page_Load(object sender, System.EventArgs e)
    {

        Dictionary<string, string> QueryString = Management.DeserializeQueryString(this.Request.QueryString["xdata"]);

        // The dictionary indexer throws KeyNotFoundException if xdata lacks either key.
        HostServerName = QueryString["HostServerName"];
        HostServerPort = QueryString["HostServerPort"];

        // Must run after the host values are set, since CheckRights connects to that server. Its
        // bool result is ignored because a failed check is handled by redirecting.
        CheckRights();

        if (Request.QueryString["viewType"] == "Functional")
        {
            lblHeader.Text = HttpUtility.HtmlEncode(HostServerName + ":" + HostServerPort) + " > " + Resources.Management.bcWorkflowServer + " > " + "Configuration Settings";
        }
        else
        {
            lblHeader.Text = Resources.Management.bcWorkflowServer + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", HostServerName, HostServerPort)) + " > " + "Configuration Settings";
        }

        TopButtonBar1._ID.Add("btnSave");
        TopButtonBar1.Image.Add("../../../../Images/save.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSave);
        TopButtonBar1.OnClick.Add("javascript:SaveServerConfig();");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.IsSearch.Add(false);

    }
    private bool CheckRights()
    {
        bool isAdmin = false;
        try
        {
            // The using block disposes the management connection before the rights decision is
            // acted on.
            using (wsbol.WorkflowManagement WFMGMT = new wsbol.WorkflowManagement(HostServerName, HostServerPort))
            {
                isAdmin = WFMGMT.IsCurrentUserAdmin();
            }
            if (!isAdmin)
            {
                // Thrown so the non-admin case shares the catch below. That catch redirects with
                // the message, encoded by EncodeText.Encode64, in the ErrorMessage parameter.
                throw new Exception("Administrator rights are required to access this page.");
            }
        }
        catch (Exception ex)
        {
            this.Response.Redirect("~/GenericError.aspx?ErrorMessage=" + EncodeText.Encode64(ex.Message));
        }
        return isAdmin;
    }
}
