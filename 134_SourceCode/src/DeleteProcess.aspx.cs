/*
 * Reads the process version, process set ID, host server name and port, process name and folder
 * from the query string on the first request. It then adds two buttons to the top button bar: one
 * calls the client-side GetProcessDefinitionDeleteDependencyList function and the other calls
 * ConfirmDeleteProcess. The properties are plain auto-properties, so their values last only for
 * the request that sets them.
 */
#region using
using System;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.BOL;
#endregion

public partial class Management_Plugins_K2Server_Pages_DeleteProcess : System.Web.UI.Page
{
    #region Properties
    public int ProcessVersion { get; set; }
    public int ProcessDefaultVersion { get; set; }
    public int ProcessSetID { get; set; }
    public int ProcessID { get; set; }
    public string HostServerName { get; set; }
    public string HostServerPort { get; set; }

    public string ProcessFolder { get; set; }
    public string ProcessName { get; set; }
    #endregion
    #region Events Load
    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs only on the first request; on a postback nothing is read and no button is added.
        if (this.Page.IsPostBack == false)
        {
            // Convert.ToInt32 returns 0 when the parameter is absent (null) but throws
            // FormatException on non-numeric text such as "abc".
            ProcessVersion = Convert.ToInt32(Request.QueryString["version"]);
            ProcessSetID = Convert.ToInt32(Request.QueryString["procsetid"]);

            HostServerName = Request.QueryString["hostservername"];
            HostServerPort = Request.QueryString["hostserverport"];
            ProcessName = Request.QueryString["processname"];
            // Only the folder is URL-decoded here; the other values are used exactly as the query
            // string collection returns them.
            ProcessFolder = HttpUtility.UrlDecode(Request.QueryString["processfolder"]);

            // Each button adds one entry to each of the six lists, so the lists keep equal counts.
            // A new button needs one entry in all six.
            TopButtonBar1._ID.Add("btnShowDependencies");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../Images/ShowDependency16.gif");
            TopButtonBar1.Label.Add(GetGlobalResourceObject("Management", "btnShowDependencies").ToString());
            TopButtonBar1.OnClick.Add("javascript:GetProcessDefinitionDeleteDependencyList()");
            TopButtonBar1.IsSearch.Add(false);

            TopButtonBar1._ID.Add("btnDeleteProcess");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../Images/Delete16.gif");
            TopButtonBar1.Label.Add(GetGlobalResourceObject("Management", "btnDeleteProcessSet").ToString());
            TopButtonBar1.OnClick.Add("javascript:ConfirmDeleteProcess()");
            TopButtonBar1.IsSearch.Add(false);
        }
    }

    #endregion
}
