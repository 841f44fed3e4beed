/*
 * Sets up the field-type management page, which works at server level only. Page_Load decodes the
 * "xdata" query value into an EnvironmentUnpackageData and keeps just the server name, port,
 * connection string and domain. It then registers the Add, Edit and Delete buttons and writes a
 * breadcrumb with no template or environment level. Exceptions are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Management.Plugins.EnvironmentLibrary;

public class Management_Plugins_EnvironmentLibrary_Pages_FieldTypeMgmnt : System.Web.UI.Page
{
    protected HtmlHead Head1;
    protected HtmlForm form1;
    protected Label lblFieldTypeManagement;
    protected Management_Controls_TopButtonBar TopButtonBar1;

    #region Variables

    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _domain;
    #endregion

    #region Methods

    /// <summary>
    /// Domain
    /// </summary>
    public string Domain
    {
        get
        {
            return _domain;
        }
        set
        {
            _domain = value;
        }
    }

    /// <summary>
    /// ConnString
    /// </summary>
    public string ConnString
    {
        get
        {
            return _connString;
        }
        set
        {
            _connString = value;
        }
    }

    /// <summary>
    /// ServerPort
    /// </summary>
    public string ServerPort
    {
        get
        {
            return _serverPort;
        }
        set
        {
            _serverPort = value;
        }
    }

    /// <summary>
    /// ServerName
    /// </summary>
    public string ServerName
    {
        get
        {
            return _serverName;
        }
        set
        {
            _serverName = value;
        }
    }
    #endregion

    #region Page_Load

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {

            // If "xdata" is missing or empty, the properties stay null and the label starts with
            // ":".
            if (!String.IsNullOrEmpty(Request.QueryString["xdata"]))
            {
                Dictionary<string, string> queryString = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                EnvironmentUnpackageData data = new EnvironmentUnpackageData(queryString);
                ServerName = data.ServerName;
                ServerPort = data.ServerPort;
                ConnString = data.ConnString;
                Domain = data.Domain;
            }

            // One entry per button goes into each of the six TopButtonBar lists, in the same
            // order. Edit and Delete below start with "disabled", and Add starts enabled with "".
            TopButtonBar1._ID.Add("btnAdd");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/add.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnAdd);
            TopButtonBar1.OnClick.Add("javascript:showAddFieldTypePopup()");
            TopButtonBar1.IsSearch.Add(false);


            TopButtonBar1._ID.Add("btnEdit");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/edit.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnEdit);
            TopButtonBar1.OnClick.Add("javascript:showEditFieldTypePopup()");
            TopButtonBar1.IsSearch.Add(false);


            TopButtonBar1._ID.Add("btnDelete");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/delete.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnDelete);
            TopButtonBar1.OnClick.Add("javascript:DeleteFieldType()");
            TopButtonBar1.IsSearch.Add(false);


            // Only the server and port are HTML-encoded. For "srv" and "5555" the label reads
            // "srv:5555 > [library header] > [field type header]".
            lblFieldTypeManagement.Text = HttpUtility.HtmlEncode(string.Format("{0}:{1}", ServerName, ServerPort)) + " > " + GetGlobalResourceObject("Management", "hdrEnvironmentLibrary").ToString() + " > " + GetGlobalResourceObject("Management", "hdrFieldTypeManagement").ToString();
        }
        catch (Exception ex)
        {
            // Records only ex.Message under "Field Type Management". Nothing is rethrown, and the
            // page still renders.
            Logging.WriteToLog(Logging.CategoryType.Application, "Environment Library Management", "Field Type Management", ex.Message, Logging.LogType.Error);
        }
    }

    #endregion
}
