/*
 * Sets up the field-management page. The same page serves both a template and a single environment
 * within it. Page_Load decodes the "xdata" query value into an EnvironmentUnpackageData and copies
 * the server, environment, template and domain values onto page properties. It sets
 * IsTemplateContainer to true when no environment id came in. That flag then picks which
 * breadcrumb is written after the Add, Edit and Delete buttons are registered. Exceptions are
 * logged and not rethrown.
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

public class Management_Plugins_EnvironmentLibrary_Pages_FieldMgmnt : System.Web.UI.Page
{
    protected HtmlHead Head1;
    protected HtmlForm form1;
    protected Label lblFieldManagement;
    protected Management_Controls_TopButtonBar TopButtonBar1;

    #region Variables

    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _domain;
    private string _environmentId;
    private string _environmentName;
    private string _templateId;
    private string _templateName;
    /// <summary>
    /// Stays false by default when "xdata" is absent, so the page then takes the environment branch
    /// of the breadcrumb, with an empty environment name.
    /// </summary>
    private bool _isTemplateContainer;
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

    /// <summary>
    /// EnvironmentId
    /// </summary>
    public string EnvironmentId
    {
        get
        {
            return _environmentId;
        }
        set
        {
            _environmentId = value;
        }
    }

    /// <summary>
    /// EnvironmentName
    /// </summary>
    public string EnvironmentName
    {
        get
        {
            return _environmentName;
        }
        set
        {
            _environmentName = value;
        }
    }

    /// <summary>
    /// IsTemplateContainer
    /// </summary>
    public bool IsTemplateContainer
    {
        get { return _isTemplateContainer; }
        set { _isTemplateContainer = value; }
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

            if (!String.IsNullOrEmpty(Request.QueryString["xdata"]))
            {
                Dictionary<string, string> queryString = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                EnvironmentUnpackageData data = new EnvironmentUnpackageData(queryString);
                ServerName = data.ServerName;
                ServerPort = data.ServerPort;
                ConnString = data.ConnString;
                EnvironmentId = data.EnvironmentId;
                EnvironmentName = data.EnvironmentName;
                TemplateId = data.TemplateId;
                TemplateName = data.TemplateName;
                // Both null and "" count as no environment, so in either case the fields are
                // treated as belonging to the template itself.
                if (String.IsNullOrEmpty(EnvironmentId))
                {
                    IsTemplateContainer = true;
                }
                else { IsTemplateContainer = false; }
                Domain = data.Domain;
            }

            TopButtonBar1._ID.Add("btnAdd");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/add.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnAdd);
            // The string passes the client-side identifier _IsTemplateContainer literally. The
            // server-side IsTemplateContainer value is not written into it here.
            TopButtonBar1.OnClick.Add("javascript:showAddFieldPopup(_IsTemplateContainer)");
            TopButtonBar1.IsSearch.Add(false);


            TopButtonBar1._ID.Add("btnEdit");
            // Edit and Delete start with "disabled". Each button adds one entry to all six
            // TopButtonBar lists in the same order, so the positions stay aligned.
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/edit.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnEdit);
            TopButtonBar1.OnClick.Add("javascript:showEditFieldPopup(_IsTemplateContainer)");
            TopButtonBar1.IsSearch.Add(false);


            TopButtonBar1._ID.Add("btnDelete");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/delete.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnDelete);
            TopButtonBar1.OnClick.Add("javascript:DeleteField()");
            TopButtonBar1.IsSearch.Add(false);


            // For a template the label is "server:port > library > template > fields". For an
            // environment, the HTML-encoded environment name is inserted before the fields header,
            // for example "srv:5555 > [library] > T1 > E1 > [fields]".
            if (IsTemplateContainer)
            {
                lblFieldManagement.Text = HttpUtility.HtmlEncode(string.Format("{0}:{1}", ServerName, ServerPort)) + " > " + GetGlobalResourceObject("Management", "hdrEnvironmentLibrary").ToString() + " > " + HttpUtility.HtmlEncode(TemplateName) + " > " + GetGlobalResourceObject("Management", "hdrFieldManagement").ToString();
            }
            else { lblFieldManagement.Text = HttpUtility.HtmlEncode(string.Format("{0}:{1}", ServerName, ServerPort)) + " > " + GetGlobalResourceObject("Management", "hdrEnvironmentLibrary").ToString() + " > " + HttpUtility.HtmlEncode(TemplateName) + " > " + HttpUtility.HtmlEncode(EnvironmentName) + " > " + GetGlobalResourceObject("Management", "hdrFieldManagement").ToString(); }
        }
        catch (Exception ex)
        {
            // Logs only the exception message under "Manage Fields". The page still renders with
            // whatever was set before the failure.
            Logging.WriteToLog(Logging.CategoryType.Application, "Environment Library Management", "Manage Fields", ex.Message, Logging.LogType.Error);
        }
    }

    #endregion
}
