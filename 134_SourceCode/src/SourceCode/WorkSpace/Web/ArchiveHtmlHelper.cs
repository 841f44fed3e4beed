/*
 * Renders archive sets and restore sets, fetched from a workflow management server, as HTML table
 * markup. GetArchiveSets and GetRestoreSets each zero the shared row counter, pull their items
 * through the lazily connected API property, and copy them into a string-column DataTable. They
 * then pass that table, together with a grid-specific ItemDataBound handler, to GenerateDataSet,
 * which binds a DataGrid and renders it to a string. During binding the handlers relabel the
 * header from resources and wrap every data cell in a div whose id ends in the row counter.
 * Dispose releases the cached management connection.
 */
#region Using Directives

using System;
using System.Data;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.Workflow.Management;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

#endregion

namespace SourceCode.WorkSpace.Web
{
    /// <summary>
    /// Implements IDisposable so the caller can release the management connection held in _api once
    /// it has finished calling the Get methods.
    /// </summary>
    public class ArchiveHtmlHelper :IDisposable
    {

        /// <summary>
        /// Zero-based index of the data row being bound. It is reset by both Get methods and raised
        /// once per data row by the grid handlers, and it becomes the suffix of every row and cell
        /// id; for example, the third data row gets row_2 and archiveDb_2. Since it lives on the
        /// instance, one grid must finish binding before the next Get call resets it.
        /// </summary>
        protected Int64 _gridCounter = 0;

        /// <summary>
        /// Host name and port are read only when the API property constructs a new management
        /// object, so changing them does not affect a connection that already exists and is still
        /// present.
        /// </summary>
        private String _hostServerName;
        public String HostServerPort
        {
            get{ return _hostServerPort;}
            set { _hostServerPort = value; }
        }
        private String _hostServerPort;
        public String HostServerName
        {
            get { return _hostServerName; }
            set { _hostServerName = value; }
        }
        /// <summary>
        /// Database name passed to GetArchiveSets on the server when the archive grid is built.
        /// </summary>
        private String _logDB;
        public String LogDB
        {
            get { return _logDB; }
            set { _logDB = value; }
        }
        /// <summary>
        /// Database name passed to GetRestoreSets on the server when the restore grid is built.
        /// </summary>
        private String _archiveDB;
        public String ArchiveDB
        {
            get { return _archiveDB; }
            set { _archiveDB = value; }
        }

        /// <summary>
        /// Cached management object, created on first use by API and handed off and cleared by
        /// Dispose.
        /// </summary>
        private WorkflowManagement _api;
        /// <summary>
        /// Returns a usable management object in one of three ways: it builds one if none exists,
        /// replaces it if its Connection is null, or reopens it if it exists but is disconnected.
        /// </summary>
        private WorkflowManagement API
        {
            get
            {
                if (_api == null)
                {
                    // First access: the object is created from HostServerName and HostServerPort.
                    _api = new WorkflowManagement(HostServerName, HostServerPort);
                }
                else
                {
                    // A missing Connection cannot be reopened, so the whole object is rebuilt
                    // rather than calling Open.
                    if (_api.Connection == null)
                    {                        
                        _api = new WorkflowManagement(HostServerName, HostServerPort);
                    }
                    else
                    {
                        // An existing but disconnected connection is reopened in place, so the
                        // same object keeps being reused.
                        if (!_api.Connection.IsConnected)
                        {
                            _api.Open();
                        }
                    }
                }
                return _api;
            }
        }

