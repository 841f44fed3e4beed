/*
 * Builds and shows a report from a stored XML report description, or shows a report already
 * published to a report server. Page_Load picks the path. If the report ID has no server path,
 * buildReport loads the description into rptXML, reads groups, parameters and filters into hidden
 * fields and into rdlObj, and assembles a SmartObject SQL query. It then runs that query through
 * an SOConnection, loads the generated definition into the local viewer and binds the result as
 * "DataSet1". The private helpers all read the shared rptXML and write into rdlObj or paramWhere,
 * so rptXML must be loaded before any of them runs.
 */
#region Using Directives

using System;
using System.Web;
using System.Xml;
using System.IO;
using System.Text;
using System.Data;
using System.Drawing;
using System.Security.Principal;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Microsoft.Reporting.WebForms;




#endregion

public partial class ReportDesigner_ReportWizard_ReportViewer : BaseForm
{
    /// <summary>
    /// Looks up report paths and report XML by numeric ID; Page_Load and buildReport use it to find
    /// where the report comes from.
    /// </summary>
    Reporting.ReportWizard rptObj = new Reporting.ReportWizard();
    /// <summary>
    /// Collects groups, styles, parameters, columns and drillthrough URLs as the helpers run, and
    /// produces the report definition at the end of buildReport.
    /// </summary>
    reportBuilder.RDLBuilder rdlObj = new reportBuilder.RDLBuilder();
    /// <summary>
    /// Filled by buildParamSection with parameter conditions, then read by buildReport as the
    /// HAVING clause. Because it is a field of the page instance, it starts empty on each request.
    /// </summary>
    StringBuilder paramWhere = new StringBuilder();
    /// <summary>
    /// Filled once by buildReport with the preview or saved report XML; isReportProperty,
    /// buildWhereClause, buildReportData and buildDataSet all read it afterwards.
    /// </summary>
    XmlDocument rptXML = new XmlDocument();

    #region PageEvents

    /// <summary>
    /// Runs before the page is built and marks the response as never cacheable, so going back or
    /// reloading asks the server again instead of showing a stale report.
    /// </summary>
    protected override void OnPreInit(EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
    }

    /// <summary>
    /// Page_Load function, function to check where to load the report from
    /// External source or dynamicly built.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        ClientScriptManager cs = this.Page.ClientScript;
        // The FileVersion query value makes the URL change when the scripts change, so browsers
        // fetch the new script instead of a cached copy.
        cs.RegisterClientScriptInclude("ViewerScript", "../../Script/ReportViewer.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        cs.RegisterClientScriptInclude("Generic", "../../Script/Generic.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        cs.RegisterClientScriptInclude("Calendar", "../../Script/ReportCalendar.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        string rptPath = "";
        string treeType = "";

        // The handler is attached on every request, including postbacks, so drillthrough clicks
        // raised during a postback still reach it.
        ReportViewer1.Drillthrough += new Microsoft.Reporting.WebForms.DrillthroughEventHandler(this.ReportViewer1_Drillthrough);

        // A missing ReportID converts to 0, because Convert.ToInt32 of a null string gives 0; an
        // empty path that comes back sends the page down the dynamic-build branch.
        rptPath = rptObj.getReportPath(Convert.ToInt32(Request.QueryString["ReportID"]));
        // Only a non-empty TreeType is copied; otherwise treeType stays "".
        if (Request.QueryString["TreeType"] != null && Request.QueryString["TreeType"].ToString() != "")
        {
            treeType = Request.QueryString["TreeType"].ToString();
        }

        // An empty path means no published report exists for this ID. The report is rebuilt from
        // its XML on every request, postbacks included, and the edit, rerun and save-as controls
        // are shown.
        if (rptPath == "")
        {
            // The ReportPath does not exist, therefore we are Rendering or Previewing the Report.
            ReportType.Value = "BlackBox";
            // The buttons shown here for the built report are the opposite of those in the Custom
            // branch below; keep the two sets in step when adding controls.
            Edit.Visible = true;
            Rerun.Visible = true;
            Rerun2.Visible = false;
            SaveAs.Visible = true;
            // BUILD DYNAMIC MARSHALLED REPORT
            this.buildReport();

        }
        else
        {
            // The report already exists, therefore we want to view the selected report.
            if (!IsPostBack)
            {
                // A published report is rendered only on the first request; on postbacks the
                // viewer keeps its own server-report state.
                ReportType.Value = "Custom";
                Edit.Visible = false;
                Rerun.Visible = false;
                Rerun2.Visible = true;
                SaveAs.Visible = false;
                // This runs only inside the !IsPostBack guard, so the viewer is pointed at the
                // server report once per page visit.
                renderReport(rptPath);
            }
        }
    }




    /// <summary>
    /// Handles a drillthrough by impersonating the current user.
    /// </summary>
    protected void ReportViewer1_Drillthrough(object sender, Microsoft.Reporting.WebForms.DrillthroughEventArgs e)
    {
        // Stays null when the site uses Forms authentication, so the finally block only undoes an
        // impersonation that really started.
        WindowsImpersonationContext impersonationContext = null;
        try
        {
            // Any setting other than exactly "Forms", a missing one included, takes the Windows
            // impersonation path.
            if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                IIdentity iden = HttpContext.Current.User.Identity;
                // The cast throws InvalidCastException when the current identity is not a
                // WindowsIdentity; the catch below turns that into a message on the page.
                WindowsIdentity winIden = (WindowsIdentity)iden;
                impersonationContext = winIden.Impersonate();
            }
        }
        catch (Exception ex)
        {
            this.ShowError(ex.Message);
        }
        finally
        {
            // Undo runs even if ShowError was reached, so the request thread gets its own identity
            // back.
            if (impersonationContext != null)
            {
                impersonationContext.Undo();
            }
        }
    }


    /// <summary>
    /// Function to render an existing report from the report server.
    /// </summary>
    private void renderReport(string ReportPath)
    {
        // Remote mode makes the viewer fetch and render the report on the server named in the
        // ReportServer setting; a malformed value throws UriFormatException here.
        ReportViewer1.ProcessingMode = ProcessingMode.Remote;
        ReportViewer1.ServerReport.ReportServerUrl = new Uri(System.Configuration.ConfigurationManager.AppSettings["ReportServer"].ToString());

        // If the viewer is still inside a drillthrough report, PerformBack is repeated until the
        // parent report is current again, so the path set below applies to the top-level report.
        while (ReportViewer1.ServerReport.IsDrillthroughReport)
        {
            ReportViewer1.PerformBack();
        }

        if (Request.QueryString["ReportID"] != null)
        {
            ReportID.Value = Request.QueryString["ReportID"];
        }
        if (Request.QueryString["TreeType"] != null)
        {
            TreeType.Value = Request.QueryString["TreeType"];
        }

        ReportViewer1.ShowBackButton = true;
        // ReportViewerCredentials supplies the login the viewer uses when it talks to the report
        // server.
        ReportViewer1.ServerReport.ReportServerCredentials = new ReportViewerCredentials();
        ReportViewer1.ServerReport.ReportPath = ReportPath;
        // Refresh makes the viewer load the report at the path just set; the path must be assigned
        // before this call.
        ReportViewer1.ServerReport.Refresh();
    }


