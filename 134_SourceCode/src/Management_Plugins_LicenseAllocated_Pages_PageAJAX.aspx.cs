/*
 * Answers form posts from a license administration page and writes each reply straight into the
 * response. Page_Load copies the posted fields into properties and dispatches on the PageType
 * field to exactly one handler. Each handler opens a connection to the server named by
 * HostServerName and HostServerPort, performs one license or credential operation, and disposes
 * the API object in a finally block. The listing handlers reshape the API's tables into
 * fixed-column DataTables, bind them to a DataGrid built in code, and return the rendered HTML.
 * The item-bound handlers add div elements whose ids share one running counter, so client script
 * can pair each row's values; any exception reaches the catch in Page_Load, which writes a
 * '~'-delimited pageexception reply.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Data;
using System.IO;
using System.Web.UI.HtmlControls;
using SourceCode.Hosting.Client;
using System.Web.Configuration;
using SourceCode.Hosting.Client.BaseAPI;

public class Management_Plugins_LicenseAllocated_Pages_PageAJAX : System.Web.UI.Page
{
    private string _serverName = "";
    private string _serverPort = "";
    /// <summary>
    /// True unless the authenticationMode app setting is exactly 'Forms'; it is set again at the
    /// start of every request.
    /// </summary>
    private bool _useIntegrated;
    private string _securityLabel = "";
    private string _credentialID = "";
    private string _newLicenseKey = "";
    /// <summary>
    /// Overwritten by every row-building helper, so after GenerateLicenseModelDataTable it holds
    /// the type of the last Evaluation or Software row converted, and stays empty when no row
    /// matched.
    /// </summary>
    private string _licenseTypeSet = "";
    private string _machineCode = "";
    private string _updatedKey = "";
    private string _licenseID = "";

    /// <summary>
    /// The ToString text of these names is what goes back to the client in LicenseTypeSet, while
    /// the grid cells show spaced display strings such as 'Seat CAL Perpetual'.
    /// </summary>
    private enum LicenseType
    {
        Trial,
        SeatCALPerpetual,
        SeatCALSubscription
    };

    public bool UseIntegrated
    {
        get { return _useIntegrated; }
        set { _useIntegrated = value; }
    }

    public string ServerPort
    {
        set { _serverPort = value; }
        get { return _serverPort; }
    }

    public string ServerName
    {
        set { _serverName = value; }
        get { return _serverName; }
    }

    public string SecurityLabel
    {
        set { _securityLabel = value; }
        get { return _securityLabel; }
    }

    public string CredentialID
    {
        set { _credentialID = value; }
        get { return _credentialID; }
    }

    public string NewLicenseKey
    {
        set { _newLicenseKey = value; }
        get { return _newLicenseKey; }
    }

    public string LicenseTypeSet
    {
        set { _licenseTypeSet = value; }
        get { return _licenseTypeSet; }
    }

    public string MachineCode
    {
        set { _machineCode = value; }
        get { return _machineCode; }
    }

    public string UpdatedKey
    {
        set { _updatedKey = value; }
        get { return _updatedKey; }
    }

    public string LicenseID
    {
        set { _licenseID = value; }
        get { return _licenseID; }
    }


    /// <summary>
    /// Runs for every request, and a new page instance is created each time, so all the backing
    /// fields start from their initializers.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // This is a case-sensitive ordinal comparison, so 'forms' or a missing setting (null)
            // both select integrated mode.
            if (WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                UseIntegrated = false;
            }
            else
            {
                UseIntegrated = true;
            }

            // Work is done only when the request carries posted fields; a request without them
            // gets an empty body.
            if (Request.Form.Count > 0)
            {
                // A field that was not posted reads as null. Handlers that parse ServerPort then
                // throw, and the catch below reports the error.
                ServerName = Request.Form["HostServerName"];

                ServerPort = Request.Form["HostServerPort"];

                SecurityLabel = Request.Form["SecurityLabel"];

                CredentialID = Request.Form["CredentialID"];

                NewLicenseKey = Request.Form["NewLicenseKey"];

                MachineCode = Request.Form["SystemKey"];

                UpdatedKey = Request.Form["UpdatedKey"];

                // The RemoveLicenseID field feeds LicenseID, which EditLicense and
                // DeleteSelectedLicense remove.
                LicenseID = Request.Form["RemoveLicenseID"];



                // PageType is compared case-insensitively with invariant culture, and only the
                // first matching branch runs. An unknown or absent value matches nothing, so the
                // reply is empty.
                if (string.Equals(Request.Form["PageType"], "GetLicenseDetails", StringComparison.InvariantCultureIgnoreCase))
                    GetLicenseDetails();
                else if (string.Equals(Request.Form["PageType"], "AddLicense", StringComparison.InvariantCultureIgnoreCase))
                    AddLicense();
                else if (string.Equals(Request.Form["PageType"], "EditLicense", StringComparison.InvariantCultureIgnoreCase))
                    EditLicense();
                else if (string.Equals(Request.Form["PageType"], "SaveLicenseDetails", StringComparison.InvariantCultureIgnoreCase))
                    SaveLicenseDetails();
                else if (string.Equals(Request.Form["PageType"], "GetLicensedUsers", StringComparison.InvariantCultureIgnoreCase))
                    GetLicensedUsers();
                else if (string.Equals(Request.Form["PageType"], "RemoveLicensedUsers", StringComparison.InvariantCultureIgnoreCase))
                    RemoveLicensedUsers();
                else if (string.Equals(Request.Form["PageType"], "ResetLicenseKey", StringComparison.InvariantCultureIgnoreCase))
                    ResetLicenseKey();
                else if (string.Equals(Request.Form["PageType"], "DeleteSelectedLicense", StringComparison.InvariantCultureIgnoreCase))
                    DeleteSelectedLicense();
                else if (string.Equals(Request.Form["PageType"], "SystemKey", StringComparison.InvariantCultureIgnoreCase))
                    SystemKey();

            }
        }
        catch (Exception ex)
        {
            // The error reply is 'pageexception' followed by the localized error text, source,
            // message and stack trace, all joined by '~'. Most handlers rethrow as a new Exception
            // that carries only the message, so the source and stack trace usually describe that
            // rethrow rather than the API call.
            Response.Write("pageexception:~" + Resources.Management.ex_Error + "~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
        }
    }

    #region GenerateDataSet

    /// <summary>
    /// Suffix for the element ids emitted for each rendered data row. It starts at zero for each
    /// request and is advanced once per rendered row, so ids run 0..n-1 in bind order.
    /// </summary>
    protected long _gridCounter = 0;

    /// <summary>
    /// Generates and renders the dataset containing license details
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="handlerToCall"></param>
    /// <param name="id"></param>
    /// <param name="width"></param>
    private string GenerateDataSet(DataTable dt, DataGridItemEventHandler handlerToCall, string id, Unit width)
    {
        // The table is wrapped in a DataSet so the grid binds to its first table. Tables.Add
        // throws if dt already belongs to another DataSet.
        DataSet ds = new DataSet();
        DataGrid dg = new DataGrid();

        ds.Tables.Add(dt);

        // Handlers run in the order they were added, so the caller's handler builds the cell
        // contents before dg_ItemDataBound adds the hover attributes to the same row.
        dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dg.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);

        dg.AutoGenerateColumns = true;
        dg.ShowFooter = false;
        dg.HeaderStyle.CssClass = "ms-vh2";
        dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
        dg.HeaderStyle.Height = Unit.Pixel(20);
        dg.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
        dg.HeaderStyle.Font.Bold = true;
        dg.HeaderStyle.Font.Size = FontUnit.Point(8);
        dg.PagerStyle.Visible = false;
        dg.ItemStyle.CssClass = "normalItem";
        dg.CellPadding = 0;
        dg.CellSpacing = 0;
        dg.ID = id;
        dg.GridLines = GridLines.None;
        // An empty Unit falls back to 100% width; the callers shown pass 100% explicitly anyway.
        if (width.IsEmpty)
        {
            dg.Width = Unit.Percentage(100);
        }
        else
        {
            dg.Width = width;
        }
        // Columns[3] requires the table to have at least four columns; the license table has ten.
        string strFilter = ds.Tables[0].Columns[3].ToString();

        dg.DataSource = ds;
        // DataBind raises ItemDataBound for the header and for each data row after that item's
        // cells are filled, so the handlers can read and rewrite cell Text.
        dg.DataBind();
        dg.ItemStyle.Wrap = true;

        // The grid is never added to the page's control tree. It is rendered straight into a
        // string, which the caller writes as the reply.
        StringWriter sw = new StringWriter();
        HtmlTextWriter htw = new HtmlTextWriter(sw);
        dg.RenderControl(htw);
        string ret = sw.ToString();
        return ret;
    }


    /// <summary>
    /// Generates and renders the grid for a data view
    /// </summary>
    /// <param name="dv"></param>
    /// <param name="handlerToCall"></param>
    /// <param name="id"></param>
    /// <param name="width"></param>
    private string GenerateDataSet(DataView dv, DataGridItemEventHandler handlerToCall, string id, Unit width)
    {
        // Same grid setup as the DataTable overload, except that the view is bound directly.
        DataGrid dg = new DataGrid();

        dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dg.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);

        dg.AutoGenerateColumns = true;
        dg.ShowFooter = false;
        dg.HeaderStyle.CssClass = "ms-vh2";
        dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
        dg.HeaderStyle.Height = Unit.Pixel(20);
        dg.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
        dg.HeaderStyle.Font.Bold = true;
        dg.HeaderStyle.Font.Size = FontUnit.Point(8);
        dg.PagerStyle.Visible = false;
        dg.ItemStyle.CssClass = "normalItem";
        dg.CellPadding = 0;
        dg.CellSpacing = 0;
        dg.ID = id;
        dg.GridLines = GridLines.None;
        if (width.IsEmpty)
        {
            dg.Width = Unit.Percentage(100);
        }
        else
        {
            dg.Width = width;
        }

        // Binding the DataView keeps its Sort order; GetLicensedUsers relies on this to list users
        // by name.
        dg.DataSource = dv;
        dg.DataBind();
        dg.ItemStyle.Wrap = true;

        StringWriter sw = new StringWriter();
        HtmlTextWriter htw = new HtmlTextWriter(sw);
        dg.RenderControl(htw);
        string ret = sw.ToString();
        return ret;
    }

    /// <summary>
    /// normal cell row colour change to on hover (javascript variable)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dg_ItemDataBound(Object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        // Header, footer and separator items are skipped, so only data rows get the hover hooks,
        // which call the client functions showSelectedPluginx and hideSelectedPluginx.
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
            e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");
        }
    }

    #endregion

    #region LicenseDetails
    /// <summary>
    /// Gets the license details from a specified k2 server
    /// </summary>
    private void GetLicenseDetails()
    {
        // Builds the license grid for the posted server and replies with the grid HTML, the
        // license type and the system key.
        LicenseManagementAPI license = null;
        try
        {
            license = new LicenseManagementAPI();
            license.CreateConnection();
            // uint.Parse throws on a missing or non-numeric ServerPort, and the exception travels
            // up to Page_Load.
            license.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));

            DataTable licenseModel = license.GetLicenseKeysTable();
            string systemKey = string.Empty;

            //Grab server info from license (they should all be the same as the call is to a single server)
            foreach (DataRow dr in licenseModel.Rows)
            {
                // Source column 9 of the first row is taken as the system key, and the loop stops
                // there; with no rows the key stays empty.
                systemKey = dr[9].ToString();
                break;
            }

            // Besides building the table, this call sets LicenseTypeSet as a side effect, which
            // the reply below depends on. The empty systemKey argument does not matter, because
            // the row helpers never read it.
            DataTable licenseTable = GenerateLicenseModelDataTable(licenseModel, "");
            // The reply is three parts joined by '☺': the rendered grid HTML, the LicenseTypeSet
            // left by the last converted row, and the system key.
            string licenseDetailsDataSet = GenerateDataSet(licenseTable, new System.Web.UI.WebControls.DataGridItemEventHandler(licenseDataGrid_ItemDataBound), "tbLicenseDetails", Unit.Percentage(100));

            //Split the table and the server info with ☺ as its a unique character
            Response.Write(licenseDetailsDataSet + "☺" + LicenseTypeSet + "☺" + systemKey);
        }
        catch (Exception ex)
        {
            // Only the message is kept; Page_Load turns it into the pageexception reply.
            throw new Exception(ex.Message);
        }
        finally
        {
            // This runs on success and on failure. If construction failed, license is still null
            // when it is handed to the disposal helper.
            ConnectionClass.DisposeOfBaseApi(license);
        }
    }

    /// <summary>
    /// Populates the filtered datatable
    /// </summary>
    /// <param name="origModel"></param>
    /// <param name="systemKey"></param>
    /// <returns></returns>
    private DataTable GenerateLicenseModelDataTable(DataTable origModel, string systemKey)
    {
        // The column order below is fixed and addressed by index in the Add*LicenseModelTable
        // helpers and in licenseDataGrid_ItemDataBound. Inserting or reordering a column shifts
        // every cell index there.
        DataTable dt = new DataTable();

        dt.Columns.Add("LicenseID");            // 0
        dt.Columns.Add("LicensedProduct");      // 1
        dt.Columns.Add("LicenseType");          // 2
        dt.Columns.Add("LicenseKey");           // 3
        dt.Columns.Add("SystemKey");            // 4
        dt.Columns.Add("LicensedUsers");        // 5
        dt.Columns.Add("LicensedProcessors");   // 6
        dt.Columns.Add("ExpiryDate");           // 7
        dt.Columns.Add("HostServerName");       // 8
        dt.Columns.Add("HostServerPort");       // 9

        foreach (DataRow dr in origModel.Rows)
        {
            // Source column 8 selects the layout, matched case-sensitively. Rows whose value is
            // neither 'Evaluation' nor 'Software' are left out of the grid.
            switch (dr[8].ToString())
            {
                case "Evaluation":
                    AddTrialLicenseModelTable(ref dt, dr, systemKey);
                    break;
                case "Software":
                    // Source column 12 must hold text that bool.Parse accepts ('True' or 'False'
                    // in any case); DBNull gives empty text and throws FormatException. True
                    // selects the subscription layout and false the perpetual one.
                    if (bool.Parse(dr[12].ToString()))
                    {
                        AddSubscriptionLicenseModelTable(ref dt, dr, systemKey);
                    }
                    else
                    {
                        AddPerpetualLicenseModelTable(ref dt, dr, systemKey);
                    }
                    break;
            }

        }
        return dt;
    }

    /// <summary>
    /// Trial rows carry no user or processor counts, only an expiry date from source column 11. For
    /// example, a source row whose column 8 is 'Evaluation' yields Type 'Trial' and sets
    /// LicenseTypeSet to 'Trial'.
    /// </summary>
    private void AddTrialLicenseModelTable(ref DataTable dt, DataRow origModel, string systemKey)
    {
        DataRow dr = dt.NewRow();
        dr[0] = origModel[0]; //Licence identifier 
        dr[1] = origModel[7];  //Name of the licence product
        dr[2] = "Trial";
        LicenseTypeSet = LicenseType.Trial.ToString();
        dr[3] = origModel[3];
        // The SystemKey grid column is filled from source column 6, not from the systemKey
        // argument.
        dr[4] = origModel[6];
        dr[5] = "";
        dr[6] = "";
        dr[7] = origModel[11];
        dr[8] = origModel[4]; //srver name
        dr[9] = origModel[5]; //server port

        dt.Rows.Add(dr);
    }

    /// <summary>
    /// Perpetual rows keep the user and processor counts from source columns 9 and 10 but leave
    /// ExpiryDate empty.
    /// </summary>
    private void AddPerpetualLicenseModelTable(ref DataTable dt, DataRow origModel, string systemKey)
    {
        DataRow dr = dt.NewRow();
        dr[0] = origModel[0];                                                                               //Licence identifier 
        dr[1] = origModel[7];                                                                               //Name of the licence product
        dr[2] = "Seat CAL Perpetual";
        LicenseTypeSet = LicenseType.SeatCALPerpetual.ToString();
        dr[3] = origModel[3];
        dr[4] = origModel[6];
        // A null or empty source value becomes an empty string. DBNull also gives empty text, so a
        // missing count ends up as ''.
        dr[5] = (string.IsNullOrEmpty(origModel[9].ToString()) ? "" : origModel[9].ToString());
        dr[6] = (string.IsNullOrEmpty(origModel[10].ToString()) ? "" : origModel[10].ToString());
        dr[7] = "";
        dr[8] = origModel[4]; //server name
        dr[9] = origModel[5]; //server port

        dt.Rows.Add(dr);
    }

    /// <summary>
    /// Same layout as the perpetual row, plus ExpiryDate from source column 11.
    /// </summary>
    private void AddSubscriptionLicenseModelTable(ref DataTable dt, DataRow origModel, string systemKey)
    {
        DataRow dr = dt.NewRow();
        dr[0] = origModel[0];                                                                                    //Licence identifier 
        dr[1] = origModel[7];                                                                                    //Name of the licence product
        dr[2] = "Seat CAL Subscription";
        LicenseTypeSet = LicenseType.SeatCALSubscription.ToString();
        dr[3] = origModel[3];
        dr[4] = origModel[6];
        dr[5] = (string.IsNullOrEmpty(origModel[9].ToString()) ? "" : origModel[9].ToString());
        dr[6] = (string.IsNullOrEmpty(origModel[10].ToString()) ? "" : origModel[10].ToString());
        dr[7] = origModel[11];
        dr[8] = origModel[4]; //server name
        dr[9] = origModel[5]; //server port

        dt.Rows.Add(dr);
    }

    /// <summary>
    /// Displays the results from the datatable on the datagrid
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void licenseDataGrid_ItemDataBound(Object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        // Rewrites the header captions and replaces each data cell's bound text with id-tagged
        // divs that client script reads and clicks. It relies on the ten-column order from
        // GenerateLicenseModelDataTable.
        System.Web.UI.WebControls.DataGridItem tempItem = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            tempItem.Cells[0].Text = "";
            tempItem.Cells[0].Font.Bold = false;
            tempItem.Cells[0].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            tempItem.Cells[1].Text = "Product";
            tempItem.Cells[1].Font.Bold = false;
            tempItem.Cells[1].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            tempItem.Cells[2].Text = "Type";
            tempItem.Cells[2].Font.Bold = false;
            tempItem.Cells[2].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            tempItem.Cells[3].Text = "License Key";
            tempItem.Cells[3].Font.Bold = false;
            tempItem.Cells[3].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            tempItem.Cells[4].Text = "System Key";
            tempItem.Cells[4].Font.Bold = false;
            tempItem.Cells[4].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            tempItem.Cells[5].Text = "Users";
            tempItem.Cells[5].Font.Bold = false;
            tempItem.Cells[5].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            tempItem.Cells[6].Text = "Processors";
            tempItem.Cells[6].Font.Bold = false;
            tempItem.Cells[6].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            tempItem.Cells[7].Text = "Expiry Date";
            tempItem.Cells[7].Font.Bold = false;
            tempItem.Cells[7].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            tempItem.Cells[8].Text = "";
            tempItem.Cells[9].Text = "";
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {

            // The first cell's Text holds the bound LicenseID. Rows whose Text contains '$' are
            // collapsed instead of rendered, and they do not advance the counter.
            if (!tempItem.Cells[0].Text.Contains("$"))
            {
                HtmlGenericControl _licID = new HtmlGenericControl();
                _licID.TagName = "div";
                _licID.Attributes.Add("id", "licenseID_" + _gridCounter);
                _licID.Style.Add(HtmlTextWriterStyle.Display, "none");
                // Once a cell has child controls its Text is no longer rendered, so each div added
                // below replaces the bound value rather than duplicating it.
                tempItem.Cells[0].Controls.Add(_licID);
                tempItem.Cells[0].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[0].Width = Unit.Percentage(0);

                // The first four values are read from the bound DataRowView rather than from cell
                // Text, so an empty value never arrives as the '&nbsp;' placeholder.
                _licID.InnerText = ((System.Data.DataRowView)tempItem.DataItem).Row.ItemArray[0].ToString();

                HtmlGenericControl _licProduct = new HtmlGenericControl();
                _licProduct.TagName = "div";
                _licProduct.Attributes.Add("id", "status_" + _gridCounter);
                // Clicking any visible value passes the row counter to selectLicenseToEdit, and
                // the shared suffix lets the client find the other elements of that row.
                _licProduct.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                tempItem.Cells[1].Controls.Add(_licProduct);
                tempItem.Cells[1].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[1].Width = Unit.Pixel(100);

                _licProduct.InnerText = ((System.Data.DataRowView)tempItem.DataItem).Row.ItemArray[1].ToString();


                HtmlGenericControl _licType = new HtmlGenericControl();
                _licType.TagName = "div";
                _licType.Attributes.Add("id", "Type_" + _gridCounter);
                _licType.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                tempItem.Cells[2].Controls.Add(_licType);
                tempItem.Cells[2].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[2].Width = Unit.Pixel(125);

                _licType.InnerText = ((System.Data.DataRowView)tempItem.DataItem).Row.ItemArray[2].ToString();

                //LicenseKey
                HtmlGenericControl _licKey = new HtmlGenericControl();
                _licKey.TagName = "div";
                _licKey.Attributes.Add("id", "licKey_" + _gridCounter);
                _licKey.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                _licKey.Style.Add("width", "98%");

                // A hidden text box pre-filled with the same key sits beside the key div, so the
                // client can switch this cell to an editable field.
                HtmlInputText _licKeyTxt = new HtmlInputText();
                _licKeyTxt.Attributes.Add("id", "licKeyTxt_" + _gridCounter);
                _licKeyTxt.Attributes.Add("class", "controls");
                _licKeyTxt.Style.Add("width", "98%");
                _licKeyTxt.Style.Add("display", "none");

                tempItem.Cells[3].Controls.Add(_licKey);
                tempItem.Cells[3].Controls.Add(_licKeyTxt);
                tempItem.Cells[3].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[3].Width = Unit.Pixel(175);

                _licKey.InnerText = ((System.Data.DataRowView)tempItem.DataItem).Row.ItemArray[3].ToString();
                _licKeyTxt.Value = ((System.Data.DataRowView)tempItem.DataItem).Row.ItemArray[3].ToString();

                HtmlGenericControl _licMachineCode = new HtmlGenericControl();
                _licMachineCode.TagName = "div";
                _licMachineCode.Attributes.Add("id", "machineCode_" + _gridCounter);
                _licMachineCode.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                tempItem.Cells[4].Controls.Add(_licMachineCode);
                tempItem.Cells[4].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[4].Width = Unit.Pixel(75);

                // From this column on, values come from cell Text, where an empty bound value
                // appears as '&nbsp;'.
                _licMachineCode.InnerText = tempItem.Cells[4].Text;

                HtmlGenericControl _licNoUsers = new HtmlGenericControl();
                _licNoUsers.TagName = "div";
                _licNoUsers.Attributes.Add("id", "Users_" + _gridCounter);
                _licNoUsers.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                tempItem.Cells[5].Controls.Add(_licNoUsers);
                tempItem.Cells[5].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[5].Width = Unit.Pixel(25);

                // Mapping '&nbsp;' to '' keeps the client from reading the placeholder as a count.
                // For example, a trial row, whose Users column is '', shows an empty div here.
                _licNoUsers.InnerText = (tempItem.Cells[5].Text != "&nbsp;") ? tempItem.Cells[5].Text : "";

                HtmlGenericControl _licNoProcessors = new HtmlGenericControl();
                _licNoProcessors.TagName = "div";
                _licNoProcessors.Attributes.Add("id", "Type_" + _gridCounter);
                _licNoProcessors.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                tempItem.Cells[6].Controls.Add(_licNoProcessors);
                tempItem.Cells[6].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[6].Width = Unit.Pixel(25);

                _licNoProcessors.InnerText = (tempItem.Cells[6].Text != "&nbsp;") ? tempItem.Cells[6].Text : "";

                HtmlGenericControl _licExpiryDate = new HtmlGenericControl();
                _licExpiryDate.TagName = "div";
                _licExpiryDate.Attributes.Add("id", "Type_" + _gridCounter);
                _licExpiryDate.Attributes.Add("onclick", "javascript:selectLicenseToEdit('" + _gridCounter + "');");
                tempItem.Cells[7].Controls.Add(_licExpiryDate);
                tempItem.Cells[7].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[7].Width = Unit.Pixel(150);

                _licExpiryDate.InnerText = (tempItem.Cells[7].Text != "&nbsp;") ? tempItem.Cells[7].Text : "";

                // The server name and port go into hidden divs inside zero-width cells, so the
                // client knows which host the selected row belongs to.
                HtmlGenericControl _licServerName = new HtmlGenericControl();
                _licServerName.TagName = "div";
                _licServerName.Attributes.Add("id", "serverName_" + _gridCounter);
                _licServerName.Style.Add(HtmlTextWriterStyle.Display, "none");
                tempItem.Cells[8].Width = Unit.Percentage(0);
                tempItem.Cells[8].Controls.Add(_licServerName);

                _licServerName.InnerText = (tempItem.Cells[8].Text != "&nbsp;") ? tempItem.Cells[8].Text : "";

                HtmlGenericControl _licServerPort = new HtmlGenericControl();
                _licServerPort.TagName = "div";
                _licServerPort.Attributes.Add("id", "serverPort_" + _gridCounter);
                _licServerPort.Style.Add(HtmlTextWriterStyle.Display, "none");
                tempItem.Cells[9].Width = Unit.Percentage(0);
                tempItem.Cells[9].Controls.Add(_licServerPort);

                _licServerPort.InnerText = (tempItem.Cells[9].Text != "&nbsp;") ? tempItem.Cells[9].Text : "";

                // The counter is advanced only after all of this row's ids are built, so every
                // element in a row shares one suffix.
                _gridCounter++;
            }
            else
            {
                // Only the first three cells are hidden and cleared; the remaining cells keep
                // their bound content.
                tempItem.Cells[0].Visible = false;
                tempItem.Cells[1].Visible = false;
                tempItem.Cells[2].Visible = false;
                tempItem.Cells[0].Text = "";
                tempItem.Cells[1].Text = "";
                tempItem.Cells[2].Text = "";
            }
        }

    }

    /// <summary>
    /// Replaces one license with a newly posted key, then replies with the refreshed license grid.
    /// </summary>
    private void SaveLicenseDetails()
    {
        LicenseManagementAPI license = null;
        try
        {
            license = new LicenseManagementAPI();
            license.CreateConnection();
            license.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));
            // Reads the LicenseKey, ServerName, ServerPort and MachineCode form fields directly,
            // not the HostServer* values used for the connection. Trim throws on a missing field,
            // and int.Parse throws on a bad port.
            string machineCode = license.AddLicenseKey("", "", Request.Form["LicenseKey"].Trim(),
                                         Request.Form["ServerName"].Trim(), int.Parse(Request.Form["ServerPort"]),
                                         Request.Form["MachineCode"].Trim());
            // A non-empty returned machine code counts as acceptance. Only then is the old
            // license, named by the LicenseID form field, removed, so the new key is in place
            // before the old one goes.
            if (!string.IsNullOrEmpty(machineCode))
            {
                license.RemoveLicenseKey(Request.Form["LicenseID"].Trim());
            }
            else
                throw new Exception("License details could not be saved. Invalid license key supplied.");
        }
        catch (Exception ex)
        {
            // The finally block still runs before this exception reaches Page_Load.
            throw ex;
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(license);
            // GetLicenseDetails runs whether or not the save succeeded. After a failure, the grid
            // HTML is written first and Page_Load's pageexception text follows it in the same
            // reply.
            GetLicenseDetails();
        }
    }

    private void AddLicense()
    {
        LicenseManagementAPI license = null;
        try
        {
            license = new LicenseManagementAPI();
            license.CreateConnection();
            // ConnString parses the port as UInt16, so '70000' throws here, whereas uint.Parse in
            // GetLicenseDetails would accept it.
            license.Connection.Open(ConnString());
            // An empty returned machine code means the key was not accepted, and that becomes the
            // exception below.
            string machineCode = license.AddLicenseKey("", "", NewLicenseKey,
                                         ServerName, int.Parse(ServerPort), MachineCode);
            if (!string.IsNullOrEmpty(machineCode))
            {
                // 'LicenseKeyAdded~' marks success at the start of the reply. The key is
                // HTML-encoded before it is embedded in the message.
                Response.Write("LicenseKeyAdded~License Key '" + HttpUtility.HtmlEncode(NewLicenseKey) + "' successfully added to CALRELIO.");
            }
            else
            {
                throw new Exception("License key '" + HttpUtility.HtmlEncode(NewLicenseKey) + "' is invalid.");
            }
            
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(license);
        }
    }

    /// <summary>
    /// An edit adds the new key and then removes the old one, named by LicenseID from the
    /// RemoveLicenseID field. If the add is not accepted, nothing is removed.
    /// </summary>
    private void EditLicense()
    {
        LicenseManagementAPI license = null;
        try
        {
            license = new LicenseManagementAPI();
            license.CreateConnection();
            license.Connection.Open(ConnString());
            string machineCode = license.AddLicenseKey("", "", NewLicenseKey,
                                         ServerName, int.Parse(ServerPort), MachineCode);
            if (!string.IsNullOrEmpty(machineCode))
            {
                license.RemoveLicenseKey(LicenseID);
                // 'LicenseKeyEdited~' marks success, in the same reply format as AddLicense.
                Response.Write("LicenseKeyEdited~License Key '" + HttpUtility.HtmlEncode(NewLicenseKey) + "' successfully edited on CALRELIO.");
            }
            else
            {
                throw new Exception("License key '" + HttpUtility.HtmlEncode(NewLicenseKey) + "' is invalid.");
            }
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(license);
        }
    }

    /// <summary>
    /// Resets the validation count for the key posted as NewLicenseKey. Success writes nothing, so
    /// the client receives an empty body.
    /// </summary>
    private void ResetLicenseKey()
    {
        LicenseManagementAPI license = null;

        try
        {
            license = new LicenseManagementAPI();
            license.CreateConnection();
            license.Connection.Open(ConnString());
            license.ResetValidationCount(NewLicenseKey);
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(license);
        }
    }

    private void DeleteSelectedLicense()
    {
        LicenseManagementAPI license = null;
        try
        {
            license = new LicenseManagementAPI();
            license.CreateConnection();
            license.Connection.Open(ConnString());
            // Removes the license named by RemoveLicenseID. As with the reset, success returns an
            // empty body.
            license.RemoveLicenseKey(LicenseID);
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(license);
        }
    }

    #endregion

    #region Other

    /// <summary>
    /// Builds the connection string from the posted host name and port. UInt16.Parse accepts only 0
    /// to 65535: '5555' passes, '70000' throws OverflowException, and a missing port throws as
    /// well.
    /// </summary>
    private string ConnString()
    {
        string conString = string.Empty;

        return conString = ConnectionClass.GetConnectionString(_serverName, (uint)UInt16.Parse(_serverPort));
    }

    public void SystemKey()
    {
        LicenseManagementAPI license = null;
        try
        {
            license = new LicenseManagementAPI();
            license.CreateConnection();
            license.Connection.Open(ConnString());
            // The server key returned by the API is the whole reply body, with no prefix or
            // separator.
            Response.Write(license.GetServerKey());
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(license);
        }
    }


    #endregion

    #region LicensedUsers

    public void GetLicensedUsers()
    {
        SecurityManagementAPI securityApi = null;
        try
        {
            securityApi = new SecurityManagementAPI();
            securityApi.CreateConnection();
            securityApi.Connection.Open(ConnectionClass.GetConnectionString(_serverName, (uint)UInt16.Parse(_serverPort)));
            // Users come from the API's cleared security credential cache table. Source column 0
            // becomes CredentialID and column 4 becomes UserName.
            DataTable users = securityApi.GetClearedSecurityCredentialCache();
            DataTable userDetailsModel = GenerateUsersModelDataTable(users, "");

            DataView dv = new DataView(userDetailsModel);
            // Sorts by UserName in ascending order; the DataView overload of GenerateDataSet binds
            // the view, so rows render in this order.
            dv.Sort = "UserName";
            string userDetailsDataSet = GenerateDataSet(dv, new DataGridItemEventHandler(UserDataGrid_ItemDataBound), "tbLicenseUsers", Unit.Percentage(100));
            Response.Write(userDetailsDataSet);
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(securityApi);
        }
    }

    /// <summary>
    /// Populates the filtered datatable
    /// </summary>
    /// <param name="origModel"></param>
    /// <param name="systemKey"></param>
    /// <returns></returns>
    private DataTable GenerateUsersModelDataTable(DataTable origModel, string systemKey)
    {
        // Two fixed columns, addressed by index in UserDataGrid_ItemDataBound.
        DataTable dt = new DataTable();

        dt.Columns.Add("CredentialID");         // 0
        dt.Columns.Add("UserName");             // 1

        foreach (DataRow dr in origModel.Rows)
        {
            AddLicensedUserModelTable(ref dt, dr, "");
        }
        return dt;
    }

    /// <summary>
    /// Copies source column 0 (credential id) and column 4 (user name) into a new row of the
    /// two-column table.
    /// </summary>
    private void AddLicensedUserModelTable(ref DataTable dt, DataRow origModel, string systemKey)
    {
        DataRow dr = dt.NewRow();
        dr[0] = origModel[0];
        dr[1] = origModel[4];

        dt.Rows.Add(dr);
    }

    /// <summary>
    /// Displays the results from the datatable on the datagrid
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UserDataGrid_ItemDataBound(Object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        // Gives the header a localized caption and turns each user row into a checkbox carrying
        // the credential id, plus a clickable name div.
        System.Web.UI.WebControls.DataGridItem tempItem = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            tempItem.Cells[0].Text = " ";
            tempItem.Cells[0].Font.Bold = false;
            tempItem.Cells[0].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            // The caption is a localized resource; the checkbox column gets a single space as its
            // caption.
            tempItem.Cells[1].Text = Resources.Management.bcUsersGroups;
            tempItem.Cells[1].Font.Bold = false;
            tempItem.Cells[1].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            if (!tempItem.Cells[0].Text.Contains("$"))
            {
                // The checkbox value holds the credential id, and its click passes the row counter
                // to userSelectedEnableDelete.
                HtmlInputCheckBox _chbox = new HtmlInputCheckBox();
                _chbox.Attributes.Add("id", "credentialID_" + _gridCounter);
                _chbox.Style.Add(HtmlTextWriterStyle.Width, "15px");
                _chbox.Style.Add(HtmlTextWriterStyle.Height, "15px");
                _chbox.Attributes.Add("onclick", "javascript:userSelectedEnableDelete('" + _gridCounter + "');");

                _chbox.Value = ((System.Data.DataRowView)tempItem.DataItem).Row.ItemArray[0].ToString();

                tempItem.Cells[0].Controls.Add(_chbox);
                tempItem.Cells[0].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[0].Width = Unit.Percentage(5);

                HtmlGenericControl _licProduct = new HtmlGenericControl();
                _licProduct.TagName = "div";
                _licProduct.Attributes.Add("id", "userName_" + _gridCounter);
                // Clicking the name passes the same counter to userSelected, so both controls in a
                // row share one id suffix.
                _licProduct.Attributes.Add("onclick", "javascript:userSelected('" + _gridCounter + "');");
                tempItem.Cells[1].Controls.Add(_licProduct);
                tempItem.Cells[1].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tempItem.Cells[1].Width = Unit.Pixel(300);

                _licProduct.InnerText = ((System.Data.DataRowView)tempItem.DataItem).Row.ItemArray[1].ToString();
                _gridCounter++;
            }
            else
            {
                tempItem.Cells[0].Visible = false;
                tempItem.Cells[1].Visible = false;
                tempItem.Cells[2].Visible = false;
                tempItem.Cells[0].Text = "";
                tempItem.Cells[1].Text = "";
                tempItem.Cells[2].Text = "";
            }

        }
    }

    /// <summary>
    /// Removes every credential whose id is listed in the posted CredentialID XML.
    /// </summary>
    public void RemoveLicensedUsers()
    {
        SecurityManagementAPI securityApi = null;

        try
        {
            securityApi = new SecurityManagementAPI();
            securityApi.CreateConnection();
            securityApi.Connection.Open(ConnectionClass.GetConnectionString(_serverName, (uint)UInt16.Parse(_serverPort)));

            // CredentialID must be XML text followed by exactly one extra character, which is cut
            // off here; an empty value makes Substring throw. For example,
            // '<ids><id>a</id><id>b</id></ids>,' becomes XML with two id elements.
            CredentialID = CredentialID.Substring(0, CredentialID.Length - 1); // get rid of the trailing comma
            XmlDocument doc = new XmlDocument();
            // With a null XmlResolver, LoadXml does not fetch external DTDs or entities referenced
            // by the posted text.
            doc.XmlResolver = null;
            doc.LoadXml(CredentialID);// split into xml base so we can iterate through a list of firstnames
            // '//id' finds id elements at any depth. Each inner text goes to RemoveCredential in
            // document order, and if one call fails the loop stops with the earlier removals
            // already done.
            foreach (XmlNode xn in doc.SelectNodes("//id"))
            {
                securityApi.RemoveCredential(xn.InnerText);
            }

        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(securityApi);
        }
    }
    #endregion
}
