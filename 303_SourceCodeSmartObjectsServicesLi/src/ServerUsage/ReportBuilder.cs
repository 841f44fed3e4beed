/*
 * Exposes a SmartObject service object that returns a PDF usage report. DescribeSchema registers
 * the object with a single file property and one Get read method. At run time Execute maps the
 * method name to Download, which calls Generate and stores its one-row table as the service
 * package result. Generate configures the HTML-to-PDF converter and renders the page from
 * CreateReport. CreateReport wraps the rows that GetResults reads from a stored procedure through
 * the HostserverDB connection settings. The PDF travels back as a Base64 string in the Content
 * column.
 */
using ExpertPdf.HtmlToPdf;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Data;
using System.Text;

namespace SourceCode.SmartObjects.Services.Licensing.ServerUsage
{
    /// <summary>
    /// The enum values double as method names: Execute parses incoming names against them and
    /// DescribeSchema registers Get from them.
    /// </summary>
    public enum ServerUsageReportMethods
    {
        Get
    }

    public class Report
    {
        public const string Name = "ServerUsageReport";

        public const string PropertyNameContent = "Content";
        const string DACConfigName = "HostserverDB";

        /// <summary>
        /// Registers one File-typed Content property and a Read method Get that returns it, inside
        /// a folder of the same name. Both arguments must be non-null or ArgumentNullException is
        /// thrown.
        /// </summary>
        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            if (null == serviceInstance)
                throw new ArgumentNullException("serviceInstance");

            if (null == serviceFolders)
                throw new ArgumentNullException("serviceFolders");

            var builder = new ServiceObjectBuilder<ServerUsageReportMethods>(Name, null, null)
                .WithServiceType(Name).WithFolder(Name, null, null)
                .WithProperty(PropertyNameContent, SoType.File, typeof(string), null, null)
                .WithMethodBuilder(ServerUsageReportMethods.Get, MethodType.Read, null, null).WithReturn(PropertyNameContent).EndMethod();

            builder.Service.Version = "";

            // The service object is placed in the builder's folder before that folder is created;
            // the object itself is then registered on the instance.
            builder.Folder.Add(builder.Service);

            serviceFolders.Create(builder.Folder);
            serviceInstance.ServiceObjects.Create(builder.Service);
        }

        public static void Execute(LicensingService broker, string method, IServerMarshaling serverMarshal)
        {
            ServerUsageReportMethods methodName;

            // Enum.TryParse here is case-sensitive and also accepts numeric text, so "0" maps to
            // Get; any other name throws NotImplementedException with the resource message.
            if (!Enum.TryParse<ServerUsageReportMethods>(method, out methodName))
                throw new NotImplementedException(string.Format(Properties.Resources.ErrorMethodNotFound, method));

            switch (methodName)
            {
                case ServerUsageReportMethods.Get:
                    Download(broker, serverMarshal);
                    break;
            }
        }

        private static void Download(LicensingService broker, IServerMarshaling serverMarshal)
        {
            var smartObject = broker.Service.ServiceObjects[Name];

            // The generated table becomes the service package result, which is how the PDF reaches
            // the caller.
            var resultTable = Generate(serverMarshal);
            broker.ServicePackage.ResultTable = resultTable;
        }

        static DataTable Generate(IServerMarshaling serverMarshal)
        {
            var converter = new PdfConverter();
            converter.LicenseKey = "YOUR-EXPERTPDF-LICENSE-KEY";
            converter.PdfDocumentOptions.EmbedFonts = true;
            converter.PdfDocumentOptions.JpegCompressionEnabled = false;
            converter.PdfDocumentOptions.LiveUrlsEnabled = false;
            // WebKit rendering with the page size fitted to the content and fonts embedded; live
            // URLs are off, so links in the PDF are not clickable.
            converter.RenderingEngine = RenderingEngine.WebKit;
            converter.PdfDocumentOptions.AutoSizePdfPage = true;
            converter.PdfDocumentOptions.TopMargin = 40;
            converter.PdfDocumentOptions.ShowFooter = true;
            converter.PdfFooterOptions.PageNumberTextFontSize = 8f;
            converter.PdfFooterOptions.PageNumberText = "Page";
            converter.PdfFooterOptions.PageNumberTextColor = System.Drawing.Color.Black;
            converter.PdfFooterOptions.PageNumberTextFontName = "Arial, sans-serif";
            converter.PdfFooterOptions.ShowPageNumber = true;
            converter.PdfFooterOptions.FooterTextFontName = "Arial, sans-serif";
            // The footer shows the generation time converted from UTC to the server's local time
            // zone.
            converter.PdfFooterOptions.FooterText = "Generated: " + DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc).ToLocalTime();
            converter.PdfFooterOptions.FooterTextFontSize = 8f;
            converter.PdfDocumentOptions.ShowHeader = true;
            // The header text is skipped on the first page, which already shows the heading
            // written by CreateReport.
            converter.PdfHeaderOptions.ShowOnFirstPage = false;
            var headerArea = new HtmlToPdfArea("Server Usage Report", string.Empty);
            converter.PdfHeaderOptions.HtmlToPdfArea = headerArea;
            converter.PdfHeaderOptions.HeaderHeight = 20f;
            converter.PdfHeaderOptions.DrawHeaderLine = false;

            serverMarshal.GetSecurityManagerContext().GetDefaultServerSession();
            // The PDF bytes are Base64-encoded because the file property carries its content as a
            // string.
            var pdf = Convert.ToBase64String(converter.GetPdfBytesFromHtmlString(CreateReport()));
            // A new DateTimeFormatInfo uses the invariant short date pattern MM/dd/yyyy for "d";
            // changing the separator gives MM-dd-yyyy, so the file name contains no slashes.
            var lFormatInfo = new System.Globalization.DateTimeFormatInfo();
            lFormatInfo.DateSeparator = "-";
            var fileProp = new FileProperty("FileContent", new MetaData(), "Server Usage Report " + DateTime.Now.ToString("d", lFormatInfo) + ".pdf", pdf)
            {
                MetaData = {
                    DisplayName = "File Data",
                    Description = "File Data"
                }
            };

