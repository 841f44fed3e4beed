/*
 * Fills ListBox1 with the database names that WorkflowManagement.GetListOfDatabases returns for
 * the host server and port given in the query string. The type query value is exposed through the
 * Type property. Any failure is thrown on to the caller instead of being shown on the page.
 */
using System;
using System.Web;
using System.Collections.Generic;
using SourceCode.WorkSpace.Web.BOL;
using System.Web.UI.WebControls;

public partial class Management_Plugins_K2Server_Pages_ArchiveSelectDB : System.Web.UI.Page
{
    private string _hostServerName;
    private string _hostServerPort;
    private string _type;

    public string Type
    {
        get { return _type; }
        set { _type = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Type = Request.QueryString["type"];

        try
        {
            List<string> returnValue = null;
            _hostServerName = Request.QueryString["HostServerName"];
            _hostServerPort = Request.QueryString["HostServerPort"];
            using (WorkflowManagement wfMgmt = new WorkflowManagement(_hostServerName, _hostServerPort))
            {
                // The list is taken out before the management object is disposed, so binding
                // happens after the connection is closed.
                returnValue = wfMgmt.GetListOfDatabases();
            }
            ListBox1.DataSource = returnValue;
            ListBox1.DataBind();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
}
