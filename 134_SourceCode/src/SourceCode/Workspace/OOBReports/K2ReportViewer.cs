using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.Workspace.OOBReports
{
    /// <summary>
    /// The out-of-box reports' viewer: shows the report that its configuration names, as its Report
    /// element in the report definitions describes it, with the rows of the SmartObject that the
    /// element names (its SmartObject attribute), read from the host server; tells the page the
    /// report's breadcrumbs and errors, and offers a refresh that reloads the whole report page.
    /// The Microsoft report viewer, which would render the report's layout, is not served: the rows
    /// stand as a plain table.
    /// </summary>
    public class K2ReportViewer : WebControl, IPostBackEventHandler
    {
        public delegate void BreadCrumbGenerationCompleteEventFireHandler(List<KeyValuePair<string, string>> breadCrumbs);

        public delegate void ReportErrorEventFireHandler(object sender, ReportEventArgs e);

        public delegate void FullReportRefreshHandler(string reportID);

        public BreadCrumbGenerationCompleteEventFireHandler OnBreadCrumbGenerationCompleteEventFire;
        public ReportErrorEventFireHandler OnReportErrorEventFire;
        public FullReportRefreshHandler OnFullReportRefresh;

        private readonly K2ReportViewerConfiguration _config;
        private readonly XmlDocument _reportXml;
        private DataTable _rows;
        private string _error;
        private string _refresh;

        public K2ReportViewer(K2ReportViewerConfiguration config, XmlDocument reportXml)
            : base(HtmlTextWriterTag.Div)
        {
            _config = config;
            _reportXml = reportXml;
        }

        /// <summary>
        /// The frame that the report's links open in.
        /// </summary>
        public string HyperlinkTarget { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                XmlElement report = ReportXmlHelper.GetReportElement(_reportXml, _config.ReportID);
                if (report == null)
                {
                    throw new ArgumentException("No report has the id " + _config.ReportID + ".");
                }

                if (OnBreadCrumbGenerationCompleteEventFire != null)
                {
                    List<KeyValuePair<string, string>> breadCrumbs = new List<KeyValuePair<string, string>>();
                    breadCrumbs.Add(new KeyValuePair<string, string>(OOBResources.GetAvailableResources().GetString("ReportID_" + report.GetAttribute("Id")), string.Empty));
                    OnBreadCrumbGenerationCompleteEventFire(breadCrumbs);
                }

                _rows = ReadRows(report.GetAttribute("SmartObject"));
            }
            catch (Exception ex)
            {
                _error = ex.Message;
                if (OnReportErrorEventFire != null)
                {
                    OnReportErrorEventFire(this, new ReportEventArgs(ex.Message));
                }
            }
        }

        /// <summary>
        /// The rows of the report's SmartObject, read as the signed-in user: a forms user with the
        /// configuration's credentials, others as the site's Windows identity.
        /// </summary>
        private DataTable ReadRows(string smartObject)
        {
            using (SOConnection connection = new SOConnection(_config.HostServer, _config.HostServerPort))
            {
                connection.Open();
                if (_config.AuthMode == "Forms")
                {
                    connection.Authenticate(_config.SecurityLabel, _config.UserName, _config.Password);
                }
                connection.AutoAlias = true;
                using (SOCommand command = new SOCommand("select * from " + smartObject, connection))
                {
                    command.CommandType = CommandType.Text;
                    DataTable rows = new DataTable();
                    using (SODataReader reader = command.ExecuteReader())
                    {
                        rows.Load(reader);
                    }
                    return rows;
                }
            }
        }

        /// <summary>
        /// The refresh link posts back "Refresh": the page reloads the whole report.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (eventArgument == "Refresh" && OnFullReportRefresh != null)
            {
                OnFullReportRefresh(_config.ReportID);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            _refresh = Page.ClientScript.GetPostBackClientHyperlink(this, "Refresh");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Href, _refresh);
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.WriteEncodedText("Refresh");
            writer.RenderEndTag();

            if (_error != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "reportError");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(_error);
                writer.RenderEndTag();
                return;
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (DataColumn column in _rows.Columns)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText(column.ColumnName);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            foreach (DataRow row in _rows.Rows)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (object value in row.ItemArray)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.WriteEncodedText(Convert.ToString(value));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}
