/*
 * Serves AJAX form posts that manage the current user's security-label credentials. It replies
 * with plain text of the form key~message instead of a rendered page. Page_Load copies the posted
 * fields into the page's fields, impersonates the Windows caller unless the site runs in Forms
 * mode, and dispatches on PageType to one handler; its finally block undoes the impersonation
 * after the handler returns. Each handler opens its own SecurityManagementAPI connection with
 * ConnectionClass.GetConnectionString and passes it to ConnectionClass.DisposeOfBaseApi in a
 * finally block. Any exception that reaches Page_Load becomes a pageexception reply.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Configuration;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;

public partial class SecurityLabel_PageAJAX : System.Web.UI.Page
{
    #region Fields

    private string _lableAdd;
    private string _userName;
    private string _userPassword;
    private string _extraData;
    /// <summary>
    /// Holds a single label name for AddLabel and EditLabel, but a comma-separated list for
    /// DeleteLabels and RemoveCredentialPassword, which split it.
    /// </summary>
    private string _label;
    /// <summary>
    /// True unless the authenticationMode app setting is exactly Forms; it decides whether
    /// Impersonate casts the caller to a WindowsIdentity.
    /// </summary>
    private bool _isIntegrated;
    /// <summary>
    /// Page_Load fills this field directly through bool.TryParse's out parameter, so the
    /// CachePassword setter is not run for posted values; AddLabel and EditLabel copy it into the
    /// connection string.
    /// </summary>
    private bool _cachePassword;

    #endregion

    #region PROPERTIES

    public bool IsIntegrated
    {
        get { return _isIntegrated; }
        set { _isIntegrated = value; }
    }

    public string LableAdd
    {
        get
        {
            return _lableAdd;
        }
        set
        {
            _lableAdd = value;
        }
    }

    public string UserName
    {
        get
        {
            return _userName;
        }
        set
        {
            _userName = value;
        }
    }

    public string UserPassword
    {
        get
        {
            return _userPassword;
        }
        set
        {
            _userPassword = value;
        }
    }

    public string ExtraData
    {
        get
        {
            return _extraData;
        }
        set
        {
            _extraData = value;
        }
    }

    public string Label
    {
        get
        {
            return _label;
        }
        set
        {
            _label = value;
        }
    }

    public bool CachePassword
    {
        get
        {
            return _cachePassword;
        }
        set
        {
            _cachePassword = value;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Every reply goes out through Response.Write as a tilde-separated string whose first part
    /// names the outcome, for example LabelOK~text or ResultTable~html.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Declared outside the try so the finally block can undo impersonation even when a handler
        // throws.
        WindowsImpersonationContext ctx = null;
        try
        {
            // The comparison is ordinal and case-sensitive, so a missing setting or a value such
            // as forms selects integrated mode.
            if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                IsIntegrated = false;
            }
            else
            {
                IsIntegrated = true;
            }

            // A request with no posted fields, such as a plain GET, gets an empty reply and no
            // impersonation.
            if (Request.Form.Count > 0)
            {
                LableAdd = Request.Form["LableAdd"];
                UserName = Request.Form["UserName"];
                UserPassword = Request.Form["UserPassword"];
                ExtraData = Request.Form["ExtraData"];
                Label = Request.Form["Label"];
                // bool.TryParse accepts true or false in any letter case; a missing field or a
                // value such as 1 or on gives false.
                if (!(bool.TryParse(Request.Form["CachePassword"], out _cachePassword)))
                {
                    _cachePassword = false;
                }

                // Impersonation starts before dispatch so every SecurityManagementAPI call below
                // runs as the calling Windows user; in Forms mode ctx stays null.
                ctx = Impersonate();

                // PageType is compared case-insensitively; an unknown or missing PageType writes
                // nothing, although impersonation has still taken place.
                if (string.Equals(Request.Form["PageType"], "AddLabel", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddLabel();
                }
                else if (string.Equals(Request.Form["PageType"], "GetUserLabels", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetUserLabels();
                }
                else if (string.Equals(Request.Form["PageType"], "EditLabel", StringComparison.InvariantCultureIgnoreCase))
                {
                    EditLabel();
                }
                else if (string.Equals(Request.Form["PageType"], "DeleteLabels", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeleteLabels();
                }
                else if (string.Equals(Request.Form["PageType"], "RemoveCredentialPassword", StringComparison.InvariantCultureIgnoreCase))
                {
                    RemoveCredentialPassword();
                }
            }
        }
        catch (Exception ex)
        {
            // The reply is pageexception:~ followed by the localized error text, source, message
            // and stack trace, separated by tildes; the colon after the key is absent from the
            // handlers' own pageexception~ replies.
            Response.Write("pageexception:~" + Resources.Management.ex_Error + "~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
        }
        finally
        {
            // Undo returns the thread to the process identity; it is skipped in Forms mode, where
            // no context was created.
            if (ctx != null)
            {
                ctx.Undo();
            }

        }
    }

    /// <summary>
    /// In integrated mode the request user must be a WindowsIdentity, otherwise the cast throws
    /// InvalidCastException and Page_Load reports it as a pageexception reply. It returns null in
    /// Forms mode so Page_Load has nothing to undo.
    /// </summary>
    private WindowsImpersonationContext Impersonate()
    {
        if (IsIntegrated)
        {
            var ident = HttpContext.Current.User.Identity;
            var wi = (WindowsIdentity)ident;

            return wi.Impersonate();
        }
        return null;
    }

    /// <summary>
    /// Clears the cached passwords for the listed labels and replies msgRemoveCacheOK or
    /// msgRemoveCacheNOK, depending on the bool the API returns.
    /// </summary>
    private void RemoveCredentialPassword()
    {
        bool removed = false;
        SecurityManagementAPI scSecurity = null;

        try
        {
            scSecurity = new SecurityManagementAPI();
            scSecurity.CreateConnection();
            scSecurity.Connection.Open(ConnectionClass.GetConnectionString());

            try
            {
                // Trailing commas are trimmed first, so a posted A,B, yields A and B with no empty
                // entry. A null Label throws here and the inner catch reports it.
                var labels = Label.TrimEnd(',').Split(',');

                // Credentials are taken from the name that ConnectionClass.GetCurrentUserFQName
                // returns, not from the UserName field posted with the request.
                var user = ConnectionClass.GetCurrentUserFQName();
                removed = scSecurity.RemoveCredentialPassword(user, labels);
                if (removed)
                    Response.Write("msgRemoveCacheOK~" + Resources.SecurityLabel.msgRemoveCacheOK);
                else
                    Response.Write("msgRemoveCacheNOK~" + Resources.SecurityLabel.msgRemoveCacheNOK);
            }
            catch (Exception ex)
            {
                // Failures after the connection opens are reported here and do not reach
                // Page_Load; failures while opening propagate to it.
                Response.Write("pageexception~" + ex.Message.ToString());
            }
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(scSecurity);
        }
    }

    /// <summary>
    /// Gathers the labels from GetLabelsForCredential, each label's user name and extra data, and
    /// every available authentication label, then passes them all to buildSecurityLabelsTable,
    /// which writes the ResultTable reply.
    /// </summary>
    private void GetUserLabels()
    {
        SecurityManagementAPI scSecurity = null;

        try
        {
            scSecurity = new SecurityManagementAPI();
            scSecurity.CreateConnection();
            scSecurity.Connection.Open(ConnectionClass.GetConnectionString());

            // Each entry is a label name despite the variable name; the two lists below are filled
            // in the same order, so index k in all three lists describes the same label.
            List<string> users= scSecurity.GetLabelsForCredential();
            List<string> userList = new List<string>();
            List<string> extraDataList = new List<string>();

            try
            {
                foreach (string s in users)
                {
                    userList.Add(scSecurity.GetSecurityUserName(s));
                    extraDataList.Add(scSecurity.GetSecurityExtraData(s));
                }
                // These are all the labels the server offers; buildSecurityLabelsTable adds rows
                // only for those not already in users.
                string[] allLabels = scSecurity.GetAvailableAuthenticationLabels();
                buildSecurityLabelsTable(users, allLabels, userList, extraDataList);
            }
            catch (Exception ex)
            {
                // The exception propagates to Page_Load, which writes the pageexception reply; the
                // finally block still disposes the connection.
                throw ex;
            }
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(scSecurity);
        }
    }

    /// <summary>
    /// Builds one HTML table row per label and writes the rendered table as ResultTable~html. Rows
    /// for labelsList come first, with the user name and extra data taken from the parallel lists
    /// at the same index. Entries of labelsNoCache that are not in labelsList follow with empty
    /// user data. Row and cell IDs share one running index n (Credential_n, Label_n, UserName_n,
    /// ExtraData_n), and the checkbox handlers receive the same n.
    /// </summary>
    private void buildSecurityLabelsTable(List<string> labelsList, string[] labelsNoCache, List<string> usernameList, List<string> extraDataList)
    {

        HtmlTable tableSecurityLabels = new HtmlTable();
        tableSecurityLabels.ID = "SecurityLabelsTable";
        tableSecurityLabels.Style.Add("width", "100%");

        tableSecurityLabels.CellPadding = 0;
        tableSecurityLabels.CellSpacing = 0;

        // This running row index is shared by both loops; after the first loop it equals
        // labelsList.Count, so with three labels from the credential list the next row is
        // Credential_3.
        int iPluginCount = 0;
        string confItems = string.Empty;
        for (int k = 0; k < labelsList.Count; k++)
        {
            HtmlTableRow row = new HtmlTableRow();
            row.Height = "15px";
            // Reset from k at the start of each row, so the increment at the end of this loop body
            // only matters for the second loop.
            iPluginCount = k;
            row.ID = "Credential_" + iPluginCount;
            row.Attributes.Add("class", "normalItem");
            row.Style.Add("height", "15px");

            HtmlInputCheckBox checkBox = new HtmlInputCheckBox();
            checkBox.Checked = false;
            checkBox.Disabled = false;
            // The selection checkbox passes the row index to the client-side SelectLabel and to
            // the hover handlers.
            checkBox.Attributes.Add("onclick", "SelectLabel(" + iPluginCount + ")");
            checkBox.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(" + iPluginCount + ");");
            checkBox.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(" + iPluginCount + ");");
            HtmlTableCell cell = new HtmlTableCell();
            cell.Style.Add("width", "2%");
            cell.Controls.Add(checkBox);
            row.Cells.Add(cell);

            cell = new HtmlTableCell();
            cell.Style.Add("width", "1%");
            row.Cells.Add(cell);
            cell = new HtmlTableCell();
            cell.ID = "Label_" + iPluginCount;
            cell.InnerHtml = labelsList[k].ToString();
            // Setting InnerText after InnerHtml replaces that content with HTML-encoded text, so
            // the label is shown literally.
            cell.InnerText = labelsList[k].ToString();
            cell.Style.Add("width", "41%");
            row.Cells.Add(cell);

            cell = new HtmlTableCell();
            cell.Style.Add("width", "1%");
            row.Cells.Add(cell);

            checkBox = new HtmlInputCheckBox();
            // A checked, disabled box acts as a read-only marker that the label came from
            // GetLabelsForCredential; the second loop adds the same box unchecked.
            checkBox.Checked = true;
            checkBox.Disabled = true;
            cell = new HtmlTableCell();
            cell.Style.Add("width", "10%");
            cell.Controls.Add(checkBox);
            row.Cells.Add(cell);

            cell = new HtmlTableCell();
            cell.Style.Add("width", "1%");
            row.Cells.Add(cell);

            //username
            cell = new HtmlTableCell();
            cell.ID = "UserName_" + iPluginCount;
            // usernameList and extraDataList need at least as many entries as labelsList,
            // otherwise this index throws ArgumentOutOfRangeException.
            cell.InnerHtml = usernameList[k].ToString();
            cell.InnerText = usernameList[k].ToString();
            cell.Style.Add("width", "44%");
            row.Cells.Add(cell);

            cell = new HtmlTableCell();
            cell.ID = "ExtraData_" + iPluginCount;
            cell.InnerHtml = extraDataList[k].ToString();
            cell.InnerText = extraDataList[k].ToString();
            // This hidden cell carries the extra data in the markup without showing it.
            cell.Style.Add("display", "none");
            row.Cells.Add(cell);
            
            iPluginCount++;

            tableSecurityLabels.Rows.Add(row);
        }


        //now we loop through the labelsNoCache
        for (int i = 0; i < labelsNoCache.Length; i++)
        {
            // List.Contains compares ordinally and is case-sensitive, so a label that differs from
            // a listed one only in letter case gets a second row.
            if (!labelsList.Contains(labelsNoCache[i].ToString()))
            {   // not already added

                HtmlTableRow row = new HtmlTableRow();
                // Uses iPluginCount rather than i, so indices continue after the first loop and
                // leave no gaps for skipped labels.
                row.ID = "Credential_" + iPluginCount;
                row.Attributes.Add("class", "normalItem");
                row.Style.Add("height", "15px");

                HtmlInputCheckBox checkBox = new HtmlInputCheckBox();
                checkBox.Checked = false;
                checkBox.Disabled = false;
                checkBox.Attributes.Add("onclick", "SelectLabel(" + iPluginCount + ")");
                checkBox.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(" + iPluginCount + ");");
                checkBox.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(" + iPluginCount + ");");
                HtmlTableCell cell = new HtmlTableCell();
                cell.Style.Add("width", "2%");
                cell.Controls.Add(checkBox);
                row.Cells.Add(cell);

                cell = new HtmlTableCell();
                cell.Style.Add("width", "1%");
                row.Cells.Add(cell);
                cell = new HtmlTableCell();
                cell.ID = "Label_" + iPluginCount;
                // Only InnerText is set here, which gives the same HTML-encoded output as the
                // first loop.
                cell.InnerText = labelsNoCache[i].ToString();
                cell.Style.Add("width", "41%");
                row.Cells.Add(cell);

                cell = new HtmlTableCell();
                cell.Style.Add("width", "1%");
                row.Cells.Add(cell);

                checkBox = new HtmlInputCheckBox();
                checkBox.Checked = false;
                checkBox.Disabled = true;
                cell = new HtmlTableCell();
                cell.Style.Add("width", "10%");
                cell.Controls.Add(checkBox);
                row.Cells.Add(cell);

                cell = new HtmlTableCell();
                cell.Style.Add("width", "1%");
                row.Cells.Add(cell);

                cell = new HtmlTableCell();
                cell.ID = "UserName_" + iPluginCount;
                // Empty user name and extra data cells mark a label that GetLabelsForCredential
                // did not return.
                cell.InnerHtml = "";
                cell.InnerText = "";
                cell.Style.Add("width", "44%");
                row.Cells.Add(cell);

                cell = new HtmlTableCell();
                cell.ID = "ExtraData_" + iPluginCount;
                cell.InnerHtml = "";
                cell.InnerText = "";
                cell.Style.Add("display", "none");
                row.Cells.Add(cell);

                iPluginCount++;

                tableSecurityLabels.Rows.Add(row);
            }
            
        }

        // The table is rendered to a string rather than added to the page, because the reply is
        // plain text.
        System.IO.StringWriter stringWriter = new System.IO.StringWriter();
        HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
        tableSecurityLabels.RenderControl(htmlWriter);
        var tableHtml = stringWriter.ToString();
        stringWriter.Close();
        htmlWriter.Close();
        Response.Write("ResultTable~" + tableHtml);
    }

    /// <summary>
    /// Authenticates one label with the posted user name, password and extra data, then replies
    /// LabelOK or LabelNOK according to the bool the connection returns.
    /// </summary>
    private void AddLabel()
    {
        SecurityManagementAPI scSecurity = null;

        try
        {
            scSecurity = new SecurityManagementAPI();
            scSecurity.CreateConnection();
            scSecurity.Connection.Open(ConnectionClass.GetConnectionString());

            // A missing UserPassword field arrives as null and becomes an empty string before it
            // goes into the connection string.
            if (string.IsNullOrEmpty(UserPassword))
            {
                UserPassword = string.Empty;
            }

            // Host and port come from the HostingService and HostingServicePort app settings;
            // uint.Parse throws on a missing or non-numeric port, and the outer catch passes that
            // on to Page_Load.
            SCConnectionStringBuilder scConString = new SCConnectionStringBuilder();
            scConString.Authenticate = true;
            scConString.SecurityLabelName = Label;
            scConString.Integrated = false;
            scConString.IsPrimaryLogin = false;
            scConString.UserID = UserName;
            scConString.Password = UserPassword;
            scConString.AuthData = ExtraData;
            scConString.Host = System.Configuration.ConfigurationManager.AppSettings["HostingService"];
            scConString.Port = uint.Parse(System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"]);
            scConString.CachePassword = _cachePassword;

            // 1. Check if this is the default label
            // 2. IF the label is the default one then continue with the existing authentication and then close
            // and open the connection with the label while passing the 
            bool result = false;
            try
            {
                // The match with the default label ignores case, so Sales and sales both take the
                // first branch.
                if (string.Equals(scSecurity.GetDefaultSecurityLabel(), Label, StringComparison.OrdinalIgnoreCase))
                {
                    // For the default label, the management connection is closed, recreated and
                    // reopened with the built string marked IsPrimaryLogin; other labels are
                    // authenticated on the connection that is still open.
                    scSecurity.Connection.Close();
                    scSecurity.CreateConnection();
                    scConString.IsPrimaryLogin = true;
                    result = scSecurity.Connection.Open(scConString.ConnectionString);
                }
                else
                {
                    result = scSecurity.Connection.Authenticate(scConString.ToString());
                }
            }
            catch (Exception ex)
            {
                // An exception here leaves result false, so the response holds
                // pageexception~message followed by LabelNOK~text.
                Response.Write("pageexception~" + ex.Message.ToString());
            }

            if (result)
            {
                Response.Write("LabelOK~" + Resources.SecurityLabel.msgLabelOK);
            }
            else
            {
                Response.Write("LabelNOK~" + Resources.SecurityLabel.msgLabelNOK);
            }
        }
        catch (Exception ex)
        {
            // Only the message is kept; the new exception reaches Page_Load, which writes the
            // pageexception reply.
            throw new Exception(ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(scSecurity);
        }
    }

    /// <summary>
    /// Runs the same steps as AddLabel with the posted credentials and gives the same replies,
    /// including the separate path for the default label.
    /// </summary>
    private void EditLabel()
    {
        SecurityManagementAPI scSecurity = null;

        try
        {
            scSecurity = new SecurityManagementAPI();
            scSecurity.CreateConnection();
            scSecurity.Connection.Open(ConnectionClass.GetConnectionString());

            if (string.IsNullOrEmpty(UserPassword))
            {
                UserPassword = string.Empty;
            }

            SCConnectionStringBuilder scConString = new SCConnectionStringBuilder();
            scConString.Authenticate = true;
            scConString.SecurityLabelName = Label;
            scConString.Integrated = false;
            scConString.IsPrimaryLogin = false;
            scConString.UserID = UserName;
            scConString.Password = UserPassword;
            scConString.AuthData = ExtraData;
            scConString.Host = System.Configuration.ConfigurationManager.AppSettings["HostingService"];
            scConString.Port = uint.Parse(System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"]);
            scConString.CachePassword = _cachePassword;

            // 1. Check if this is the default label
            // 2. IF the label is the default one then continue with the existing authentication and then close
            // and open the connection with the label while passing the 
            bool result = false;
            try
            {
                if (string.Equals(scSecurity.GetDefaultSecurityLabel(), Label, StringComparison.OrdinalIgnoreCase))
                {
                    scSecurity.Connection.Close();
                    scSecurity.CreateConnection();
                    scConString.IsPrimaryLogin = true;
                    result = scSecurity.Connection.Open(scConString.ConnectionString);
                }
                else
                {
                    result = scSecurity.Connection.Authenticate(scConString.ToString());
                }
            }
            catch (Exception ex)
            {
                // As in AddLabel, a failure here is followed by a LabelNOK reply in the same
                // response.
                Response.Write("pageexception~" + ex.Message.ToString());
            }

            if (result)
            {
                Response.Write("LabelOK~" + Resources.SecurityLabel.msgLabelOK);
            }
            else
            {
                Response.Write("LabelNOK~" + Resources.SecurityLabel.msgLabelNOK);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(scSecurity);
        }
    }

    /// <summary>
    /// Removes the credential for each posted label with one RemoveCredentialByName call per label,
    /// then replies LabelDeleted once all calls have returned.
    /// </summary>
    private void DeleteLabels()
    {
        SecurityManagementAPI scSecurity = null;

        try
        {
            scSecurity = new SecurityManagementAPI();
            scSecurity.CreateConnection();
            scSecurity.Connection.Open(ConnectionClass.GetConnectionString());

            try
            {
                // Label is not trimmed here, so A,B, yields A, B and an empty entry, and each one
                // is passed to RemoveCredentialByName.
                var labels = Label.Split(',');

                var user = ConnectionClass.GetCurrentUserFQName();
                for (int i = 0; i < labels.Length; i++)
                {
                    // A throw partway through leaves the earlier labels removed; the inner catch
                    // reports it and the LabelDeleted reply is not written.
                    scSecurity.RemoveCredentialByName(user, labels[i]);
                }

                Response.Write("LabelDeleted~" + Resources.SecurityLabel.msgLabelDeleted);
            }
            catch (Exception ex)
            {
                Response.Write("pageexception~" + ex.Message.ToString());
            }
        }
        catch (Exception ex)
        {
            // Reached only for failures while creating or opening the connection; Page_Load
            // reports them.
            throw ex;
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(scSecurity);
        }

    }
    #endregion

}