    /// <summary>
    /// Function to render a new dynamicly generated Report
    /// All data passed to the xsd at form Load is fetched through
    /// Request objects and dynamically marshalled onto the xsd at
    /// runtime.
    /// </summary>
    private void buildReport()
    {
        // Every failure below, from bad XML paths and missing attributes to query or connection
        // errors, ends in one of the two catch blocks and is shown with ShowError instead of being
        // thrown further.
        try
        {
            StringBuilder htmlResult = new StringBuilder();
            int i = 0;

            // Hidden fields keep the ID and tree type on the page so that client script and later
            // postbacks can send them back.
            ReportID.Value = Request.QueryString["ReportID"];
            TreeType.Value = Request.QueryString["TreeType"];
            // Each query-string pair with a key becomes "key~value|". For example,
            // ?ReportID=5&viewOption=View gives "ReportID~5|viewOption~View|", which is later
            // passed to getReportDefinition.
            if (Request.QueryString.Count > 0)
            {
                for (i = 0; i < Request.QueryString.Count; i++)
                {
                    if (Request.QueryString.Keys[i] != null)
                    {
                        htmlResult.Append(Request.QueryString.Keys[i].ToString()
                            + "~" + Request.QueryString[i].ToString() + "|");
                    }
                }
            }

            // Only the exact value "Preview" loads the preview XML; any other value, a missing one
            // included, loads the saved report XML.
            viewOption.Value = Request.QueryString["viewOption"];
            if (Request.QueryString["viewOption"] == "Preview")
            {
                rptXML.LoadXml(rptObj.getPreviewXML(Convert.ToInt32(Request.QueryString["ReportID"])).OuterXml);
            }
            else
            {
                rptXML.LoadXml(rptObj.getReportXML(Convert.ToInt32(Request.QueryString["ReportID"])).OuterXml);
            }

            // SelectSingleNode returns null when a node is missing, so any absent ReportInfo/Type,
            // Name or FilterCondition node raises an exception that the general catch reports.
            rdlObj.reportType = rptXML.SelectSingleNode("Report/ReportInfo/Type").InnerText.ToString();
            string rptTitle = rptXML.SelectSingleNode("Report/ReportInfo/Name").InnerText.ToString();
            reportName.InnerText = String.Format("{0} >> {1}", GetGlobalResourceObject("ReportViewer", "ReportViewerHeading").ToString(), rptTitle);
            hReportName.Value = rptXML.SelectSingleNode("Report/ReportInfo/Name").InnerText.ToString();

            // The hidden fields filled here are strings with their own separators, produced by the
            // build*Section helpers further down.
            grpFields.Value = buildGrpSection((rptXML.SelectSingleNode("Report/DataSet")));
            // Besides filling paramList, this call fills paramWhere and rdlObj.paramList, so it
            // has to run before the HAVING clause is added below.
            paramList.Value = buildParamSection(rptXML.SelectNodes("Report/Parameters/ParameterObject"));
            filterList.Value = buildFilterSection(rptXML.SelectNodes("Report/Filters"));
            ReportLayout.Value = rptXML.SelectSingleNode("Report/ReportInfo/Type").InnerText.ToString();
            reportFilterConditions.Value = rptXML.SelectSingleNode("Report/FilterCondition").InnerText.ToString();
            // Summary reports, and any report with row groups, use the row-only grouping unless
            // the type is Matrix. A Matrix report takes the next branch, which adds column groups
            // as well, so no report is grouped twice.
            if ((rptXML.SelectSingleNode("Report/ReportInfo/Type").InnerText.ToString() == "Summary"
            || rptXML.SelectNodes("Report/RowGrouping/RowGroup").Count > 0)
            && rptXML.SelectSingleNode("Report/ReportInfo/Type").InnerText.ToString() != "Matrix")
            {
                buildReportGroup(rptXML.SelectNodes("Report/RowGrouping/RowGroup"));
            }
            // In the Matrix case both row and column groups reach rdlObj, and currentGrouping gets
            // a "|" between the two parts.
            if (rptXML.SelectSingleNode("Report/ReportInfo/Type").InnerText.ToString() == "Matrix")
            {
                buildReportGroup(rptXML.SelectNodes("Report/RowGrouping/RowGroup"), rptXML.SelectNodes("Report/ColumnGrouping/ColumnGroup"));
            }

            //BUILD DATA QUERY
            StringBuilder strDataSQL = new StringBuilder();
            // buildReportData returns "SELECT cols FROM objects"; filters, parameter conditions
            // and the HAVING clause are added after it in this order.
            strDataSQL.Append(buildReportData().ToString());
            // This is "" when the report has no Filter nodes, and " WHERE ..." otherwise.
            string strWhereSQL = buildWhereClause().ToString();
            //ADD FILTERS
            if (strWhereSQL != "")
            {
                strDataSQL.Append(strWhereSQL);
            }
            //ADD PARAMETER WHERE CLAUSE
            bool firstParamCondition = true;
            // Query-string entries before index 3 are never turned into conditions. From index 3
            // on, only keys that isReportProperty matches are kept, so ReportID, viewOption,
            // publishReport and other keys that are not columns are skipped.
            for (i = 3; i < Request.QueryString.Count; i++)
            {
                string paramKey = Request.QueryString.AllKeys[i];
                // This check is what stops arbitrary query-string keys from reaching the SQL as
                // column names; a key is used only when it exactly names a column
                // Object.Method.Property of the report's DataSet, ignoring case.
                if (!isReportProperty(paramKey))
                {
                    continue;
                }
                // If a filter WHERE is already present, each parameter is added with " and ".
                // Otherwise the first one opens the clause with " Where ". In both cases single
                // quotes are doubled; only the no-filter branch trims the value.
                if (strWhereSQL != "")
                {
                    strDataSQL.Append(" and " + paramKey
                        + " = '" + Request.QueryString[i].ToString().Replace("'", "''") + "'");
                }
                else
                {
                    // firstParamCondition is cleared only after a column key has been appended, so
                    // skipped keys never use up the opening " Where ".
                    if (firstParamCondition)
                    {
                        strDataSQL.Append(" Where ");
                    }
                    else
                    {
                        strDataSQL.Append(" and ");
                    }

                    strDataSQL.Append(paramKey
                        + " = '" + Request.QueryString[i].ToString().Trim().Replace("'", "''") + "'");
                }
                // Reached only for keys that passed isReportProperty, because the continue above
                // jumps past it.
                firstParamCondition = false;
            }
            //ADD AGRIGATE QUERY
            if (paramWhere.ToString() != "")
            {
                // paramWhere usually ends with " and " from buildParamSection; that trailing text
                // is dropped by the check just below.
                strDataSQL.Append(" HAVING " + paramWhere.ToString());
            }

            // Drops a trailing "and ". For example, "... HAVING (A.m.p = 'x' or A.m.p = 'y') and "
            // becomes "... HAVING (A.m.p = 'x' or A.m.p = 'y') ". The Substring call assumes the
            // query is at least four characters long, which the "SELECT " prefix ensures.
            if (strDataSQL.ToString().Substring(strDataSQL.Length - 4, 4) == "and ")
            {
                strDataSQL.Remove(strDataSQL.Length - 4, 4);
            }
            //BUILD DATASET

            buildDataSet();

            //BUILD REPORT DEFINITION
            byte[] byteArray;
            string strTableName = "Results";
            DataTable rptTable = new DataTable(strTableName);
            DataSet rptds = new DataSet();

            // Only the exact string "true" selects the publishing overload, which also receives
            // the SQL text and the report name.
            string publishReport = "false";
            if (Request.QueryString["publishReport"] != null)
            {
                publishReport = Request.QueryString["publishReport"].ToString();
            }
            if (publishReport == "true")
            {
                // The generated definition gets a trailing CRLF and is UTF-8 encoded, so the
                // StreamReader below can read it back as text.
                byteArray = Encoding.UTF8.GetBytes(
                    rdlObj.getReportDefinition(htmlResult.ToString(),
                    strDataSQL.ToString(), hReportName.Value).OuterXml + "\r\n");
            }
            else
            {
                //BUILD STANDARD DEFINITION
                byteArray = Encoding.UTF8.GetBytes(rdlObj.getReportDefinition(htmlResult.ToString()).OuterXml + "\r\n");
            }

            // The bytes are written and the position is rewound to 0 before the reader is created;
            // without the rewind the reader would start at the end and load an empty definition.
            using (Stream inputStream = new MemoryStream())
            {

                inputStream.Write(byteArray, 0, byteArray.Length);
                // The position is reset after the write so that reading starts from the first
                // byte.
                inputStream.Position = 0;
                using (StreamReader sr = new StreamReader(inputStream))
                {
                    ReportViewer1.LocalReport.LoadReportDefinition(sr);
                }
            }

            ReportViewer1.LocalReport.DisplayName = rptTitle;
            ReportViewer1.LocalReport.EnableHyperlinks = true;
            ReportViewer1.LinkActiveColor = System.Drawing.Color.Blue;
            ReportViewer1.LinkActiveHoverColor = System.Drawing.Color.Blue;

            // A missing RowLimitRecordCount converts to 0; -1 turns the limit off.
            int RowlimitVal = Convert.ToInt32(System.Web.Configuration.WebConfigurationManager.AppSettings["RowLimitRecordCount"]);

            DataTable definition = new DataTable("tbl1");

            // The SOConnection is disposed at the end of the using block even if Open, Fill or the
            // command throws.
            using (SourceCode.Data.SmartObjectsClient.SOConnection soconnection = new SourceCode.Data.SmartObjectsClient.SOConnection(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["HostingService"].ToString(), Convert.ToUInt32(System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"]))))
            {
                // Impersonation is held only while the connection opens and is undone in the
                // finally block, so the query runs on the connection that was opened under the
                // user's identity.
                if (soconnection.State != System.Data.ConnectionState.Open)
                {
                    WindowsImpersonationContext impersonationContext = null;
                    try
                    {
                        if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
                        {
                            IIdentity iden = HttpContext.Current.User.Identity;
                            WindowsIdentity winIden = (WindowsIdentity)iden;
                            impersonationContext = winIden.Impersonate();
                        }

                        // DirectExecution is set before Open, so it takes effect for the
                        // connection opened here.
                        soconnection.DirectExecution = true;

                        soconnection.Open();
                        // we need this to sort out duplicate names to clash, need to keep the name template around for easier debugging.
                        soconnection.AutoAlias = true;
                    }
                    finally
                    {
                        // Undo and Dispose run even when Open throws, so the thread never keeps
                        // the impersonated identity.
                        if (impersonationContext != null)
                        {
                            impersonationContext.Undo();
                            impersonationContext.Dispose();
                        }
                    }
                }
                // The command runs the assembled SQL text as is, with no command parameters.
                using (SourceCode.Data.SmartObjectsClient.SOCommand command = new SourceCode.Data.SmartObjectsClient.SOCommand(strDataSQL.ToString(), soconnection))
                {
                    // rptTable is added under the name "Results" before Fill, so a Fill targeting
                    // "Results" puts the rows into this same table, which is later bound to the
                    // viewer.
                    rptds.Tables.Add(rptTable);
                    command.CommandType = System.Data.CommandType.Text;
                    using (SourceCode.Data.SmartObjectsClient.SODataAdapter adapter = new SourceCode.Data.SmartObjectsClient.SODataAdapter(command))
                    {

                        // With a limit of N, up to N + 1 rows are fetched; getting N + 1 rows
                        // shows that more exist. For example, a limit of 500 fetches at most 501
                        // rows and shows the count message when 501 come back.
                        if (RowlimitVal != -1)//do not proceed when Rowcount is set to -1
                        {
                            //get the size of the existing report.
                            adapter.Fill(rptds, 0, (RowlimitVal + 1), strTableName);
                            //If it is more than CurrentReportLimitSize then display the maxsize message
                            if (rptds.Tables[0].Rows.Count > RowlimitVal)
                            {
                                // The message is built from two global resource strings with the
                                // limit between them; the rows already fetched are still bound and
                                // displayed.
                                RecordCount.InnerText = GetGlobalResourceObject("ReportDesigner", "CountHeaderPre").ToString() + " " + RowlimitVal.ToString() + " " + GetGlobalResourceObject("ReportDesigner", "CountHeaderPost").ToString();
                            }
                        }
                        else
                        {
                            // With -1 every row is loaded, with no cap.
                            adapter.Fill(rptds, strTableName);
                        }
                    }
                }

                // The connection is closed here, and disposal at the end of the using block
                // follows.
                soconnection.Close();

            }
            
            // The source is registered under the name "DataSet1" and holds the filled rptTable.
            ReportDataSource rptDS = new ReportDataSource("DataSet1");
            rptDS.Name = "DataSet1";
            rptDS.Value = rptTable;


            ReportViewer1.ShowBackButton = false;
            // Old sources are cleared first, so a postback that rebuilds the report never binds
            // two sources with the same name.
            ReportViewer1.LocalReport.DataSources.Clear();

            ReportViewer1.LocalReport.DataSources.Add(rptDS);
            ReportViewer1.LocalReport.EnableHyperlinks = true;


            // Repeats PerformBack until the viewer is no longer showing a drillthrough report, the
            // same unwinding renderReport does before it loads its report.
            while (ReportViewer1.ServerReport.IsDrillthroughReport)
            {
                ReportViewer1.PerformBack();
            }
            
            //Execute the Report to view
            ReportViewer1.LocalReport.Refresh();


        }
        catch (UriFormatException)
        {
            // Raised by new Uri when the configured ReportServer address cannot be parsed; a fixed
            // installation message is shown instead of the exception text.
            this.ShowError("Either CALRELIO Reports has not been installed or the installation has not been configured correctly, please refer to your administrator.");
        }
        catch (Exception exc)
        {
            // Any other failure in building, querying or loading is shown by its message alone.
            this.ShowError(exc.Message);
        }
    }
    


    /// <summary>
    /// Passes each row group to rdlObj as "Object~Property~Description", with its style from the
    /// group's first child element. It also appends "Object.GUID.Method.Property:" to the
    /// currentGrouping hidden field.
    /// </summary>
    private void buildReportGroup(XmlNodeList xmldoc)
    {
        int i;
        for (i = 0; i < xmldoc.Count; i++)
        {
            XmlAttributeCollection xmlAttCol = xmldoc[i].Attributes;
            // Every attribute used here must exist; a missing one yields null, and reading .Value
            // on it throws, which ends up in buildReport's catch.
            rdlObj.reportGroup.Add(xmlAttCol["Object"].Value + "~" + xmlAttCol["Property"].Value + "~" + xmlAttCol["Description"].Value);
            // currentGrouping is appended to, never reset, so each group adds one colon-terminated
            // entry, for example "Cust.guid.List.City:Cust.guid.List.Region:".
            currentGrouping.Value = currentGrouping.Value + xmlAttCol["Object"].Value + "." + xmlAttCol["GUID"].Value + "." + xmlAttCol["Method"].Value + "." + xmlAttCol["Property"].Value + ":";
            // The style is taken from ChildNodes[0], so the first child of a RowGroup must be the
            // element that holds the font and colour attributes.
            xmlAttCol = xmldoc[i].ChildNodes[0].Attributes;
            rdlObj.reportGroupStyle.Add(xmlAttCol["FontWeight"].Value + "~" + xmlAttCol["FontStyle"].Value +
                "~" + xmlAttCol["textDecoration"].Value + "~" + xmlAttCol["FontSize"].Value + "~" + xmlAttCol["FontColor"].Value +
                "~" + xmlAttCol["Font"].Value + "~" + xmlAttCol["Align"].Value + "~" + xmlAttCol["BGColor"].Value);
        }
    }

    /// <summary>
    /// Matrix version: row and column groups each carry an Aggregation field and go to separate
    /// rdlObj lists. In currentGrouping the GUID is left out, and the row part is separated from
    /// the column part by "|".
    /// </summary>
    private void buildReportGroup(XmlNodeList xmldocRow, XmlNodeList xmldocColumn)
    {
        int i;
        for (i = 0; i < xmldocRow.Count; i++)
        {
            XmlAttributeCollection xmlAttCol = xmldocRow[i].Attributes;
            // The entry has four "~" fields here, against three in the single-list version,
            // because matrix cells need the aggregation.
            rdlObj.reportGroup.Add(xmlAttCol["Object"].Value + "~" + xmlAttCol["Property"].Value + "~" +
                xmlAttCol["Description"].Value + "~" + xmlAttCol["Aggregation"].Value);
            currentGrouping.Value = currentGrouping.Value + xmlAttCol["Object"].Value + "." + xmlAttCol["Method"].Value + "." + xmlAttCol["Property"].Value + ":";
            xmlAttCol = xmldocRow[i].ChildNodes[0].Attributes;
            rdlObj.reportGroupStyle.Add(xmlAttCol["FontWeight"].Value + "~" + xmlAttCol["FontStyle"].Value +
                "~" + xmlAttCol["textDecoration"].Value + "~" + xmlAttCol["FontSize"].Value + "~" + xmlAttCol["FontColor"].Value +
                "~" + xmlAttCol["Font"].Value + "~" + xmlAttCol["Align"].Value + "~" + xmlAttCol["BGColor"].Value);
        }
        // The "|" is always added, even when there are no row groups. For example, one row group
        // and one column group give "A.m.p:|B.m.q:".
        currentGrouping.Value = currentGrouping.Value + "|";
        // Column groups repeat the row-group steps but go into reportColumnGroup and
        // reportColumnGroupStyle.
        for (i = 0; i < xmldocColumn.Count; i++)
        {
            XmlAttributeCollection xmlAttCol = xmldocColumn[i].Attributes;
            rdlObj.reportColumnGroup.Add(xmlAttCol["Object"].Value + "~" + xmlAttCol["Property"].Value + "~" +
                xmlAttCol["Description"].Value + "~" + xmlAttCol["Aggregation"].Value);
            currentGrouping.Value = currentGrouping.Value + xmlAttCol["Object"].Value + "." + xmlAttCol["Method"].Value + "." + xmlAttCol["Property"].Value + ":";
            xmlAttCol = xmldocColumn[i].ChildNodes[0].Attributes;
            rdlObj.reportColumnGroupStyle.Add(xmlAttCol["FontWeight"].Value + "~" + xmlAttCol["FontStyle"].Value +
                "~" + xmlAttCol["textDecoration"].Value + "~" + xmlAttCol["FontSize"].Value + "~" + xmlAttCol["FontColor"].Value +
                "~" + xmlAttCol["Font"].Value + "~" + xmlAttCol["Align"].Value + "~" + xmlAttCol["BGColor"].Value);
        }
    }

    #endregion


    #region Private Functions
    /// <summary>
    /// Checks whether a name is an Object.Method.Property of the report's data set.
    /// </summary>
    private bool isReportProperty(string name)
    {
        // A null or empty key can never match a column, so it is rejected before any XML is
        // searched.
        if (String.IsNullOrEmpty(name))
        {
            return false;
        }
        // Searches the DataSet section, not ReportData, so any property of a DataSet object can be
        // used as a parameter even if it is not a displayed column.
        foreach (XmlNode column in rptXML.SelectNodes("Report/DataSet/Column"))
        {
            XmlNode colName = column.SelectSingleNode("Name");
            XmlNode colMethod = column.SelectSingleNode("Method");
            // Columns without a Name or Method node are skipped instead of throwing.
            if (colName == null || colMethod == null)
            {
                continue;
            }
            foreach (XmlNode prop in column.SelectNodes("Properties/Property"))
            {
                // Ignores case and needs all three parts. For example, "customer.list.city"
                // matches a column named Customer with Method List and Property City.
                if (String.Equals(name, colName.InnerText + "." + colMethod.InnerText + "." + prop.InnerText, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Function to build the where clause from the filter xsd nodes.
    /// </summary>
    private StringBuilder buildWhereClause()
    {
        // Turns each Filter node into one condition and puts them into the FilterCondition
        // template, where "[n]" marks where condition n goes. Conditions with no placeholder are
        // joined with AND.
        int i = 0;
        XmlNodeList xmldoc = rptXML.SelectNodes("Report/Filters/Filter");
        XmlAttributeCollection xmlAttCol;
        StringBuilder strWhere = new StringBuilder();
        ArrayList stringArray = new ArrayList();
        string strDateValues = "";
        string strFilter = "";

        // With no Filter nodes both strWhere and strFilter stay empty, so "" comes back and
        // buildReport adds no WHERE.
        if (xmldoc.Count > 0)
        {
            strWhere.Append(" WHERE ");
            for (i = 0; i < xmldoc.Count; i++)
            {
                xmlAttCol = xmldoc[i].Attributes;
                // DateTime filters become a two-sided range built by createValidDate; every other
                // type uses "Object.Method.Property op value".
                if (xmlAttCol["DataType"].Value == "DateTime")
                {
                    // The Value attribute of a DateTime filter names the range, such as "Today" or
                    // "Last30Days", and Interval holds an explicit range for other values.
                    strDateValues = createValidDate(xmlAttCol["Value"].Value, xmlAttCol["Interval"].Value, xmlAttCol["Object"].Value + "." + xmlAttCol["Method"].Value + "." + xmlAttCol["Property"].Value);
                    stringArray.Add(strDateValues);
                }
                else
                {
                    // The operator name is turned into a symbol, and the value is quoted or
                    // defaulted according to DataType.
                    stringArray.Add(xmlAttCol["Object"].Value + "." + xmlAttCol["Method"].Value + "." + xmlAttCol["Property"].Value + " "
                        + changeOperator(xmlAttCol["Operator"].Value) + " " + convertValue(xmlAttCol["Value"].Value, xmlAttCol["DataType"].Value));
                }
            }
            string strAssign = "";
            // The template uses 1-based markers: for conditions X and Y, "[1] OR [2]" becomes "X
            // OR Y".
            strFilter = rptXML.SelectSingleNode("Report/FilterCondition").InnerText;
            // i runs from 1 to the number of conditions so it matches the 1-based markers, while
            // stringArray itself is indexed from 0.
            for (i = 1; i < stringArray.Count + 1; i++)
            {
                // Replace changes every copy of the marker, so a "[1]" written twice gets
                // condition 1 twice.
                if (strFilter.ToString().Contains("[" + i.ToString() + "]"))
                {
                    strAssign = strFilter.Replace("[" + i.ToString() + "]", stringArray[i - 1].ToString());
                    strFilter = strAssign;
                }
                else
                {
                    // " AND " is added before a condition with no marker only when a marker has
                    // already been replaced and the text does not already end in "AND ".
                    if (!strFilter.EndsWith("AND ") && strAssign != "")
                        strFilter += " AND ";
                    // With an empty template, X and Y give "X AND Y AND "; the trailing "AND " is
                    // cut off below, leaving "X AND Y ".
                    strFilter = strFilter + stringArray[i - 1].ToString() + " AND ";
                }
            }


        }
        // Only the last four characters "AND " are cut off; the space before them stays, so the
        // SQL text can end with a space.
        if (strFilter.EndsWith("AND "))
        {
            strWhere.Append(strFilter.Remove(strFilter.Length - 4));
        }
        else
        {
            strWhere.Append(strFilter.ToString());
        }
        return strWhere;
    }

    /// <summary>
    /// function to replace drop downs and filters where dates are supplied.
    /// </summary>
    private string convertValue(string dataValue, string DataType)
    {
        // Types not handled below, and Number or AutoNumber values that are not empty, are passed
        // through unquoted.
        string strValue = dataValue;
        // FOR BUILD WHERE CLAUSE
        if (DataType == "Text" || DataType == "" || DataType == "YesNo" || DataType == "Memo" || DataType == "MultiValue")
        {
            // Text-like types, and an empty type, are wrapped in single quotes with embedded
            // quotes doubled: O'Neil becomes 'O''Neil'.
            strValue = "'" + dataValue.Replace("'", "''") + "'";
        }
        if (DataType == "System.String")
        {
            strValue = "'" + dataValue.Replace("'", "''") + "'";
        }
        // An empty DateTime becomes a fixed quoted default date, so the comparison is still valid
        // SQL.
        if (DataType == "DateTime" && dataValue == "")
        {
            strValue = "'1990/01/01'";
        }
        // A DateTime that is not empty is quoted as given, with no reformatting, unlike the
        // parameter path in buildParamSection.
        if (DataType == "DateTime" && dataValue != "")
        {
            strValue = "'" + dataValue.Replace("'", "''") + "'";
        }
        // An empty Number or AutoNumber becomes 0, so the SQL never has an operator with nothing
        // after it.
        if ((DataType == "Number" || DataType == "AutoNumber") && dataValue == "")
        {
            strValue = "0";
        }
        return strValue.ToString();
    }

    /// <summary>
    /// Function to create a valid Date from the filter Date Fields.
    /// </summary>
    private string createValidDate(string dateType, string Interval, string ObjValue)
    {
        // Returns "Obj >= 'start' and Obj < 'end'" in the sortable "s" format
        // (yyyy-MM-ddTHH:mm:ss); the start is included and the end is excluded.
        string strDateValues = "";
        ReportFunctions.DateFunctions RptDate = new ReportFunctions.DateFunctions();
        ArrayList dateArray = new ArrayList();
        // Each named range asks DateFunctions, with today's date, for a two-element list; element
        // 0 is used as the start and element 1 as the end.
        switch (dateType)
        {
            // "Today" is handled here: from midnight today up to midnight tomorrow, so every time
            // of day today matches.
            case "Today":
                dateArray.Add(DateTime.Today);
                dateArray.Add(DateTime.Today.AddDays(1));
                break;
            case "Yesterday":
                dateArray = RptDate.Yesterday(DateTime.Today);
                break;
            case "Tomorrow":
                dateArray = RptDate.Tomorrow(DateTime.Today);
                break;
            case "LastMonth":
                dateArray = RptDate.LastMonth(DateTime.Today);
                break;
            case "CurrentMonth":
                dateArray = RptDate.CurrentMonth(DateTime.Today);
                break;
            case "NextMonth":
                dateArray = RptDate.NextMonth(DateTime.Today);
                break;
            case "CurrentAndPreviousMonths":
                dateArray = RptDate.CurrentAndPreviousMonths(DateTime.Today);
                break;
            case "CurrentAndNextMonths":
                dateArray = RptDate.CurrentAndNextMonths(DateTime.Today);
                break;
            case "LastWeek":
                dateArray = RptDate.LastWeek(DateTime.Today);
                break;
            case "NextWeek":
                dateArray = RptDate.NextWeek(DateTime.Today);
                break;
            case "Last7Days":
                dateArray = RptDate.Last7Days(DateTime.Today);
                break;
            case "Last30Days":
                dateArray = RptDate.Last30Days(DateTime.Today);
                break;
            case "Last60Days":
                dateArray = RptDate.Last60Days(DateTime.Today);
                break;
            case "Last90Days":
                dateArray = RptDate.Last90Days(DateTime.Today);
                break;
            case "Last120Days":
                dateArray = RptDate.Last120Days(DateTime.Today);
                break;
            case "Next7Days":
                dateArray = RptDate.Next7Days(DateTime.Today);
                break;
            case "Next30Days":
                dateArray = RptDate.Next30Days(DateTime.Today);
                break;
            case "Next60Days":
                dateArray = RptDate.Next60Days(DateTime.Today);
                break;
            case "Next90Days":
                dateArray = RptDate.Next90Days(DateTime.Today);
                break;
            case "Next120Days":
                dateArray = RptDate.Next120Days(DateTime.Today);
                break;
        }
        // An unknown name leaves dateArray empty, and the range then comes from Interval.
        if (dateArray.Count == 0)
        {
            // Interval must look like "X and Y"; the text is split on " and ", and a value with no
            // second part makes dashSplitter[1] throw IndexOutOfRangeException, which
            // buildReport's catch reports.
            string strSplitter = Interval.Replace(" and ", "|");
            string[] dashSplitter = strSplitter.Split('|');
            // One day is added to the end so the whole last day is included: an end date Y gives
            // "< Y+1 00:00:00". AddDays(0) leaves the start date as it is.
            strDateValues = ObjValue + " >= '" + Convert.ToDateTime(dashSplitter[0]).AddDays(0).ToString("s") + "' and " + ObjValue + " < '" + Convert.ToDateTime(dashSplitter[1]).AddDays(1).ToString("s") + "'";
        }
        else
            strDateValues = ObjValue + " >= '" + ((DateTime)dateArray[0]).ToString("s") + "' and " + ObjValue + " < '" + ((DateTime)dateArray[1]).ToString("s") + "'";
        // The result is a full condition with its own column reference, so buildWhereClause uses
        // it without adding an operator.
        return strDateValues;
    }
    /// <summary>
    /// Turns the operator names stored in the XML into SQL symbols; any other text is returned
    /// unchanged and goes into the SQL as is.
    /// </summary>
    private string changeOperator(string operatorValue)
    {
        string strNewOperator = operatorValue;
        // The names must match exactly, spaces and case included; "greater" would not map to ">".
        switch (operatorValue)
        {
            case "Equal":
                strNewOperator = "=";
                break;
            case "Greater":
                strNewOperator = ">";
                break;
            case "Greater and Equal":
                strNewOperator = ">=";
                break;
            case "Smaller and Equal":
                strNewOperator = "<=";
                break;
            case "Smaller":
                strNewOperator = "<";
                break;
            case "Not Equal":
                strNewOperator = "<>";
                break;
        }
        return strNewOperator;
    }

    /// <summary>
    /// Function to build the complete report data from the datapage Xsd file.
    /// </summary>
    private StringBuilder buildReportData()
    {

        // Builds "SELECT col,... FROM Obj.Method,..." from the ReportData columns, row and column
        // groups and filters, and on the way hands each column's aggregation, property, style and
        // drillthrough URL to rdlObj.
        int i = 0;
        int k = 0;
        XmlNodeList xmlDSColumns = rptXML.SelectNodes("Report/ReportData/Column");
        XmlNodeList xmlRowGroup = rptXML.SelectNodes("Report/RowGrouping/RowGroup");
        XmlNodeList xmlColumnGroup = rptXML.SelectNodes("Report/ColumnGrouping/ColumnGroup");
        XmlNodeList xmlFilter = rptXML.SelectNodes("Report/Filters/Filter");
        XmlAttributeCollection xmlAttCol;
        StringBuilder strColumnsFrom = new StringBuilder();
        StringBuilder strSqlData = new StringBuilder();
        XmlAttributeCollection xmlStyAttCol;
        ArrayList strObjList = new ArrayList();

        string rptAggregation = "";

        // Not used by the CustomURL branch; the report-drillthrough branch uses it to cut the
        // current URL at its first "?".
        char[] splitParam = { '?' };

        // Every selected item ends with a comma and every FROM entry too; both trailing commas are
        // removed at the end.
        strSqlData.Append("SELECT ");
        strColumnsFrom.Append(" FROM ");
        // The aggregation loop inside stops one element early, so the last child of Aggregations
        // is never added. For example, Sum, Avg, X gives "Sum,Avg,".
        for (i = 0; i < xmlDSColumns.Count; i++)
        {
            // BUILD AGGREGATION LIST
            for (k = 0; k < xmlDSColumns[i].SelectSingleNode("Aggregations").ChildNodes.Count - 1; k++)
            {
                // Each aggregation name is followed by a comma, so the string rdlObj receives
                // always ends with ",".
                rptAggregation = rptAggregation + xmlDSColumns[i].SelectSingleNode("Aggregations").ChildNodes[k].InnerText.ToString() + ",";
            }
            // Like propertyList and the style strings below, this is set once per column, before
            // the next column's values are assigned.
            rdlObj.rptAggregation = rptAggregation;
            rptAggregation = "";
            xmlAttCol = xmlDSColumns[i].Attributes;
            xmlStyAttCol = xmlDSColumns[i].SelectSingleNode("Style").Attributes;
            // The format is "Object.Property~Name~DataType"; the Method part is left out here but
            // is part of the SELECT column.
            rdlObj.propertyList = xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Property"].Value.ToString()
                + "~" + xmlAttCol["Name"].Value.ToString() + "~" + xmlAttCol["DataType"].Value.ToString();

            // BUILD STYLE DATA LIST
            xmlStyAttCol = xmlDSColumns[i].SelectSingleNode("Style/Header").Attributes;
            // Header, body and footer styles are eight comma-separated values in a fixed order:
            // weight, style, decoration, size, colour, font, align, background colour.
            rdlObj.styleHead =
                    xmlStyAttCol["FontWeight"].Value.ToString() + "," +
                    xmlStyAttCol["FontStyle"].Value.ToString() + "," +
                    xmlStyAttCol["textDecoration"].Value.ToString() + "," +
                    xmlStyAttCol["FontSize"].Value.ToString() + "," +
                    xmlStyAttCol["FontColor"].Value.ToString() + "," +
                    xmlStyAttCol["Font"].Value.ToString() + "," +
                    xmlStyAttCol["Align"].Value.ToString() + "," +
                    xmlStyAttCol["BGColor"].Value.ToString();
            xmlStyAttCol = xmlDSColumns[i].SelectSingleNode("Style/Body").Attributes;
            rdlObj.styleBody =
                    xmlStyAttCol["FontWeight"].Value.ToString() + "," +
                    xmlStyAttCol["FontStyle"].Value.ToString() + "," +
                    xmlStyAttCol["textDecoration"].Value.ToString() + "," +
                    xmlStyAttCol["FontSize"].Value.ToString() + "," +
                    xmlStyAttCol["FontColor"].Value.ToString() + "," +
                    xmlStyAttCol["Font"].Value.ToString() + "," +
                    xmlStyAttCol["Align"].Value.ToString() + "," +
                    xmlStyAttCol["BGColor"].Value.ToString();
            xmlStyAttCol = xmlDSColumns[i].SelectSingleNode("Style/Footer").Attributes;
            rdlObj.styleFoot =
                    xmlStyAttCol["FontWeight"].Value.ToString() + "," +
                    xmlStyAttCol["FontStyle"].Value.ToString() + "," +
                    xmlStyAttCol["textDecoration"].Value.ToString() + "," +
                    xmlStyAttCol["FontSize"].Value.ToString() + "," +
                    xmlStyAttCol["FontColor"].Value.ToString() + "," +
                    xmlStyAttCol["Font"].Value.ToString() + "," +
                    xmlStyAttCol["Align"].Value.ToString() + "," +
                    xmlStyAttCol["BGColor"].Value.ToString();

            // The column is selected as Object.Method.Property; SELECT columns follow the order of
            // ReportData.
            strSqlData.Append(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString()
                + "." + xmlAttCol["Property"].Value.ToString() + ",");

            //Add the objects added to the select statement
            if (!strObjList.Contains(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString()))
            {
                strObjList.Add(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString());
            }

            // BUILD FROM TABLES, Each table is the object type of the column.ObjectType
            XmlNode drillthrough = xmlDSColumns[i].SelectSingleNode("drillthrough");
            // Every column must have a drillthrough node with a type attribute; "None" means no
            // link, "CustomURL" means an outside link, and any other value links to another report
            // through this page.
            if (drillthrough.Attributes["type"].Value == "None")
            {
                rdlObj.columnURL = "None";
            }
            else if (drillthrough.Attributes["type"].Value == "CustomURL")
            {
                /*URL*/
                StringBuilder paramURL = new StringBuilder();
                // columnURL is a report expression beginning with =" that joins quoted pieces with
                // & and field references.
                paramURL.Append("=\"" + drillthrough.Attributes["path"].Value.ToString());

                XmlNodeList urlParam = drillthrough.SelectNodes("Parameters/Parameter");

                // populate page parameters used to query smartobjects
                if (paramURL.ToString().Contains("?"))
                    paramURL.Append("&Bind=Private");
                else
                    paramURL.Append("?Bind=Private");

                // For one object parameter the result is ="path?Bind=Private&Id=" &
                // Fields!Order_Id.Value; parameters are joined with & " so each piece reopens the
                // quote.
                for (k = 0; k < urlParam.Count; k++)
                {
                    //READ THE PARAMETER XML Node
                    XmlNode inParam = urlParam.Item(k).SelectSingleNode("In");
                    XmlNode outParam = urlParam.Item(k).SelectSingleNode("Out");

                    //If the Parameter is of Object type then save the property value
                    //as a parameter into the reporting page
                    if (outParam.SelectSingleNode("ObjectName") != null && outParam.SelectSingleNode("PropName") != null)
                    {                       
                        // The field is named ObjectName_PropName; the same property is added to
                        // the SELECT below so the report data has that field.
                        paramURL.Append("&" + inParam.SelectSingleNode("ObjectName").InnerText.Trim() 
                            + "=\" & Fields!" + outParam.SelectSingleNode("ObjectName").InnerText
                            + "_" + outParam.SelectSingleNode("PropName").InnerText + ".Value");
                        strSqlData.Append(outParam.SelectSingleNode("ObjectName").InnerText + "." +
                            outParam.SelectSingleNode("Method").InnerText + "." +
                            outParam.SelectSingleNode("PropName").InnerText + ",");

                        //Add the objects added to the select statement
                        if (!strObjList.Contains(outParam.SelectSingleNode("ObjectName").InnerText + "." + outParam.SelectSingleNode("Method").InnerText))
                        {
                            strObjList.Add(outParam.SelectSingleNode("ObjectName").InnerText + "." + outParam.SelectSingleNode("Method").InnerText);
                        }

                    }
                    else /* static parameters are simply appended to the reporting page*/
                    {
                        // A static parameter puts its literal value in the URL and closes the
                        // quote itself.
                        paramURL.Append("&" + inParam.SelectSingleNode("ObjectName").InnerText.Trim() + "=" 
                            + outParam.SelectSingleNode("Value").InnerText + "\"");
                    }

                    // Every parameter but the last is followed by & " to start the next quoted
                    // piece.
                    if (k < urlParam.Count - 1)
                    { paramURL.Append(" & \""); }
                }

                // With no parameters the quote opened by =" is closed here, giving
                // ="path?Bind=Private".
                if (urlParam.Count == 0)
                {
                    paramURL.Append("\"");
                }
                // columnURL holds the URL expression for the current column.
                rdlObj.columnURL = paramURL.ToString();
                
            }
            else
            {
                // Everything before the first "?" of the current request URL is kept, so the link
                // points back at this page with new query values.
                string[] urlSplit = Request.Url.OriginalString.ToString().Split(splitParam);
                StringBuilder paramURL = new StringBuilder();
                // The path attribute holds the target report's ID, which becomes ReportID; View
                // and publishReport=false send the target down the dynamic build with a standard
                // definition.
                paramURL.Append("=\"" + urlSplit[0].ToString() + "?viewOption=View&publishReport=false&ReportID=" + drillthrough.Attributes["path"].Value.ToString());

                // GET PARAMETERS
                XmlNodeList urlParam = drillthrough.SelectNodes("Parameters/Parameter");

                // populate page parameters used to query smartobjects
                if (urlParam == null || urlParam.Count == 0)
                {
                    paramURL.Append(" & \"");
                }
                // Each parameter sends a field value of the current row,
                // Fields!ObjectName_PropName, to the target report.
                for (k = 0; k < urlParam.Count; k++)
                {
                    //READ THE PARAMETER XML Node
                    XmlNode inParam = urlParam.Item(k).SelectSingleNode("In");
                    XmlNode outParam = urlParam.Item(k).SelectSingleNode("Out");
                    //IF PARAMETER IS COLUMN THEN SAVE THE COLUMN NAME
                    if (outParam.SelectSingleNode("Value") == null)
                    {

                        // When Out has no Value node, the query key is the target's
                        // Object.Method.Property; isReportProperty in the target page can then
                        // turn it into a condition.
                        paramURL.Append("&" + outParam.SelectSingleNode("ObjectName").InnerText + "."
                            + outParam.SelectSingleNode("Method").InnerText + "." + outParam.SelectSingleNode("PropName").InnerText
                            + "=\" & Fields!" + inParam.SelectSingleNode("ObjectName").InnerText + "_"
                            + inParam.SelectSingleNode("PropName").InnerText + ".Value");

                    }
                    //IF PARAMETER IS FROM URL THEN SAVE THE URL PARAMETER NAME
                    else
                    {
                        // When Out has a Value node, its text is used as the query-string key
                        // instead.
                        paramURL.Append("&" + outParam.SelectSingleNode("Value").InnerText + "=\" & Fields!"
                            + inParam.SelectSingleNode("ObjectName").InnerText + "_"
                            + inParam.SelectSingleNode("PropName").InnerText + ".Value");
                    }

                    if (k < urlParam.Count - 1)
                    { paramURL.Append(" & \""); }

                    // The In property is selected so that its Fields! reference exists in the
                    // result set.
                    strSqlData.Append(inParam.SelectSingleNode("ObjectName").InnerText + "." +
                        inParam.SelectSingleNode("Method").InnerText + "." +
                        inParam.SelectSingleNode("PropName").InnerText + ",");
                }
                rdlObj.columnURL = paramURL.ToString();
            }

        }
        //BUILD COLUMNS
        for (i = 0; i < xmlRowGroup.Count; i++)
        {
            // Group columns are added to the SELECT after the data columns, in row-group then
            // column-group order.
            xmlAttCol = xmlRowGroup[i].Attributes;
            strSqlData.Append(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString()
                + "." + xmlAttCol["Property"].Value.ToString() + ",");
            //Add the objects added to the select statement
            if (!strObjList.Contains(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString()))
            {
                strObjList.Add(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString());
            }
        }
        for (i = 0; i < xmlColumnGroup.Count; i++)
        {
            xmlAttCol = xmlColumnGroup[i].Attributes;
            strSqlData.Append(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString()
                + "." + xmlAttCol["Property"].Value.ToString() + ",");
            //Add the objects added to the select statement
            if (!strObjList.Contains(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString()))
            {
                strObjList.Add(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString());
            }
        }
        // Filters add only their objects to FROM, not columns to SELECT, so the WHERE clause can
        // refer to them.
        for (i = 0; i < xmlFilter.Count; i++)
        {
            xmlAttCol = xmlFilter[i].Attributes;
            //Add the objects added to the where clause
            if (!strObjList.Contains(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString()))
            {
                strObjList.Add(xmlAttCol["Object"].Value.ToString() + "." + xmlAttCol["Method"].Value.ToString());
            }
        }
        // Each FROM entry is an Object.Method pair, with a comma after it.
        for (i = 0; i < strObjList.Count; i++)
        {
            strColumnsFrom.Append(strObjList[i].ToString() + ",");
        }
        // Removes the trailing comma of the SELECT list and then of the FROM list.
        strSqlData.Remove(strSqlData.Length - 1, 1);
        strColumnsFrom.Remove(strColumnsFrom.Length - 1, 1);
        // The result is "SELECT a,b FROM X.m,Y.n" with nothing after it; buildReport adds WHERE
        // and HAVING afterwards.
        strSqlData.Append(strColumnsFrom.ToString());
        return strSqlData;
    }


    /// <summary>
    /// Function to build the complete datasets for the datapage Xsd file.
    /// </summary>
    private void buildDataSet()
    {
        // Sends every property of every DataSet object to rdlObj.fullPropertyList as
        // "Name.Property", one assignment per property.
        XmlNodeList xmlDSCols = rptXML.SelectNodes("Report/DataSet/Column");
        XmlNodeList xmlCols;
        XmlNodeList xmlCounter;
        string strColName = "";
        int i = 0;
        int j = 0;
        //Build Column Section
        for (i = 0; i < xmlDSCols.Count; i++)
        {
            // The first child of a column is taken as its name, so Name must be the first element
            // of each DataSet Column.
            xmlCols = xmlDSCols[i].ChildNodes;
            // The name of the column's object is used as the prefix for each property.
            strColName = xmlCols[0].InnerText;
            xmlCounter = xmlDSCols[i].SelectNodes("Properties/Property");
            for (j = 0; j < xmlCounter.Count; j++)
            {
                // Called once per property in document order; for example, Customer with City and
                // Region gives "Customer.City" and then "Customer.Region".
                rdlObj.fullPropertyList = strColName + "." + xmlCounter[j].InnerText.ToString();
            }
        }
    }

    /// <summary>
    /// Function to build the filter section from the file xsd file.
    /// </summary>
    private string buildFilterSection(XmlNodeList xmldoc)
    {
        // Gives "Object~Property~DataType~Operator~Value|" for each filter, with "~Interval" added
        // for DateTime filters, for the filterList hidden field.
        StringBuilder strRetValue = new StringBuilder();
        int i = 0;

        // Only the first Report/Filters node is read, and its Filter children; the report XML must
        // have a Filters element even when it is empty.
        for (i = 0; i < xmldoc[0].SelectNodes("Filter").Count; i++)
        {
            XmlAttributeCollection xmlAttCol = xmldoc[0].SelectNodes("Filter")[i].Attributes;
            strRetValue.Append(xmlAttCol["Object"].Value + "~" + xmlAttCol["Property"].Value + "~" + xmlAttCol["DataType"].Value
                + "~" + xmlAttCol["Operator"].Value + "~" + xmlAttCol["Value"].Value);

            // Only DateTime filters carry an Interval, so other entries have five fields and these
            // have six.
            if (xmlAttCol["DataType"].Value == "DateTime")
            {
                strRetValue.Append("~" + xmlAttCol["Interval"].Value);
            }
            // Each filter entry ends with "|", including the last.
            strRetValue.Append("|");
        }
        return strRetValue.ToString();
    }


    /// <summary>
    /// Function to build the group section from the RowGroupingdatapageXsd file.
    /// </summary>
    private string buildGrpSection(XmlNode rptXML)
    {
        // The rptXML parameter here is the DataSet node passed in, not the page field of the same
        // name.
        int i = 0;
        int j = 0;
        // Produces "Name:Method:GUID:prop1~prop2~|" for each column for the grpFields hidden
        // field; each property and each column ends with its separator.
        XmlNodeList xmlCols = rptXML.SelectNodes("Column");
        XmlNodeList xmlCounter;
        StringBuilder strBuildResult = new StringBuilder();
        for (i = 0; i < xmlCols.Count; i++)
        {
            // Name, Method and GUID must be present; a missing node makes InnerText throw, and
            // buildReport's catch reports it.
            strBuildResult.Append(xmlCols[i].SelectSingleNode("Name").InnerText + ":" + xmlCols[i].SelectSingleNode("Method").InnerText + ":" + xmlCols[i].SelectSingleNode("GUID").InnerText
                + ":");
            xmlCounter = xmlCols[i].SelectNodes("Properties/Property");
            for (j = 0; j < xmlCounter.Count; j++)
            {
                strBuildResult.Append(xmlCounter[j].InnerText.ToString() + "~");
            }
            // A column with no properties still gives "Name:Method:GUID:|".
            strBuildResult.Append("|");
        }
        return strBuildResult.ToString();
    }


    /// <summary>
    /// Function to build the parameter section from the file xsd file.
    /// </summary>
    private string buildParamSection(XmlNodeList xmldoc)
    {
        // Gives the paramList string and, on the way, fills rdlObj.paramList and the paramWhere
        // HAVING text that buildReport uses.
        StringBuilder strRetValue = new StringBuilder();
        int i = 0;
        int j = 0;
        int k = 0;
        XmlAttributeCollection xmlAttbutes;
        XmlAttributeCollection xmlInAttbutes;

        char[] splitParam = { ',' };

        // Each ParameterObject becomes "Object~Method~GUID>", then "Name~Type~Value>" for each
        // child, then "|".
        for (i = 0; i < xmldoc.Count; i++)
        {
            xmlAttbutes = xmldoc[i].Attributes;
            // Every child of a ParameterObject is read as a parameter element, so it must have
            // Name, Type, Value and Nullable attributes.
            strRetValue.Append(xmlAttbutes["Object"].Value + "~" + xmlAttbutes["Method"].Value + "~" + xmlAttbutes["GUID"].Value + ">");
            for (j = 0; j < xmldoc[i].ChildNodes.Count; j++)
            {
                xmlInAttbutes = xmldoc[i].ChildNodes[j].Attributes;
                strRetValue.Append(xmlInAttbutes["Name"].Value + "~" + xmlInAttbutes["Type"].Value + "~" + xmlInAttbutes["Value"].Value.Trim() + ">");
                // rdlObj gets "Object~Method:Name~Type~Value~Nullable"; the value here is not
                // trimmed, unlike the one in the hidden-field string.
                rdlObj.paramList.Add(xmlAttbutes["Object"].Value + "~" + xmlAttbutes["Method"].Value + ":" + xmlInAttbutes["Name"].Value + "~" + xmlInAttbutes["Type"].Value + "~" + xmlInAttbutes["Value"].Value + "~" + xmlInAttbutes["Nullable"].Value);

                // A comma in the value makes it a list of choices, checked with OR.
                string[] splitValue = xmlInAttbutes["Value"].Value.ToString().Split(splitParam);
                // For example, Type Text with value "a, b" gives "(O.M.N = 'a' or O.M.N = 'b') and
                // ", with each choice trimmed and quoted by convertValue.
                if (splitValue.Length > 1)
                {
                    // The parentheses keep the OR group apart from the AND conditions joined
                    // around it.
                    paramWhere.Append("(");
                    for (k = 0; k < splitValue.Length; k++)
                    {
                        paramWhere.Append(xmlAttbutes["Object"].Value + "." +xmlAttbutes["Method"].Value
                            + "." + xmlInAttbutes["Name"].Value + " = " + convertValue(splitValue[k].ToString().Trim(), xmlInAttbutes["Type"].Value));
                        if (k < splitValue.Length - 1)
                        {
                            paramWhere.Append(" or ");
                        }
                    }
                    // The group always ends with ") and "; a trailing "and " is removed later in
                    // buildReport.
                    paramWhere.Append(") and ");
                }
                else
                {
                    // An empty single value adds no condition, so that parameter does not filter.
                    if (xmlInAttbutes["Value"].Value != "")
                    {
                        // DateTime values are parsed and written in the sortable "s" format, so an
                        // unparsable date throws and is reported by buildReport's catch.
                        if (xmlInAttbutes["Type"].Value == "DateTime")
                        {
                            paramWhere.Append(xmlAttbutes["Object"].Value + "." +xmlAttbutes["Method"].Value
                            + "." + xmlInAttbutes["Name"].Value + " = '" + Convert.ToDateTime(xmlInAttbutes["Value"].Value.ToString()).ToString("s") + "'");
                        }
                        else
                        {
                            paramWhere.Append(xmlAttbutes["Object"].Value + "." +xmlAttbutes["Method"].Value
                            + "." + xmlInAttbutes["Name"].Value + " = " + convertValue(xmlInAttbutes["Value"].Value, xmlInAttbutes["Type"].Value));
                        }
                        // " and " is added only between parameters of the same object, never after
                        // the last one.
                        if (j < xmldoc[i].ChildNodes.Count - 1)
                        {
                            paramWhere.Append(" and ");
                        }
                    }
                }
                // Between parameter objects an " and " is added unless the text already ends in
                // "and ". The check runs once per child, and the Substring needs at least four
                // characters, which the != "" test does not ensure.
                if (i < xmldoc.Count - 1 && paramWhere.ToString() != "" && paramWhere.ToString().Substring(paramWhere.Length - 4, 4) != "and ")
                {
                    paramWhere.Append(" and ");
                }
            }
            // Each ParameterObject entry in the hidden-field string ends with "|".
            strRetValue.Append("|");
        }
        return strRetValue.ToString();
    }

    #endregion



}
