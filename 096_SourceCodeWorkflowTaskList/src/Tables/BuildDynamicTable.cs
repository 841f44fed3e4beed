/*
 * Builds the ASP.NET server-control tables of a task list. ConfigureTableFromQuickSearch fills a
 * caller-supplied Table with a header, one row per worklist item, group headers with item counts,
 * paging and a footer. ConfigureDataFieldsTable renders one item's process and activity data
 * fields to an HTML string. Each item row is built cell by cell (hidden data cells, optional
 * border and selection cells, one cell per visible column) and handed to AddRowWithinGroup, which
 * appends it or inserts it under its group header, creating that header through TableHelper when
 * missing. A NameValueCollection, passed by reference through the row builders, counts rows per
 * group text; AddGroupTotals reads it only after every row is placed, so the labels show final
 * counts.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.IO;
using System.Web.UI;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory;
using SourceCode.Workflow.TaskList.Tables.Columns;
using SourceCode.Workflow.TaskList.Tables.Menu;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;

namespace SourceCode.Workflow.TaskList.Tables
{
    /// <summary>
    /// Static helpers with no fields; every method works only on the tables, rows and collections
    /// passed to it, so separate calls share no state.
    /// </summary>
    public class BuildDynamicTable
    {
        #region Methods

        /// <summary>
        /// Places a finished item row in pTable and then applies its interactive attributes with a
        /// striping flag. Without grouping the row is appended and the flag follows the parity of
        /// the new row count. With grouping the table is scanned from row 1 for the group's header,
        /// and the row is inserted at the end of that group: just before the next group header, or
        /// at the end of the table.
        /// </summary>
        private static void AddRowWithinGroup(TableRow pRow, TaskListConfigurationProperties pConfiguration,
            string pFilter, string pGroupByText, string pSelectedColumn,
            ref Table pTable)
        {
            // True when the relevant count is odd: of all table rows when ungrouped, or of the
            // rows already in the target group when grouped.
            bool isColumnEvenNumber = false;

            if (pConfiguration.GroupBy == null)
            {
                pTable.Rows.Add(pRow);
                // Rows.Count already includes the new row. Integer halving and doubling drops the
                // remainder, so with 3 rows (3/2)*2 = 2 differs from 3 and the flag is true; with
                // 4 rows it is false.
                isColumnEvenNumber = !((pTable.Rows.Count/2)*2 == pTable.Rows.Count);
            }
            else
            {
                // A null group text means the group-by column was not visible, so
                // AddAndCheckColumn never read it; grouping cannot place the row and the exception
                // leaves it out of the table.
                if (pGroupByText == null)
                {
                    throw (new ArgumentException("Group-by column '" + pConfiguration.GroupBy +
                                                 "' does not exist in the set of included columns."));
                }
                else
                {
                    // Tags the row with its group text as a GroupBy HTML attribute.
                    pRow.Attributes.Add("GroupBy", pGroupByText);
                }

                // x starts at 1, so row 0 is never examined. rowCount counts item rows seen since
                // the last group header; foundHeader means this row's header has been passed or
                // created; rowFound stops the scan at the insertion point.
                int x = 1;
                int rowCount = 0;
                bool rowFound = false;
                bool foundHeader = false;

                while ((x < pTable.Rows.Count) && (!rowFound))
                {
                    // A header row's spanning cell sits at index 1 when a header divider style is
                    // set and at index 0 otherwise. Item rows begin with hidden cells of default
                    // column span, so they never pass the span test below.
                    int Divider = 0;
                    if (pConfiguration.Styles.TableHeaderCellDivider != "")
                        Divider = 1;

                    // A column span above one marks a group header row.
                    if (pTable.Rows[x].Cells[Divider].ColumnSpan > 1)
                    {
                        // Compares the new row's group text with the text held in this header
                        // cell.
                        int comparison = TableHelper.CompareCellValues(pGroupByText, pTable.Rows[x].Cells[Divider]);

                        // Same group text: this is the row's own header, so counting restarts and
                        // the scan moves on into the group.
                        if (comparison == 0)
                        {
                            rowCount = 0;
                            foundHeader = true;
                            x++;
                        }
                        else if (comparison > 0)
                        {
                            // A positive result after the row's own header has been passed means
                            // this is a following group's header; x becomes the insertion point
                            // and the scan stops.
                            if (foundHeader)
                            {
                                rowFound = true;
                            }
                            else
                            {
                                // No header for this group has been seen yet, so a group row is
                                // created at x. x is not advanced, so the next pass examines row x
                                // again, and rowCount restarts for the new group.
                                TableHelper.CreateGroupRow(x, pFilter, pGroupByText, pSelectedColumn, pConfiguration,
                                    ref pTable);
                                foundHeader = true;
                                rowCount = 0;
                            }
                        }
                        else
                        {
                            // A negative result is the header of another group; counting restarts
                            // and the scan continues.
                            rowCount = 0;
                            x++;
                        }
                    }
                    else
                    {
                        // Item row: counted toward the size of the group currently being scanned.
                        rowCount ++;

                        x++;
                    }
                }

                // The scan reached the end without meeting or creating a header. The group row is
                // created at the end, and the item goes directly after it as the group's first
                // row.
                if ((x == pTable.Rows.Count) && (!foundHeader))
                {
                    TableHelper.CreateGroupRow(x, pFilter, pGroupByText, pSelectedColumn, pConfiguration,
                        ref pTable);
                    x++;
                    rowCount = 0;
                }

                // Inserts before row x; when x equals the row count, this appends.
                pTable.Rows.AddAt(x, pRow);

                // Parity of the rows already in the group. With 2 existing rows, rowCount is 2 and
                // the flag is false; with 1 it is true.
                isColumnEvenNumber = !((rowCount/2)*2 == rowCount);
                  
            }

            // Runs after insertion in both branches, using the striping flag computed above.
            TableHelper.AddRowInteractiveAttributes(ref pRow, isColumnEvenNumber, pConfiguration);
        }

        /// <summary>
        /// Increments a per-key counter stored as a decimal string. A missing key gets "1";
        /// otherwise the value is parsed, incremented and written back, so three calls with "Open"
        /// leave "3". The existence check also keeps Add from storing a second value under the same
        /// key, which NameValueCollection would join to the first with a comma.
        /// </summary>
        private static void AddCountToCollection(ref NameValueCollection pCollection, string pKey)
        {
            // HasKeys is false on an empty collection, so the first key of each call series goes
            // through Add.
            if (pCollection.HasKeys() && (pCollection[pKey] != null))
            {
                pCollection[pKey] = (Convert.ToInt32(pCollection[pKey]) + 1).ToString();
            }
            else
            {
                pCollection.Add(pKey, "1");
            }
        }

        /// <summary>
        /// Fills an XML data field row with two half-width cells. The first holds a borderless
        /// 220-pixel text box with the field name, styled with the alternate or normal cell class.
        /// The second holds a hyperlink that opens TaskListXMLView.aspx in a new window for that
        /// field.
        /// </summary>
        private static void AddXMLDataFieldColumn(
            SerializableDataField DataField, ref Table pTable, ref TableRow pRow,
            TaskListConfigurationProperties pConfiguration, bool AlternateClass, string SerialNumber,
            bool ProcessInstance, string K2Server, string OriginalDestinations)
        {
            TextBox Name = new TextBox();
            Name.Text = DataField.Name;
            Name.Width = Unit.Pixel(220);

            // The configured cell class is appended after the fixed ms-input and ms-vb classes.
            Name.CssClass = "ms-input ms-vb " + ((AlternateClass) ? pConfiguration.Styles.TableCellAlternate : pConfiguration.Styles.TableCell);
            Name.BorderStyle = BorderStyle.None;

            string Link = "";
            // The query string carries the server, platform, serial number, field name, the
            // process-or-activity flag and the original destinations, each appended as given.
            Link = pConfiguration.ASPFolderRelativePath + "TaskListXMLView.aspx?";

            Link += "DisplayXMLDataField=true";
            Link += "&Server=" + K2Server;
            Link += "&Platform=" + pConfiguration.Criteria.Platform;
            Link += "&SerialNumber=" + SerialNumber;
            Link += "&DataFieldName=" + DataField.Name;
            // bool.ToString gives "True" for a process instance field and "False" for an activity
            // instance field.
            Link += "&FieldType=" + ProcessInstance.ToString();
            Link += "&OriginalDestinations=" + OriginalDestinations;

            HyperLink myLink = new HyperLink();
            // Link text comes from the lblClickHere resource.
            myLink.Text = Resources.GetAvailableResources().GetString("lblClickHere");

            myLink.Target = "_Blank";
            myLink.NavigateUrl = Link;

            TableCell NamePane = new TableCell();
            NamePane.Width = Unit.Percentage(50);
            NamePane.Controls.Add(Name);
            pRow.Cells.Add(NamePane);

            TableCell ValuePane = new TableCell();
            ValuePane.Controls.Add(myLink);
            ValuePane.Width = Unit.Percentage(50);
            pRow.Cells.Add(ValuePane);
        }

        /// <summary>
        /// Fills a plain data field row with two 50 percent cells: the name in a borderless
        /// 220-pixel text box, and the value in a two-line, multi-line text box of the same width.
        /// </summary>
        private static void AddDataFieldColumn(SerializableDataField DataField,
            ref Table pTable, ref TableRow pRow,
            TaskListConfigurationProperties pConfiguration, bool AlternateClass)
        {
            TextBox Name = new TextBox();
            Name.Text = DataField.Name;
            Name.Width = Unit.Pixel(220);

            Name.CssClass = "ms-input ms-vb " + ((AlternateClass) ? pConfiguration.Styles.TableCellAlternate : pConfiguration.Styles.TableCell);

            Name.BorderStyle = BorderStyle.None;

            TextBox Value = new TextBox();
            Value.TextMode = TextBoxMode.MultiLine;
            Value.Rows = 2;
            // The value is converted with ToString, so a null value throws a
            // NullReferenceException here.
            Value.Text = DataField.Value.ToString();
            Value.Width = Unit.Pixel(220);
            Value.CssClass = "ms-input";
            
            TableCell NamePane = new TableCell();
            NamePane.Width = Unit.Percentage(50);
            NamePane.Controls.Add(Name);

            TableCell ValuePane = new TableCell();
            ValuePane.Controls.Add(Value);
            ValuePane.Width = Unit.Percentage(50);
            // The name cell is added before the value cell, matching the Name and Value heading
            // order.
            pRow.Cells.Add(NamePane);
            pRow.Cells.Add(ValuePane);
            
        }

        /// <summary>
        /// Adds the cell for one configured column to an item row or, for the group-by column,
        /// reads the item's group text instead. Hidden columns add nothing, so a hidden group-by
        /// column leaves pGroupByText null, and AddRowWithinGroup then throws.
        /// </summary>
        private static void AddAndCheckColumn(ref TableRow pRow, ColumnInformation pColumn,
                                              TaskListConfigurationProperties pConfiguration,
                                              SerializableWorkListItem pItem, string pFilter,
                                              string pSelectedColumn, ref string pGroupByText,
                                              string pSerial,
                                              string pData, ref bool pAddedDropDownRow, string clientID,
                                              string serializedConfig)
        {

            if (pColumn.Visible && !pColumn.Name.Equals(pConfiguration.GroupBy))
            {
                TableCell newCell = new TableCell();
                newCell.HorizontalAlign = HorizontalAlign.Left;
                newCell.VerticalAlign = VerticalAlign.Middle;

                newCell.Wrap = false;

                // Only the first visible non-group column whose runtime type is exactly
                // ColumnInformation, not a derived type, gets the action drop-down.
                // pAddedDropDownRow is passed by reference from the row builder, so later columns
                // in the same row use their own content.
                if (!pAddedDropDownRow && pColumn.GetType().Equals(typeof (ColumnInformation)))
                {
                    ActionMenu.AddActivityDropDownToCell(ref newCell, pColumn.Name, pFilter, pSelectedColumn,
                                                         pConfiguration, pItem, clientID, serializedConfig);
                    pAddedDropDownRow = true;
                }
                else
                {
                    // Every other visible column writes its own content into the cell.
                    pColumn.AddContentToCell(ref newCell, pColumn.Name, pFilter, pSelectedColumn, pConfiguration,
                                             pItem, clientID);
                }

                pRow.Cells.Add(newCell);

                // With a cell divider style set, each content cell is followed by an empty divider
                // cell, so a row gets two cells per visible column.
                if (pConfiguration.Styles.TableCellDivider != "")
                {
                    TableCell dividerCell = new TableCell();
                    dividerCell.VerticalAlign = VerticalAlign.Middle;
                    dividerCell.CssClass = pConfiguration.Styles.TableCellDivider;
                    dividerCell.Wrap = false;
                    pRow.Cells.Add(dividerCell);
                }
            }
            else if (pColumn.Visible && (pColumn.Name.Equals(pConfiguration.GroupBy)))
            {
                // The group-by column stays out of the row. Its text, as the item gives it for
                // that column, becomes the group key used for placement and counting.
                pGroupByText = pItem.TextForGivenColumn(pColumn.Name, pConfiguration);
            }
        }

        /// <summary>
        /// Appends one XML data field row to a section table. The GroupBy attribute ties the row to
        /// its section, and the row class is the bare alternate or normal cell style.
        /// </summary>
        private static void AddXMLDataFieldRow(SerializableDataField DataField, ref Table pTable, TaskListConfigurationProperties pConfiguration, bool AlternateClass, string GroupName, string SerialNumber, bool ProcessInstance, string K2Server, string OriginalDestinations)
        {
            TableRow currentRow = new TableRow();
            currentRow.CssClass = (AlternateClass) ? pConfiguration.Styles.TableCellAlternate : pConfiguration.Styles.TableCell;
            currentRow.Attributes.Add("GroupBy", GroupName);

            AddXMLDataFieldColumn(DataField, ref pTable, ref currentRow, pConfiguration, AlternateClass, SerialNumber, ProcessInstance, K2Server, OriginalDestinations);
            pTable.Rows.Add(currentRow);
        }

        /// <summary>
        /// Works like AddXMLDataFieldRow for plain fields, except that the row class is prefixed
        /// with ms-vb.
        /// </summary>
        private static void AddDataFieldRow(SerializableDataField DataField,
            ref Table pTable, TaskListConfigurationProperties pConfiguration, bool AlternateClass, string GroupName)
        {
            TableRow currentRow = new TableRow();
            currentRow.CssClass = "ms-vb " + ((AlternateClass) ? pConfiguration.Styles.TableCellAlternate : pConfiguration.Styles.TableCell);
            currentRow.Attributes.Add("GroupBy", GroupName);

            AddDataFieldColumn(DataField, ref pTable, ref currentRow, pConfiguration, AlternateClass);
            pTable.Rows.Add(currentRow);
        }

        /// <summary>
        /// Builds one item row for the standard view and places it with AddRowWithinGroup. Cell
        /// order is fixed: hidden item data, hidden empty cell, optional left border, column cells,
        /// optional right border. The two hidden cells therefore always sit at indexes 0 and 1.
        /// </summary>
        private static void AddARow(
            SerializableWorkListItem pItem, string pFilter, string pSelectedColumn,
            TaskListConfigurationProperties pConfiguration, ref Table pTable, ref NameValueCollection pAddedGroupTotals,
            ref NameValueCollection pIgnoredGroupTotal, string clientID, string serializedConfig)
        {
            TableRow currentRow = new TableRow();
            // The row starts with the normal cell class; the striping flag is applied later
            // through AddRowInteractiveAttributes.
            currentRow.CssClass = pConfiguration.Styles.TableCell;
            currentRow.Style["cursor"] = "default";

            // Set by AddAndCheckColumn when it meets the visible group-by column; otherwise it
            // stays null.
            string groupByString = null;

            pFilter.Equals(string.Empty);

            // Reset for each row, so each row gets its own action drop-down.
            bool alreadyAddedThis = false;

            AddWHiddenColumn(pItem.Data, currentRow);
            // The empty second hidden cell gives these rows the same two leading hidden cells as
            // connected rows, whose second cell holds a process view URL.
            AddWHiddenColumn("", currentRow);

            if (pConfiguration.Styles.TableLeftBorder != "")
            {
                TableCell leftBorderCell = new TableCell();
                leftBorderCell.CssClass = pConfiguration.Styles.TableLeftBorder;
                leftBorderCell.Width = Unit.Pixel(1);
                currentRow.Cells.Add(leftBorderCell);
            }

            foreach (ColumnInformation myColumn in pConfiguration.Columns)
            {
                AddAndCheckColumn(ref currentRow, myColumn, pConfiguration, pItem, pFilter, pSelectedColumn,
                                  ref groupByString, pItem.SerialNumber, pItem.Data, ref alreadyAddedThis, clientID,
                                  serializedConfig);
            }

            if (pConfiguration.Styles.TableRightBorder != "")
            {
                TableCell RightBorderCell = new TableCell();
                RightBorderCell.CssClass = pConfiguration.Styles.TableRightBorder;
                RightBorderCell.Width = Unit.Pixel(1);
                currentRow.Cells.Add(RightBorderCell);
            }

            // Counted before placement, keyed by the group text read from the row's group-by
            // column.
            if (pConfiguration.GroupBy != null)
            {
                AddCountToCollection(ref pAddedGroupTotals, groupByString);
            }

            AddRowWithinGroup(currentRow, pConfiguration, pFilter, groupByString, pSelectedColumn, ref pTable);
        }


        /// <summary>
        /// Adds a connected and expandable item to the worklist table
        /// </summary>
        /// <param name="pItem">worklist items</param>
        /// <param name="pFilter">filter setting</param>
        /// <param name="pSelectedColumn">current selected column</param>
        /// <param name="pConfiguration">current worklist configuration</param>
        /// <param name="pTable">current worklist table</param>
        /// <param name="pAddedGroupTotals">current group totals</param>
        /// <param name="pIgnoredGroupTotal">current ignored group totlas</param>
        /// <param name="clientID">current websettings item</param>
        /// <param name="serializedConfig">curernt serialized config from UI</param>
        /// <param name="currentRowIndex">index of the item being added</param>
        /// <param name="selectedRowIndex">currently selected row index</param>
        /// <param name="field">currently selected field</param>
        private static void AddAConnectedRow(
            SerializableWorkListItem pItem, string pFilter, string pSelectedColumn,
            TaskListConfigurationProperties pConfiguration, ref Table pTable, ref NameValueCollection pAddedGroupTotals,
            ref NameValueCollection pIgnoredGroupTotal, string clientID, string serializedConfig, int currentRowIndex, int selectedRowIndex, SourceField field)
        {
            // Differs from AddARow in two ways. Its second hidden cell holds a ViewFlowMain.aspx
            // URL built from the process instance ID, the host server name and port, and the
            // item's server. It also adds a row selection button after the left border.
            TableRow currentRow = new TableRow();
            currentRow.CssClass = pConfiguration.Styles.TableCell;
            currentRow.Style["cursor"] = "default";

            string groupByString = null;

            pFilter.Equals(string.Empty);

            bool alreadyAddedThis = false;

            AddWHiddenColumn(pItem.Data, currentRow);
            // AddWHiddenColumn HTML-encodes the whole URL and stores it as the hidden cell's text.
            AddWHiddenColumn(pConfiguration.ASPFolderRelativePath + "ViewFlowMain.aspx?ProcessID=" + pItem.ProcessInstance.ID + "&HostServerName=" + pConfiguration.K2HostServerName + "&HostServerPort=" + pConfiguration.K2HostServerPort + "&K2Server=" + pItem.K2Server, currentRow);

            if (pConfiguration.Styles.TableLeftBorder != "")
            {
                TableCell leftBorderCell = new TableCell();
                leftBorderCell.CssClass = pConfiguration.Styles.TableLeftBorder;
                leftBorderCell.Width = Unit.Pixel(1);
                currentRow.Cells.Add(leftBorderCell);
            }

            // currentRowIndex comes from the caller's 1-based counter; the field value is passed
            // as text to the client-side selection handler.
            AddIWebPartRowButton(pConfiguration.IsInSharePoint, selectedRowIndex, currentRowIndex, clientID, currentRow, field.ToString());

            foreach (ColumnInformation myColumn in pConfiguration.Columns)
            {
                AddAndCheckColumn(ref currentRow, myColumn, pConfiguration, pItem, pFilter, pSelectedColumn,
                                  ref groupByString, pItem.SerialNumber, pItem.Data, ref alreadyAddedThis, clientID,
                                  serializedConfig);
            }

            if (pConfiguration.Styles.TableRightBorder != "")
            {
                TableCell RightBorderCell = new TableCell();
                RightBorderCell.CssClass = pConfiguration.Styles.TableRightBorder;
                RightBorderCell.Width = Unit.Pixel(1);
                currentRow.Cells.Add(RightBorderCell);
            }

            if (pConfiguration.GroupBy != null)
            {
                AddCountToCollection(ref pAddedGroupTotals, groupByString);
            }

            // Placement, striping and group counting work the same way as for standard rows.
            AddRowWithinGroup(currentRow, pConfiguration, pFilter, groupByString, pSelectedColumn, ref pTable);
        }

        /// <summary>
        /// Appends a cell hidden with display:none. Its text is the HTML-encoded value, so the
        /// string travels in the page markup without being shown or read as markup.
        /// </summary>
        private static void AddWHiddenColumn(string dataString, TableRow currentRow)
        {
            TableCell menuCell = new TableCell();

            menuCell.Style.Add(HtmlTextWriterStyle.Display, "none");
            menuCell.Text = HttpUtility.HtmlEncode(dataString);

            // A new TableCell starts with an empty CssClass, so ms-vb2 is applied.
            if (menuCell.CssClass == string.Empty)
            {
                menuCell.CssClass = "ms-vb2";
            }

            currentRow.Cells.Add(menuCell);
        }

        /// <summary>
        /// Adds a cell holding a clickable image that shows the row as selected or unselected. A
        /// click calls the client-side RunRowSelection with the client ID, the image element and
        /// the linked item text.
        /// </summary>
        private static void AddIWebPartRowButton(bool isInSP, int selectedRowIndex, int currentRowIndex, string clientID, TableRow CurrentRow, string linkedItem)
        {
            /*image cell*/
            TableCell ButtonCell = new TableCell();
            if (ButtonCell.CssClass == string.Empty)
                ButtonCell.CssClass = "ms-vb-firstCell";

            /*image control*/
            System.Web.UI.HtmlControls.HtmlImage myButton = new System.Web.UI.HtmlControls.HtmlImage();
            // A row is selected only when both indexes are equal and selectedRowIndex is above
            // zero, so a value of 0 or less shows every row unselected. With selectedRowIndex 3,
            // only the third item row gets rbsel.gif.
            if (selectedRowIndex == currentRowIndex && selectedRowIndex > 0)
            {
                myButton.Src = "_layouts/images/rbsel.gif";
            }
            else
            {
                myButton.Src = "_layouts/images/rbunsel.gif";
            }

            myButton.Attributes.Add("onclick", "javascript:RunRowSelection('" + clientID + "', this, '" + linkedItem + "');");
            myButton.Style.Add(HtmlTextWriterStyle.Cursor, "hand");

            /*add control to cell*/
            ButtonCell.Controls.Add(myButton);

            CurrentRow.Cells.Add(ButtonCell);
        }

        /// <summary>
        /// Appends an item-count label to each group header row once all rows are placed. A header
        /// row is one whose content cell spans more than one column and whose class differs from
        /// the Divider style. TableHelper.RetrieveCellValue returns the cell that receives the
        /// label and, through the ref argument, the group text.
        /// </summary>
        private static void AddGroupTotals(
            NameValueCollection pAdded, NameValueCollection pIgnored, ref Table pTable,
            TaskListConfigurationProperties pConfiguration)
        {
            foreach (TableRow tableRow in pTable.Rows)
            {
                int Divider = 0;
                if (pConfiguration.Styles.TableHeaderCellDivider != "")
                    Divider = 1;

                if (tableRow.Cells[Divider].ColumnSpan > 1)
                {
                    if (!tableRow.Cells[Divider].CssClass.Equals(pConfiguration.Styles.Divider))
                    {
                        string groupCountString;
                        string groupByString = string.Empty;

                        TableCell targetedCell = TableHelper.RetrieveCellValue(tableRow.Cells[Divider],
                                                                               ref groupByString);
                        // The plural suffix is added only for counts above one. Convert.ToInt32
                        // turns the null of a missing key into 0, which gives the singular form.
                        string resultsSuffice = Convert.ToInt32(pAdded[groupByString]) > 1 ? "s" : string.Empty;

                        // Without an ignored count for the group, the label shows only the count,
                        // e.g. "    (3 items)". With one, it also shows the sum: 3 shown and 2
                        // ignored gives "    (3 items from 5)".
                        if (pIgnored[groupByString] == null)
                        {
                            groupCountString = "    (" + pAdded[groupByString] + " item" + resultsSuffice + ")";
                        }
                        else
                        {
                            int actualTotal = Convert.ToInt32(pAdded[groupByString]) +
                                              Convert.ToInt32(pIgnored[groupByString]);
                            groupCountString = "    (" + pAdded[groupByString] + " item" + resultsSuffice + " from " +
                                               actualTotal + ")";
                        }

                        // A cell with child controls renders those instead of its Text. So when no
                        // controls exist yet, the plain header text is first copied into a Label,
                        // and the count label is added after it.
                        if (tableRow.Cells[0].Controls.Count == 0)
                        {
                            Label labelText = new Label();
                            labelText.Text = tableRow.Cells[Divider].Text;
                            tableRow.Cells[Divider].Controls.Add(labelText);
                        }

                        Label itemCount = new Label();
                        itemCount.Text = groupCountString;
                        targetedCell.Controls.Add(itemCount);
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Configures the table with the rows of the given worklist, grouped, paged and with a footer
        /// as set in pConfiguration
        /// </summary>
        /// <param name="pWorkList">Serialized worklist</param>
        /// <param name="pFilter">Current filter setting</param>
        /// <param name="pSelectedColumn">Current selected column</param>
        /// <param name="pSortColumn">Current selected sort column</param>
        /// <param name="pSortType">Current selected sort direction</param>
        /// <param name="pConfiguration">Current configuration settings</param>
        /// <param name="pTable">Current table object</param>
        /// <param name="clientID">Current client ID for controls</param>
        /// <param name="StartRow">First row to be selected from</param>
        /// <param name="LastRow">Tru if it is the last row to be read</param>
        /// <param name="serializedConfig">The configuration data passed from the page</param>
        /// <param name="isConnected">Connected Tasklist list view configration</param>
        /// <param name="selectedRowIndex">currently selected row index</param>
        /// <param name="field">currently selected sortfield</param>
        public static void ConfigureTableFromQuickSearch(SerializableWorkList pWorkList, string pFilter,
                                                         string pSelectedColumn,
                                                         string pSortColumn, string pSortType,
                                                         TaskListConfigurationProperties pConfiguration, 
                                                         ref Table pTable, string clientID, int StartRow,
                                                         bool LastRow, string serializedConfig, bool isConnected, int selectedRowIndex, SourceField field)
        {
            // The table is set up first, so an empty worklist leaves only the set-up table, with
            // no header.
            TableHelper.SetupTable(ref pTable);

            if (pWorkList.WorkList.Count > 0)
            {
                // The header is written before any item, so item rows are placed after it.
                TableHelper.WriteHeader(pConfiguration, ref pTable, pSortColumn, pSortType, clientID, isConnected);

                // Per-call group counters, passed by reference to each row builder and read by
                // AddGroupTotals after the loop.
                NameValueCollection TemporaryGroupingTotals = new NameValueCollection();
                NameValueCollection TemporaryIgnoredGroupTotal = new NameValueCollection();
                string actions = string.Empty;
                // 1-based index of the item being added; it is compared with selectedRowIndex to
                // mark the selected connected row.
                int currentRowCount = 1;

                foreach (SerializableWorkListItem workItem in pWorkList.WorkList)
                {
                    // If the list is connected and shown in SharePoint, add connected lines else add normal lines
                    if (isConnected && pConfiguration.IsInSharePoint)
                    {
                        AddAConnectedRow(workItem, pFilter, pSelectedColumn, pConfiguration, ref pTable,
                                 ref TemporaryGroupingTotals, ref TemporaryIgnoredGroupTotal, clientID, serializedConfig, currentRowCount, selectedRowIndex, field);
                    }
                    else
                    {
                        AddARow(workItem, pFilter, pSelectedColumn, pConfiguration, ref pTable,
                                ref TemporaryGroupingTotals, ref TemporaryIgnoredGroupTotal, clientID, serializedConfig);
                    }
                    
                    // Folds this item's custom actions into the running actions string.
                    actions = ActionMenu.AddCustomActions(actions, workItem.ActionsAsStringList);
                    currentRowCount++;
                }

                // A table holding only one row after all items is emptied completely, which also
                // skips the totals, paging and footer below.
                if (pTable.Rows.Count == 1)
                {
                    pTable.Rows.Clear();
                }
                else if (pConfiguration.GroupBy != null)
                {
                    // Totals are added only after the loop, once every group's count is final.
                    AddGroupTotals(TemporaryGroupingTotals, TemporaryIgnoredGroupTotal, ref pTable, pConfiguration);
                }

                // Paging and the footer are added only while the table has more than one row.
                if (pTable.Rows.Count > 1)
                {
                    if (pConfiguration.EnablePaging)
                    {
                        // Paging uses the worklist's total count, not the number of rows shown,
                        // together with the start row and the last-row flag.
                        TableHelper.WritePaging(pConfiguration, ref pTable, StartRow, LastRow, pWorkList.TotalCount);
                    }

                    TableHelper.WriteFooter(pConfiguration, ref pTable);
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Configure DataFields table within floating layer
        /// </summary>
        /// <param name="pWorkItem">current worklist item</param>
        /// <param name="pConfiguration">current worklist configuration setting</param>
        /// <param name="K2Server">server connection key</param>
        /// <param name="ClientID">current worklist item connection item</param>
        /// <returns>returns a string representation of the item to allow passing as a control</returns>
        public static string ConfigureDataFieldsTable(SerializableWorkListItem pWorkItem,
            TaskListConfigurationProperties pConfiguration, string K2Server, string ClientID)
        {
            // Builds an outer table with two sections: process instance fields first, then
            // activity instance fields. Each section has a title row, a row with the Name and
            // Value headings, and a row with a scrolling panel of field rows. The table is then
            // rendered to HTML and the markup is returned.
            string Result = "";

            TableHeaderCell myHeader = new TableHeaderCell();

            Table listTable = new Table();
            TableHelper.SetupTable(ref listTable);
            listTable.Width = Unit.Percentage(100);

            // Field rows go into dataDisplayTable and the column headings into
            // innerDataFieldTable. They sit in separate panels, so only the field rows scroll.
            Table innerDataFieldTable = new Table();
            Table innerActivityTable = new Table();
            Table dataDisplayTable = new Table();
            Panel processDiv = new Panel();
            Panel bodyDiv = new Panel();

            TableHelper.SetupTable(ref dataDisplayTable, 3, 0);
            TableHelper.SetupTable(ref innerDataFieldTable);
            TableHelper.SetupTable(ref innerActivityTable);

            // 96 percent wide when header dividers are drawn, full width otherwise.
            dataDisplayTable.Width = Unit.Percentage((pConfiguration.Styles.TableHeaderCellDivider != "")
                ? 96
                : 100);
            innerDataFieldTable.Width = Unit.Percentage(100);
            innerActivityTable.Width = Unit.Percentage(100);
            processDiv.CssClass = "darkerTableBorder";
            // The scrolling panel is 220 pixels high inside SharePoint and 85 pixels elsewhere;
            // overflow-y scroll keeps longer lists within it.
            if (pConfiguration.IsInSharePoint)
            {
                processDiv.Height = Unit.Pixel(220);
            }
            else
            {
                processDiv.Height = Unit.Pixel(85);
            }

            processDiv.Width = Unit.Percentage(100);
            processDiv.Style.Add("overflow-y", "scroll");
            // IDs combine ClientID with a fixed suffix, giving each rendered instance distinct IDs
            // for its process body and header panels.
            processDiv.ID = ClientID + "_BodyID_ProcessInstance";
            bodyDiv.ID = ClientID + "_HeaderID_ProcessInstance";

            TableRow headerRow = new TableRow();

            TableCell cellWrapper = new TableCell();
            Table idsTable = new Table();
            TableHelper.SetupTable(ref idsTable);
            idsTable.BorderWidth = new Unit("0px");

            TableRow myRow = new TableRow();

            TableCell mySecondRowHeader = new TableCell();
            mySecondRowHeader = new TableCell();
            mySecondRowHeader.Text = Resources.GetAvailableResources().GetString("lblProcessInstance");
            // Inside SharePoint, the resource title is replaced by the fixed text "Process Data"
            // and the SharePoint section header class.
            if (pConfiguration.IsInSharePoint)
            {               
                mySecondRowHeader.CssClass = "ms-sectionheader";
                mySecondRowHeader.Text = "Process Data";
            }
            else
            {
                mySecondRowHeader.CssClass = pConfiguration.Styles.GroupLabelBig;
            }
            myRow.Cells.Add(mySecondRowHeader);

            idsTable.Rows.Add(myRow);

            cellWrapper.Controls.Add(idsTable);
            headerRow.Cells.Add(cellWrapper);

            listTable.Rows.Add(headerRow);

            myRow = new TableRow();
            // The headings row carries the same GroupBy tag, DataField_0, as the process field
            // rows.
            myRow.Attributes.Add("GroupBy", "DataField_0");

            // With a header divider style, the headings are framed by image cells: one at the left
            // edge, one between Name and Value, and one at the right edge.
            if (pConfiguration.Styles.TableHeaderCellDivider != "")
            {
                myHeader = new TableHeaderCell();
                myHeader.CssClass = "ms-vh-div";
                myHeader.VerticalAlign = VerticalAlign.Middle;
                myHeader.Wrap = false;

                Image dividerL = new Image();
                dividerL.ImageUrl = pConfiguration.ImageFolderRelativePath + "column_left.gif";

                myHeader.Controls.Add(dividerL);

                myRow.Cells.Add(myHeader);
            }

            TableHeaderCell myLabel = new TableHeaderCell();
            myLabel.Text = Resources.GetAvailableResources().GetString("lblName");
            myLabel.CssClass = pConfiguration.Styles.TableHeaderCell;
            myRow.Cells.Add(myLabel);

            if (pConfiguration.Styles.TableHeaderCellDivider != "")
            {
                myHeader = new TableHeaderCell();
                myHeader.CssClass = "ms-vh-div";
                myHeader.VerticalAlign = VerticalAlign.Middle;
                myHeader.Wrap = false;

                Image divider = new Image();
                divider.ImageUrl = pConfiguration.ImageFolderRelativePath + "column_devider.gif";

                myHeader.Controls.Add(divider);

                myRow.Cells.Add(myHeader);
            }

            myLabel = new TableHeaderCell();
            myLabel.CssClass = pConfiguration.Styles.TableHeaderCell;
            myLabel.Text = Resources.GetAvailableResources().GetString("lblValue");
            myRow.Cells.Add(myLabel);

            // A 5-pixel blank heading cell follows Value.
            myLabel = new TableHeaderCell();
            myLabel.CssClass = pConfiguration.Styles.TableHeaderCell;
            myLabel.Text = "&nbsp;";
            myLabel.Width = Unit.Pixel(5);
            myRow.Cells.Add(myLabel);

            if (pConfiguration.Styles.TableHeaderCellDivider != "")
            {
                myHeader = new TableHeaderCell();
                myHeader.CssClass = "ms-vh-div";
                myHeader.VerticalAlign = VerticalAlign.Middle;
                myHeader.Wrap = false;

                Image divider = new Image();
                divider.ImageUrl = pConfiguration.ImageFolderRelativePath + "column_right.gif";

                myHeader.Controls.Add(divider);

                myRow.Cells.Add(myHeader);
            }

            innerDataFieldTable.Rows.Add(myRow);

            // Flipped before each row, so the first field row gets false and the normal cell
            // class, the second gets the alternate class, and so on, continuing from plain fields
            // into XML fields.
            bool AlternateRowColor = true;

            // Counts both plain and XML fields, so an empty section can be detected.
            int RunningDataFieldCount = 0;
            foreach (SerializableDataField myPDataField in pWorkItem.ProcessInstance.DataFields)
            {
                RunningDataFieldCount++;
                AlternateRowColor = (AlternateRowColor) ? false : true;

                AddDataFieldRow(myPDataField, ref dataDisplayTable, pConfiguration, AlternateRowColor, "DataField_0");
            }

            // XML fields follow the plain fields in the same table and pass true as the
            // process-instance flag.
            foreach (SerializableDataField myPDataField in pWorkItem.ProcessInstance.XMLDataFields)
            {
                RunningDataFieldCount++;
                AlternateRowColor = (AlternateRowColor) ? false : true;

                AddXMLDataFieldRow(myPDataField, ref dataDisplayTable, pConfiguration, AlternateRowColor, "DataField_0",
                    pWorkItem.SerialNumber, true, K2Server, pWorkItem.OriginalDestination);
            }

            // With no fields at all, one centred message row spanning five columns takes their
            // place.
            if (RunningDataFieldCount == 0)
            {
                TableCell noEntries = new TableCell();
                noEntries.ColumnSpan = 5;
                noEntries.HorizontalAlign = HorizontalAlign.Center;
                noEntries.VerticalAlign = VerticalAlign.Top;
                noEntries.Text = Resources.GetAvailableResources().GetString("lblNoProcess") + ".";
                if (pConfiguration.IsInSharePoint)
                {
                    noEntries.CssClass = "ms-sectionheader";
                }
                TableRow noEntriesRow = new TableRow();

                noEntriesRow.Attributes.Add("GroupBy", "DataField_0");
                noEntriesRow.Cells.Add(noEntries);

                dataDisplayTable.Rows.Add(noEntriesRow);
            }

            // The field table goes into the scrolling panel, which sits in a one-cell body table;
            // the headings table goes into the header panel.
            Table Body = new Table();
            TableRow bodyRow = new TableRow();

            TableCell bodyRowPane = new TableCell();
            TableHelper.SetupTable(ref Body);
            Body.Width = Unit.Percentage(100);
            processDiv.Controls.Add(dataDisplayTable);
            bodyRowPane.Controls.Add(processDiv);
            bodyRow.Cells.Add(bodyRowPane);
            Body.Rows.Add(bodyRow);
            bodyDiv.Controls.Add(innerDataFieldTable);

            TableRow headerPaneRow = new TableRow();
            TableCell headerPane = new TableCell();
            headerPane.Controls.Add(bodyDiv);
            headerPaneRow.Cells.Add(headerPane);
            // The process section is added to the outer table as a title row, then the headings
            // row, then the scrolling body row.
            listTable.Rows.Add(headerPaneRow);

            TableRow bodyPaneRow = new TableRow();
            TableCell bodyPane = new TableCell();
            bodyPane.Controls.Add(Body);
            bodyPaneRow.Cells.Add(bodyPane);
            listTable.Rows.Add(bodyPaneRow);

            // The activity section repeats the same construction with its own tables and panels
            // and the DataField_1 tag.
            Table listTable1 = new Table();
            Table dataDisplayTable1 = new Table();
            Table innerDataFieldTable1 = new Table();
            Panel processDiv1 = new Panel();
            Panel bodyDiv1 = new Panel();

            TableHelper.SetupTable(ref dataDisplayTable1, 3, 0);
            TableHelper.SetupTable(ref listTable1);
            TableHelper.SetupTable(ref innerDataFieldTable1);
            listTable1.Width = Unit.Percentage(100);
            dataDisplayTable1.Width = Unit.Percentage((pConfiguration.Styles.TableHeaderCellDivider != "")
                ? 96
                : 100);
            innerDataFieldTable1.Width = Unit.Percentage(100);
            processDiv1.CssClass = "darkerTableBorder";
            if (pConfiguration.IsInSharePoint)
            {
                processDiv1.Height = Unit.Pixel(220);
            }
            else
            {
                processDiv1.Height = Unit.Pixel(85);
            }

            processDiv1.Width = Unit.Percentage(100);
            processDiv1.Style.Add("overflow-y", "scroll");
            // The ActivityInstance suffix keeps these IDs distinct from the process section's
            // panel IDs.
            processDiv1.ID = ClientID + "_BodyID_ActivityInstance";
            bodyDiv1.ID = ClientID + "_HeaderID_ActivityInstance";

            TableRow headerRow1 = new TableRow();
            TableRow headerRow2 = new TableRow();

            TableCell cellWrapper1 = new TableCell();
            Table idsTable1 = new Table();
            TableHelper.SetupTable(ref idsTable1);
            idsTable1.BorderWidth = new Unit("0px");

            TableRow IDRow = new TableRow();

            // zeroHeader is an empty leading cell in the activity title row; myZero is a hidden
            // cell that gets a row of its own.
            TableCell zeroHeader = new TableCell();
            TableCell myZero = new TableCell();
            myZero.Text = "~~~";
            myZero.Style.Add(HtmlTextWriterStyle.Display, "none");

            IDRow.Cells.Add(zeroHeader);

            TableCell mySecondRowHeader1 = new TableCell();
            mySecondRowHeader1 = new TableCell();

            mySecondRowHeader1.Text = Resources.GetAvailableResources().GetString("lblActivityInstance");
            if (pConfiguration.IsInSharePoint)
            {
                mySecondRowHeader1.Text = "Activity Data";
                mySecondRowHeader1.CssClass = "ms-sectionheader";
            }
            else
            {
                mySecondRowHeader1.CssClass = pConfiguration.Styles.GroupLabelBig;
            }

            IDRow.Cells.Add(mySecondRowHeader1);

            idsTable1.Rows.Add(IDRow);

            cellWrapper1.Controls.Add(idsTable1);

            headerRow1.Cells.Add(cellWrapper1);

            headerRow2.Cells.Add(myZero);
            // The hidden row goes into the outer table before the activity title row.
            listTable.Rows.Add(headerRow2);
            listTable.Rows.Add(headerRow1);

            myRow = new TableRow();
            myRow.Attributes.Add("GroupBy", "DataField_1");


            if (pConfiguration.Styles.TableHeaderCellDivider != "")
            {
                myHeader = new TableHeaderCell();
                myHeader.CssClass = "ms-vh-div";
                myHeader.VerticalAlign = VerticalAlign.Middle;
                myHeader.Wrap = false;

                Image dividerL = new Image();
                dividerL.ImageUrl = pConfiguration.ImageFolderRelativePath + "column_left.gif";

                myHeader.Controls.Add(dividerL);

                myRow.Cells.Add(myHeader);
            }

            TableHeaderCell myLabel1 = new TableHeaderCell();
            myLabel1.Text = Resources.GetAvailableResources().GetString("lblName");
            myLabel1.CssClass = pConfiguration.Styles.TableHeaderCell;
            myRow.Cells.Add(myLabel1);

            if (pConfiguration.Styles.TableHeaderCellDivider != "")
            {
                myHeader = new TableHeaderCell();
                myHeader.CssClass = "ms-vh-div";
                myHeader.VerticalAlign = VerticalAlign.Middle;
                myHeader.Wrap = false;

                Image divider = new Image();
                divider.ImageUrl = pConfiguration.ImageFolderRelativePath + "column_devider.gif";

                myHeader.Controls.Add(divider);

                myRow.Cells.Add(myHeader);
            }

            myLabel1 = new TableHeaderCell();
            myLabel1.CssClass = pConfiguration.Styles.TableHeaderCell;
            myLabel1.Text = Resources.GetAvailableResources().GetString("lblValue");
            myRow.Cells.Add(myLabel1);

            myLabel1 = new TableHeaderCell();
            myLabel1.CssClass = pConfiguration.Styles.TableHeaderCell;
            myLabel1.Text = "&nbsp;";
            myLabel1.Width = Unit.Pixel(5);
            myRow.Cells.Add(myLabel1);

            if (pConfiguration.Styles.TableHeaderCellDivider != "")
            {
                myHeader = new TableHeaderCell();
                myHeader.CssClass = "ms-vh-div";
                myHeader.VerticalAlign = VerticalAlign.Middle;
                myHeader.Wrap = false;

                Image divider = new Image();
                divider.ImageUrl = pConfiguration.ImageFolderRelativePath + "column_right.gif";

                myHeader.Controls.Add(divider);

                myRow.Cells.Add(myHeader);
            }

            innerDataFieldTable1.Rows.Add(myRow);

            // Striping restarts for the activity section, again beginning with the normal class.
            AlternateRowColor = true;

            int RunningActivityCount = 0;
            foreach (SerializableDataField myPDataField in pWorkItem.ActivityInstance.DataFields)
            {
                RunningActivityCount++;
                AlternateRowColor = (AlternateRowColor) ? false : true;

                AddDataFieldRow(myPDataField, ref dataDisplayTable1, pConfiguration, AlternateRowColor,
                    "DataField_1");
            }

            foreach (SerializableDataField myPDataField in pWorkItem.ActivityInstance.XMLDataFields)
            {
                RunningActivityCount++;
                AlternateRowColor = (AlternateRowColor) ? false : true;

                // XML activity fields pass false, so their view links carry FieldType=False.
                AddXMLDataFieldRow(myPDataField, ref dataDisplayTable1, pConfiguration, AlternateRowColor, "DataField_1",
                    pWorkItem.SerialNumber, false, K2Server, pWorkItem.OriginalDestination);
            }

            // Same empty-section message as in the process section, using the lblNoActitvity
            // resource.
            if (RunningActivityCount == 0)
            {
                TableCell noEntries = new TableCell();
                noEntries.ColumnSpan = 5;
                noEntries.HorizontalAlign = HorizontalAlign.Center;
                noEntries.VerticalAlign = VerticalAlign.Top;
                noEntries.Text = Resources.GetAvailableResources().GetString("lblNoActitvity") + ".";
                if (pConfiguration.IsInSharePoint)
                {
                    noEntries.CssClass = "ms-sectionheader";
                }
                TableRow noEntriesRow = new TableRow();

                noEntriesRow.Attributes.Add("GroupBy", "DataField_1");
                noEntriesRow.Cells.Add(noEntries);

                dataDisplayTable1.Rows.Add(noEntriesRow);
            }

            Table Body1 = new Table();
            TableRow bodyRow1 = new TableRow();

            TableCell bodyRowPane1 = new TableCell();
            TableHelper.SetupTable(ref Body1);
            Body1.Width = Unit.Percentage(100);
            processDiv1.Controls.Add(dataDisplayTable1);
            bodyRowPane1.Controls.Add(processDiv1);
            bodyRow1.Cells.Add(bodyRowPane1);
            Body1.Rows.Add(bodyRow1);
            bodyDiv1.Controls.Add(innerDataFieldTable1);

            TableRow headerPaneRow1 = new TableRow();
            TableCell headerPane1 = new TableCell();
            headerPane1.Controls.Add(bodyDiv1);
            headerPaneRow1.Cells.Add(headerPane1);
            listTable.Rows.Add(headerPaneRow1);

            TableRow bodyPaneRow1 = new TableRow();
            TableCell bodyPane1 = new TableCell();
            bodyPane1.Controls.Add(Body1);
            bodyPaneRow1.Cells.Add(bodyPane1);
            listTable.Rows.Add(bodyPaneRow1);

            // dump
            StringWriter stringWrite = new StringWriter();
            // The outer table is rendered through an HtmlTextWriter over a StringWriter, and the
            // markup is read before both writers are closed.
            HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
            listTable.RenderControl(htmlWrite);
            Result = stringWrite.ToString();
            stringWrite.Close();
            htmlWrite.Close();

            return Result;
        }

        #endregion
    }
}