            // One column named Content and one row holding the file property's Value.
            var resultTable = new DataTable { Columns = { PropertyNameContent } };
            var resultRow = resultTable.NewRow();
            resultRow[0] = fileProp.Value;
            resultTable.Rows.Add(resultRow);

            return resultTable;
        }

        /// <summary>
        /// Builds the whole HTML page: the style from resources, the heading, an eight-column table
        /// whose header labels come from resources, then the data rows from GetResults.
        /// </summary>
        static string CreateReport()
        {
            var sb = new StringBuilder();
            sb.Append("<html>");
            sb.Append("<head>");
            sb.Append("<style>");
            sb.Append(Properties.Resources.ServerUsageReportStyle);
            sb.Append("</style>");
            sb.Append("</head>");
            sb.Append("<body>");
            sb.Append("<div id='wrapper'>");
            sb.Append(string.Format("<div class='header'>{0}</div>", Properties.Resources.ServerUsageReportHeading));
            sb.Append("<br/>");
            sb.Append("<div class='head'>Usage</div>");
            sb.Append("<table cellspacing='0'>");
            // The eight 125px columns match the eight header cells and the eight cells written per
            // data row, so all three must change together.
            sb.Append("<colgroup><col width='125px'/><col width='125px'/><col width='125px'/><col width='125px'/><col width='125px'/><col width='125px'/><col width='125px'/><col width='125px'/></colgroup>");
            sb.Append(string.Format("<tr class='header-row'><th class='left-cell'>{0}</th><th>{1}</th><th>{2}</th><th>{3}</th><th>{4}</th><th>{5}</th><th>{6}</th><th class='right-cell'>{7}</th></tr>",
                Properties.Resources.ServerUsageReportMonth,
                Properties.Resources.ServerUsageReportWorkflowDefinitions,
                Properties.Resources.ServerUsageReportProcessInstances,
                Properties.Resources.ServerUsageReportActivityInstances,
                Properties.Resources.ServerUsageReportEventInstances,
                Properties.Resources.ServerUsageReportSmartObjects,
                Properties.Resources.ServerUsageReportForms,
                Properties.Resources.ServerUsageReportViews));

            sb.Append(GetResults());

            sb.Append("</table>");
            sb.Append("</div>");
            sb.Append("</body>");
            sb.Append("</html>");

            return sb.ToString();
        }

        /// <summary>
        /// Thin wrapper over IDataReader.GetOrdinal. It is called for each column on every row, so
        /// a missing column name throws on the first row read.
        /// </summary>
        static int GetOrdinal(string columnName, IDataReader reader)
        {
            var index = reader.GetOrdinal(columnName);

            return index;
        }

        static string GetResults()
        {
            var sb = new StringBuilder();

            // Connection settings come from the HostserverDB configuration entry; the command and
            // the reader are disposed when reading ends.
            using (var cmd = new DacSettings(DACConfigName).CreateCommand())
            {
                // The stored procedure decides which rows come back and in what order; each result
                // row becomes one table row.
                cmd.CommandText = "[HostServer].[GetServerUsage]";
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                using (var reader = cmd.ExecuteReader())
                {
                    int counter = 0;
                    while (reader.Read())
                    {
                        // Month is read as text and the counts as 32-bit integers, so the
                        // procedure must return those column types.
                        string month = reader.GetString(GetOrdinal("Month", reader));
                        int workflowDefinitionCount = reader.GetInt32(GetOrdinal("WorkflowDefinitionCount", reader));
                        int processInstanceCount = reader.GetInt32(GetOrdinal("ProcessInstanceCount", reader));
                        int activityInstanceCount = reader.GetInt32(GetOrdinal("ActivityInstanceCount", reader));
                        int eventInstanceCount = reader.GetInt32(GetOrdinal("EventInstanceCount", reader));
                        int smartObjectCount = reader.GetInt32(GetOrdinal("SmartObjectCount", reader));
                        int formCount = reader.GetInt32(GetOrdinal("FormCount", reader));
                        int viewCount = reader.GetInt32(GetOrdinal("ViewCount", reader));

                        var rowFormat = "<td class='data-cell {1}'>{0}</td>";
                        string row = null;
                        // Even-numbered rows get the plain class and odd ones the alternate class,
                        // so the stripes start with a plain row.
                        if (counter % 2 == 0) row = "<tr class='data-row'>";
                        else row = "<tr class='data-row alternate-row'>";

                        sb.Append(row);
                            // The first and last cells get the left-cell and right-cell classes,
                            // mirroring the header row.
                            sb.Append(string.Format(rowFormat, month, "left-cell"));
                            sb.Append(string.Format(rowFormat, workflowDefinitionCount, ""));
                            sb.Append(string.Format(rowFormat, processInstanceCount, ""));
                            sb.Append(string.Format(rowFormat, activityInstanceCount, ""));
                            sb.Append(string.Format(rowFormat, eventInstanceCount, ""));
                            sb.Append(string.Format(rowFormat, smartObjectCount, ""));
                            sb.Append(string.Format(rowFormat, formCount, ""));
                            sb.Append(string.Format(rowFormat, viewCount, "right-cell"));
                        sb.Append("</tr>");

                        counter++;
                    }
                }
            }

            // When the procedure returns no rows, the table holds only its header row.
            return sb.ToString();
        }
    }
}