        /// <summary>
        /// Generates the HTML.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="handlerToCall">The handler to call.</param>
        /// <param name="id">The id.</param>
        /// <param name="width">The width.</param>
        /// <returns></returns>
        private string GenerateDataSet(DataTable dt, DataGridItemEventHandler handlerToCall, string id, Unit width)
        {
            // The table is wrapped in a DataSet and the grid binds to that set's first table.
            // Tables.Add throws if dt already belongs to another DataSet, and both callers avoid
            // this by passing a freshly built table.
            DataSet ds = new DataSet();
            DataGrid dg = new DataGrid();
            ds.Tables.Add(dt);
            
            // The caller's handler is subscribed first, so for every item it runs before
            // dg_ItemDataBound adds the hover attributes.
            dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall.Invoke);
            dg.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);            
            // Columns are generated from the DataTable in column order, which is why the handlers
            // can address cells by fixed index.
            dg.AutoGenerateColumns = true;
            dg.ShowFooter = false;
            dg.HeaderStyle.CssClass = "ms-vh2";
            dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
            dg.HeaderStyle.BorderColor = Color.Black;
            dg.HeaderStyle.Height = Unit.Pixel(20);
            dg.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
            // Paging is never enabled, so the pager is hidden and every row of the table is
            // rendered at once.
            dg.PagerStyle.Visible = false;
            dg.ItemStyle.CssClass = "normalItem";
            dg.CellPadding = 0;
            dg.CellSpacing = 0;
            dg.ID = id;
            dg.GridLines = GridLines.None;
            // An empty Unit falls back to full width. Both callers in this class pass 100 percent,
            // so the else branch is the one they take.
            if (width.IsEmpty)
            {
                dg.Width = Unit.Percentage(100);
            }
            else
            {
                dg.Width = width;
            }
            dg.DataSource = ds;
            // DataBind raises ItemDataBound for the header and each row; that is the point where
            // the handlers run and _gridCounter advances.
            dg.DataBind();
            // This is set after binding but still applies, because the grid's item styles are
            // applied when it renders below.
            dg.ItemStyle.Wrap = true;
            StringWriter sw = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(sw);
            // The grid is rendered straight into the StringWriter without being added to a page,
            // so the result is a detached HTML fragment returned as a string.
            dg.RenderControl(htmlWriter);
            string html = sw.ToString();
            return html;
        }

        /// <summary>
        /// Gives every data row, but not the header or footer, client-side mouse handlers. The page
        /// that embeds the markup must define showSelectedPluginx and hideSelectedPluginx.
        /// </summary>
        private void dg_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
        {
            DataGridItem item = e.Item;
            if ((e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.SelectedItem))
            {
                e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
                e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");
            }
        }

        /// <summary>
        /// Gets the archive sets.
        /// </summary>
        /// <returns></returns>
        internal string GetArchiveSets()
        {
            // Zeroed so the ids in this grid start at row_0, whatever grid was built before.
            _gridCounter = 0;
            // Archive sets are read from the database named in LogDB.
            ArchiveSets ars = API.GetArchiveSets(LogDB);
            DataTable dt = GenerateArchiveSetsDataTable();
            foreach (ArchiveSet item in ars)
            {
                // Each archive set becomes one row whose values are placed in the column order
                // defined by GenerateArchiveSetsDataTable.
                AddArchiveSetDataToDataTable(ref dt, item.ArchiveDataBase, item.ArchiveGuid, item.Date, item.FromDate, item.ToDate);
            }
            // Renders the grid with id tbARS, using arsDataGrid_ItemDataBound to label and wrap
            // its cells.
            string html = GenerateDataSet(dt, arsDataGrid_ItemDataBound, "tbARS", Unit.Percentage(100));
            return html;
        }

        /// <summary>
        /// Columns are added without a type, so they are string columns. Their order fixes the cell
        /// indexes 0 to 4 used by arsDataGrid_ItemDataBound.
        /// </summary>
        private DataTable GenerateArchiveSetsDataTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ArchiveDB");
            dt.Columns.Add("Guid");
            dt.Columns.Add("Date");
            dt.Columns.Add("FromDate");
            dt.Columns.Add("ToDate");
            return dt;
        }


        /// <summary>
        /// Adds the archive set data to data table.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="arcDb">The arc db.</param>
        /// <param name="guid">The GUID.</param>
        /// <param name="date">The date.</param>
        /// <param name="fromDate">From date.</param>
        /// <param name="toDate">To date.</param>
        private void AddArchiveSetDataToDataTable(ref DataTable dt, String arcDb, Guid guid, DateTime date, DateTime fromDate, DateTime toDate)
        {
            // Values are assigned by position, so they must stay in step with the column order of
            // GenerateArchiveSetsDataTable.
            DataRow dr = dt.NewRow();
            dr[0] = arcDb;
            dr[1] = guid;
            dr[2] = date;
            dr[3] = fromDate;
            dr[4] = toDate;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Handles the ItemDataBound event of the arsDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.DataGridItemEventArgs"/> instance containing the event data.</param>
        private void arsDataGrid_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
        {
            Int32 cellCount = e.Item.Cells.Count;
            DataGridItem item = e.Item;
            // The header cells get localized labels and widths of 15, 25, 20, 20 and 20 percent,
            // which add up to the full grid width.
            if (e.Item.ItemType == ListItemType.Header)
            {                
                item.Cells[0].Text = Resources.Management.hdrArchiveDB;
                item.Cells[0].Font.Bold = false;
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Percentage(15);

                item.Cells[1].Text = Resources.Management.hdrGuid;
                item.Cells[1].Font.Bold = false;
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[1].Width = Unit.Percentage(25);

                item.Cells[2].Text = Resources.Management.hdrDate;
                item.Cells[2].Font.Bold = false;
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Percentage(20);

                item.Cells[3].Text = Resources.Management.hdrFromDate;
                item.Cells[3].Font.Bold = false;
                item.Cells[3].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[3].Width = Unit.Percentage(20);

                item.Cells[4].Text = Resources.Management.hdrToDate;
                item.Cells[4].Font.Bold = false;
                item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[4].Width = Unit.Percentage(20);
                
            }

            // For data rows, each of the five cells is wrapped in a div with an id such as
            // archiveDb_N or toDate_N, so client script can read a value by row index.
            if ((e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.SelectedItem))
            {
                item.ID = "row_"+_gridCounter;

                HtmlGenericControl cell0 = new HtmlGenericControl();
                cell0.TagName = "div";
                cell0.Attributes.Add("id", "archiveDb_" + _gridCounter);
                item.Cells[0].Controls.Add(cell0);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                // Once the cell has a child control it renders that control instead of its own
                // Text, so the bound value is copied into the div; InnerText HTML-encodes it on
                // output.
                cell0.InnerText = item.Cells[0].Text;

                HtmlGenericControl cell1 = new HtmlGenericControl();
                cell1.TagName = "div";
                cell1.Attributes.Add("id", "archiveGuid_" + _gridCounter);
                item.Cells[1].Controls.Add(cell1);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                cell1.InnerText = item.Cells[1].Text;      


                HtmlGenericControl cell2 = new HtmlGenericControl();
                cell2.TagName = "div";
                cell2.Attributes.Add("id", "date_" + _gridCounter);
                item.Cells[2].Controls.Add(cell2);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                cell2.InnerText = item.Cells[2].Text;

                HtmlGenericControl cell3 = new HtmlGenericControl();
                cell3.TagName = "div";
                cell3.Attributes.Add("id", "fromDate_" + _gridCounter);
                item.Cells[3].Controls.Add(cell3);
                item.Cells[3].HorizontalAlign = HorizontalAlign.Left;
                cell3.InnerText = item.Cells[3].Text;

                HtmlGenericControl cell4 = new HtmlGenericControl();
                cell4.TagName = "div";
                cell4.Attributes.Add("id", "toDate_" + _gridCounter);
                item.Cells[4].Controls.Add(cell4);
                item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
                cell4.InnerText = item.Cells[4].Text;
                // The counter is raised only after all five cells are built, so every div in the
                // row shares one suffix.
                _gridCounter++;
            }
        }


        /// <summary>
        /// Gets the restore sets.
        /// </summary>
        /// <returns></returns>
        internal string GetRestoreSets()
        {
            // Zeroed so restore rows are numbered from 0, matching the index passed to
            // selectSetToRestore.
            _gridCounter = 0;
            // Restore sets are read from the database named in ArchiveDB.
            RestoreSets rss = API.GetRestoreSets(ArchiveDB);
            DataTable dt = GenerateRestoreSetsDataTable();
            // A null result leaves the table with no rows; the grid is still rendered and
            // returned.
            if (rss != null)
            {
                foreach (RestoreSet item in rss)
                {
                    AddRestoreSetsDataToDataTable(ref dt, item.ID, item.LogDataBase, item.RestoreGuid, item.Date, item.FromDate, item.ToDate, item.ProcSetID);
                }
            }
            // Renders the grid with id tbRSS, using rssDataGrid_ItemDataBound.
            string html = GenerateDataSet(dt, rssDataGrid_ItemDataBound, "tbRSS", Unit.Percentage(100));
            return html;
        }


        /// <summary>
        /// Gets the name of the log db.
        /// </summary>
        /// <returns></returns>
        internal string GetLogDbName()
        {
            // Asks the server for its data and returns the log database name it reports.
            Server server = API.GetServerData();
            string logDbName = server.LogDBName;
            return logDbName;
        }


        
        /// <summary>
        /// Generates the restore sets data table.
        /// </summary>
        /// <returns></returns>
        private DataTable GenerateRestoreSetsDataTable()
        {
            // Six string columns in cell-index order; the ID column at index 0 is the one the
            // restore handler hides.
            DataTable dt = new DataTable();
            dt.Columns.Add("ID");
            dt.Columns.Add("LogDB");
            dt.Columns.Add("Guid");
            dt.Columns.Add("Date");
            dt.Columns.Add("FromDate");
            dt.Columns.Add("ToDate");
            return dt;
        }


        /// <summary>
        /// Adds the restore sets data to data table.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="id">The id.</param>
        /// <param name="logDb">The log db.</param>
        /// <param name="guid">The GUID.</param>
        /// <param name="date">The date.</param>
        /// <param name="fromDate">From date.</param>
        /// <param name="toDate">To date.</param>
        /// <param name="procSetId">The proc set id.</param>
        private void AddRestoreSetsDataToDataTable(ref DataTable dt, Int32 id, String logDb, Guid guid, DateTime date, DateTime fromDate, DateTime toDate, Int64 procSetId)
        {
            // Values are assigned by position, in the column order of
            // GenerateRestoreSetsDataTable.
            DataRow dr = dt.NewRow();                     
            dr[0] = id;
            dr[1] = logDb;
            dr[2] = guid;
            dr[3] = date;
            dr[4] = fromDate;
            dr[5] = toDate;
            dt.Rows.Add(dr);
        }


        /// <summary>
        /// Handles the ItemDataBound event of the rssDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.DataGridItemEventArgs"/> instance containing the event data.</param>
        private void rssDataGrid_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
        {
            Int32 cellCount = e.Item.Cells.Count;
            DataGridItem item = e.Item;
            if (e.Item.ItemType == ListItemType.Header)
            {
                // The ID column header is blanked and given zero width, while the other five
                // percentages add up to 100.
                item.Cells[0].Text = "";
                item.Cells[0].Font.Bold = false;
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Pixel(0);

                item.Cells[1].Text = Resources.Management.hdrLogDB;
                item.Cells[1].Font.Bold = false;
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[1].Width = Unit.Percentage(15);

                item.Cells[2].Text = Resources.Management.hdrGuid;
                item.Cells[2].Font.Bold = false;
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Percentage(25);

                item.Cells[3].Text = Resources.Management.hdrDate;
                item.Cells[3].Font.Bold = false;
                item.Cells[3].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[3].Width = Unit.Percentage(20);

                item.Cells[4].Text = Resources.Management.hdrFromDate;
                item.Cells[4].Font.Bold = false;
                item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[4].Width = Unit.Percentage(20);

                item.Cells[5].Text = Resources.Management.hdrToDate;
                item.Cells[5].Font.Bold = false;
                item.Cells[5].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[5].Width = Unit.Percentage(20);

            }

            if ((e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.SelectedItem))
            {
                item.ID = "row_" + _gridCounter;
                // This control is made invisible, so it renders nothing; because the cell now has
                // a child, the cell's own Text is not rendered either, and the ID value does not
                // show in the markup.
                HtmlGenericControl cell0 = new HtmlGenericControl();                
                cell0.Attributes.Add("id", "arcid_" + _gridCounter);
                cell0.Visible = false;
                cell0.Style.Add(HtmlTextWriterStyle.Width, "0px");
                item.Cells[0].Controls.Add(cell0);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                cell0.InnerText = item.Cells[0].Text;

                HtmlGenericControl cell1 = new HtmlGenericControl();
                cell1.TagName = "div";
                cell1.Attributes.Add("id", "logDb_" + _gridCounter);
                // Clicking any visible cell calls selectSetToRestore with the row index as a
                // quoted string; the page must define that function, and the index follows the
                // order in which GetRestoreSets returned the sets.
                cell1.Attributes.Add("onclick", "javascript:selectSetToRestore('" + _gridCounter + "');");  
                item.Cells[1].Controls.Add(cell1);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                cell1.InnerText = item.Cells[1].Text;

                HtmlGenericControl cell2 = new HtmlGenericControl();
                cell2.TagName = "div";
                cell2.Attributes.Add("id", "arcguid_" + _gridCounter);
                cell2.Attributes.Add("onclick", "javascript:selectSetToRestore('" + _gridCounter + "');");  
                item.Cells[2].Controls.Add(cell2);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                cell2.InnerText = item.Cells[2].Text;      

                HtmlGenericControl cell3 = new HtmlGenericControl();
                cell3.TagName = "div";
                cell3.Attributes.Add("id", "arcdate_" + _gridCounter);
                cell3.Attributes.Add("onclick", "javascript:selectSetToRestore('" + _gridCounter + "');");  
                item.Cells[3].Controls.Add(cell3);
                item.Cells[3].HorizontalAlign = HorizontalAlign.Left;
                cell3.InnerText = item.Cells[3].Text;

                HtmlGenericControl cell4 = new HtmlGenericControl();
                cell4.TagName = "div";
                cell4.Attributes.Add("id", "arcfromDate_" + _gridCounter);
                cell4.Attributes.Add("onclick", "javascript:selectSetToRestore('" + _gridCounter + "');");  
                item.Cells[4].Controls.Add(cell4);
                item.Cells[4].HorizontalAlign = HorizontalAlign.Left;
                cell4.InnerText = item.Cells[4].Text;

                HtmlGenericControl cell5 = new HtmlGenericControl();
                cell5.TagName = "div";
                cell5.Attributes.Add("id", "arctoDate_" + _gridCounter);
                cell5.Attributes.Add("onclick", "javascript:selectSetToRestore('" + _gridCounter + "');");  
                item.Cells[5].Controls.Add(cell5);
                item.Cells[5].HorizontalAlign = HorizontalAlign.Left;
                cell5.InnerText = item.Cells[5].Text;                                              

                // Raised after all six cells, so each row's ids and onclick arguments share one
                // index.
                _gridCounter++;
            }
        }

        /// <summary>
        /// Hands the cached API to ConnectionClass.DisposeOfBaseApi and clears the field, so any
        /// later API access builds a new management object.
        /// </summary>
        public void Dispose()
        {
            ConnectionClass.DisposeOfBaseApi(this._api);
            this._api = null;
        }
    }
}
