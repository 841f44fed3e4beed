/*
 * Sets up the page that manages the environments of one template. Page_Load decodes the "xdata"
 * query value into an EnvironmentUnpackageData and copies the server, template and domain values
 * onto page properties. It then registers the Add, Edit and Delete buttons on TopButtonBar1 and
 * writes a breadcrumb ending in the environment-management header. Any exception is logged and not
 * rethrown.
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

public class Management_Plugins_EnvironmentLibrary_Pages_EnvironmentMgmnt : System.Web.UI.Page
{
    protected HtmlHead Head1;
    protected HtmlForm form1;
    protected Label lblEnvironmentManagement;
    protected Management_Controls_TopButtonBar TopButtonBar1;

    #region Variables

    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _domain;
    private string _templateId;
    private string _templateName;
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
    /// TemplateId
    /// </summary>
    public string TemplateId
    {
        get
        {
            return _templateId;
        }
        set
        {
            _templateId = value;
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

    /// <summary>
    /// TemplateName
    /// </summary>
    public string TemplateName
    {
        get
        {
            return _templateName;
        }
        set
        {
            _templateName = value;
        }
    }
    #endregion

    #region Page_Load

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {

            // When "xdata" is missing or empty, every property stays null. The buttons and a
            // breadcrumb starting with ":" are still produced.
            if (!String.IsNullOrEmpty(Request.QueryString["xdata"]))
            {
                Dictionary<string, string> queryString = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                EnvironmentUnpackageData data = new EnvironmentUnpackageData(queryString);
                ServerName = data.ServerName;
                ServerPort = data.ServerPort;
                ConnString = data.ConnString;
                TemplateId = data.TemplateId;
                TemplateName = data.TemplateName;
                Domain = data.Domain;
            }

            // The six TopButtonBar lists get one entry per button, in the same order. All six Add
            // calls for a button must stay together so the entries at each position belong to one
            // button.
            TopButtonBar1._ID.Add("btnAdd");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/add.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnAdd);
            TopButtonBar1.OnClick.Add("javascript:showAddEnvironmentPopup()");
            TopButtonBar1.IsSearch.Add(false);


            TopButtonBar1._ID.Add("btnEdit");
            // Edit and Delete start with "disabled", while Add starts with an empty string and is
            // enabled.
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/edit.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnEdit);
            TopButtonBar1.OnClick.Add("javascript:showEditEnvironmentPopup()");
            TopButtonBar1.IsSearch.Add(false);


            TopButtonBar1._ID.Add("btnDelete");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/delete.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnDelete);
            TopButtonBar1.OnClick.Add("javascript:DeleteEnvironment()");
            TopButtonBar1.IsSearch.Add(false);


            // The server name, port and template name are HTML-encoded, and the resource headers
            // are not. For server "srv" and port "5555" the label begins "srv:5555 > ". A missing
            // resource key makes ToString throw, which the catch below handles.
            lblEnvironmentManagement.Text = HttpUtility.HtmlEncode(string.Format("{0}:{1}", ServerName, ServerPort)) + " > " + GetGlobalResourceObject("Management", "hdrEnvironmentLibrary").ToString() + " > " + HttpUtility.HtmlEncode(TemplateName) + " > " + GetGlobalResourceObject("Management", "hdrEnvironmentManagement").ToString();
        }
        catch (Exception ex)
        {
            // Logs only the exception message under the "Manage Environments" action. Nothing is
            // shown to the user from here.
            Logging.WriteToLog(Logging.CategoryType.Application, "Environment Library Management", "Manage Environments", ex.Message, Logging.LogType.Error);
        }
    }

    #endregion
}
