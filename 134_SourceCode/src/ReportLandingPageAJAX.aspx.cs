/*
 * Serves the report landing page's asynchronous calls and writes plain text straight into the
 * response. Page_Load reads the Request form field and the per-list sort fields, then builds one
 * or more report lists. BuildReportsList gets report XML for the session user from ReportDesigner
 * and turns it into markup with the Reports stylesheet. Several lists are joined with "~|~", and
 * the client splits the text on that delimiter. DeleteReport removes a report before the three
 * lists are rebuilt. Any exception is turned by packException into a string of the same delimited
 * form.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Xsl;
using SourceCode.Categories.Client;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.ApplicationFramework;
using SourceCode.WorkSpace.Web.Xslt;
using Report.Designer;
using System.Xml.XPath;
using SourceCode.Hosting.Client.BaseAPI;

public partial class ReportDesigner_ReportLandingPageAJAX : System.Web.UI.Page
{
    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Stays empty unless a branch below fills it, so a request with no form fields, or a
        // delete whose lists are not rebuilt, writes an empty response.
        string xml = "";

        try
        {
            if (Request.Form.Count > 0)
            {
                string requestType = Request.Form["Request"];
                string reportType = Request.Form["Type"];
                
                string reportSortColumn = Request.Form["ReportSortColumn"];
                string reportSortOrder = Request.Form["ReportSortOrder"];
                string recentCreatedSortColumn = Request.Form["RecentAddedSortColumn"];
                string recentCreatedSortOrder = Request.Form["RecentAddedSortOrder"];
                string recentViewedSortColumn = Request.Form["RecentViewedSortColumn"];
                string recentViewedSortOrder = Request.Form["RecentViewedSortOrder"];

                // Each list has its own sort column and order from the form, so refreshing one
                // list keeps the others' sorting intact.
                switch (requestType)
                {
                    case "Reports":
                        ReportDesigner.ReportAction action = ReportDesigner.ReportAction.ReportList;
                        // int.Parse throws on a missing or non-numeric Category, and the catch
                        // reports that to the client as a packed exception.
                        int catId = int.Parse(Request.Form["Category"]);
                        xml = BuildReportsList(catId, action, reportType, reportSortColumn, reportSortOrder);
                        break;
                    case "RecentAddedReports":
                        action = ReportDesigner.ReportAction.RecentCreated;
                        catId = int.Parse(Request.Form["Category"]);
                        xml = BuildReportsList(catId, action, reportType, recentCreatedSortColumn, recentCreatedSortOrder);
                        break;

                    case "RecentViewedReports":
                        action = ReportDesigner.ReportAction.RecentViewed;
                        catId = int.Parse(Request.Form["Category"]);
                        xml = BuildReportsList(catId, action, reportType, recentViewedSortColumn, recentViewedSortOrder);
                        break;

                    // Always returns three lists in the fixed order ReportList, RecentCreated,
                    // RecentViewed, for example "A~|~B~|~C", and the client relies on that
                    // position to place each list.
                    case "All":
                        catId = int.Parse(Request.Form["Category"]);
                        xml = BuildReportsList(catId, ReportDesigner.ReportAction.ReportList, reportType, reportSortColumn, reportSortOrder) + "~|~" +
                              BuildReportsList(catId, ReportDesigner.ReportAction.RecentCreated, reportType, recentCreatedSortColumn, recentCreatedSortOrder) + "~|~" +
                              BuildReportsList(catId, ReportDesigner.ReportAction.RecentViewed, reportType, recentViewedSortColumn, recentViewedSortOrder);
                        break;

                    case "DeleteReport":
                        //Delete the report
                        catId = int.Parse(Request.Form["Category"]);
                        int Id = int.Parse(Request.Form["ReportId"]);
                        // After a delete, all three lists are rebuilt in the same order as the All
                        // request, because the deleted report may have been in any of them.
                        if (DeleteReport(catId, Id, reportType))
                        {
                            //Return the report list now the report has been deleted..
                            xml = BuildReportsList(catId, ReportDesigner.ReportAction.ReportList, reportType, reportSortColumn, reportSortOrder) + "~|~" +
                                 BuildReportsList(catId, ReportDesigner.ReportAction.RecentCreated, reportType, recentCreatedSortColumn, recentCreatedSortOrder) + "~|~" +
                                 BuildReportsList(catId, ReportDesigner.ReportAction.RecentViewed, reportType, recentViewedSortColumn, recentViewedSortOrder);
                        }
                        break;
                    default:
                        // The unknown request name is HTML-encoded because its text ends up in the
                        // exception message written back to the browser.
                        throw (new Exception("Parameter: Request ('" + Server.HtmlEncode(requestType) + "') is invalid."));
                }

            }
        }
        catch (Exception ex)
        {
            // Every failure, including bad numbers and failed deletes, reaches the client as a
            // packed string rather than as an HTTP error.
            xml = packException("System exception", "Runtime", ex.Message.ToString());
        }
        finally
        {
            // Writing in finally means exactly one payload is sent: list markup, an empty string,
            // or the packed exception.
            Response.Write(xml);
        }
    }

    /// <summary>
    /// Deletes the report.
    /// </summary>
    /// <param name="CategoryId">The category id.</param>
    /// <param name="ReportId">The report id.</param>
    /// <param name="Type">The type.</param>
    /// <returns></returns>
    private bool DeleteReport(int CategoryId, int ReportId, string Type)
    {
        using (var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
        {
            using (var cmd = new SqlCommand("ReportDelete", conn))
            {                                   
                cmd.CommandType = CommandType.StoredProcedure;

                // Only the report id is passed to the procedure.
                cmd.Parameters.AddWithValue("@ReportID", ReportId);
                
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            conn.Close();
        }

        CategoryServer oCategoryServer = null;
        var sbCS = new SCConnectionStringBuilder();
        try
        {
            oCategoryServer = new CategoryServer();
            oCategoryServer.CreateConnection();
            // The category server connection is opened with the string from ConnectionClass, which
            // is separate from the LocalSqlServer connection used above.
            oCategoryServer.Connection.Open(ConnectionClass.GetConnectionString());
            // Category data is keyed by the report id as text, so this runs only after the
            // database delete succeeded; an exception there skips it.
            oCategoryServer.DeleteCategoryData(ReportId.ToString(), CategoryServer.dataType.ReportProperties);
        }
        finally
        {
            // Runs even if opening or deleting throws, so the category server connection is always
            // handed back to ConnectionClass.
            ConnectionClass.DisposeOfBaseApi(oCategoryServer);
        }
        return true;
    }

    /// <summary>
    /// Builds the reports list.
    /// </summary>
    /// <param name="CategoryId">The category id.</param>
    /// <param name="Action">The action.</param>
    /// <param name="Type">The type.</param>
    /// <param name="SortColumn">The sort column.</param>
    /// <param name="SortOrder">The sort order.</param>
    /// <returns></returns>
    private string BuildReportsList(int CategoryId, ReportDesigner.ReportAction Action, string Type, string SortColumn, string SortOrder)
    {
        XmlDocument doc;

        var rpt = new ReportDesigner();
        doc = rpt.BuildReportsXML(CategoryId, Action, Type, Session["_globalUser"].ToString(), SortColumn, SortOrder);

        XsltArgumentList arg = new XsltArgumentList();

        // Passing the action name lets the one stylesheet render the full list or either recent
        // list differently.
        arg.AddParam("ActionType", "", Action.ToString());
        // Paging always starts from page 0 here.
        arg.AddParam("PageNumber", "", "0");
        //variable settings for report column names
        arg.AddParam("ColumnHead_Name", "", GetGlobalResourceObject("ReportDesigner", "ColumnHead_Name"));
        arg.AddParam("ColumnHead_Description", "", GetGlobalResourceObject("ReportDesigner", "ColumnHead_Description"));
        arg.AddParam("ColumnHead_Owner", "", GetGlobalResourceObject("ReportDesigner", "ColumnHead_Owner"));
        arg.AddParam("ColumnHead_CreateDate", "", GetGlobalResourceObject("ReportDesigner", "ColumnHead_CreateDate"));
        arg.AddParam("ColumnHead_ViewDate", "", GetGlobalResourceObject("ReportDesigner", "ColumnHead_ViewDate"));
        arg.AddParam("ColumnHead_Delete", "", GetGlobalResourceObject("ReportDesigner", "ColumnHead_Delete"));
        arg.AddParam("ColumnHead_Edit", "", GetGlobalResourceObject("ReportDesigner", "ColumnHead_Edit"));
        arg.AddParam("btnRun", "", GetGlobalResourceObject("ReportDesigner", "btnRun"));
        // The sort values go unchanged into the stylesheet, so a missing form field arrives as a
        // null argument.
        arg.AddParam("SortColumn", "", SortColumn);
        arg.AddParam("SortOrder", "", SortOrder);

        XslCompiledTransform proc = new XslCompiledTransform();
        // The stylesheet is loaded from the Reports type instead of from a file path.
        proc.Load(typeof(Reports));

        StringBuilder sb = new StringBuilder();
        StringWriter str = new StringWriter(sb);
        // The transform writes into the StringBuilder through the StringWriter, and the flush
        // makes sure all output is in sb before it is read.
        proc.Transform(doc, arg, str);
        str.Flush();

        return sb.ToString();
    }

    /// <summary>
    /// Packs an exception into a delimited string for the client to unpack.
    /// </summary>
    /// <param name="exTitle">The ExTitle.</param>
    /// <param name="exType">The ExType.</param>
    /// <param name="exMessage">The ExMessage.</param>
    /// <returns>Delimited string to be sent to the browser for parsing</returns>
    private string packException(string exTitle, string exType, string exMessage)
    {
        string retXml = "";
        retXml = "[pageexceptionthrown]";
        retXml = retXml + "~|~" + exTitle;
        retXml = retXml + "~|~" + exType;
        retXml = retXml + "~|~" + exMessage;

        return retXml;
    }
}
