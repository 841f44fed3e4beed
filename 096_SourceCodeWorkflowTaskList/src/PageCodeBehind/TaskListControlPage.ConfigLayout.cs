/*
 * Builds the hidden Columns configuration panel of the task list control and writes it out.
 * RenderConfigLayout appends four rows to the shared tblTaskListControl table: a header row, a
 * three-tab strip, a bordered body and a bottom border row. It then puts that table inside a new
 * panel that starts hidden. The body holds a column-set drop-down, four group-by drop-downs each
 * filled from one predefined column set, hidden text boxes for the saved layout, group-by and
 * custom column settings, and the tblColumns table. Starting values come from
 * CurrentConfiguration, and GetAllValues runs just before the panel is rendered to the writer.
 */
namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    #region Namespaces

    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using SourceCode.Workflow.TaskList.Configuration;

    #endregion

    /// <summary>
    /// UI Page for the control
    /// </summary>
    public partial class TaskListControlPage : CompositeControl, ICallbackEventHandler, IPostBackEventHandler, IDisposable
    {
        #region Private Render Methods ========================================================================================

        #region Config Layout =================================================================================================

        /// <summary>
        /// Render the second UI Layout
        /// //////////////////////////////////////////////////////////////////
        ///                                                             [X]  //
        /// /////////Filters//// /////Columns//// /////OOO////////////////////
        /// ////////////////////////////////////////////////////////////////
        /// //// Set Of Columns | Normal
        /// //// Group By | None
        /// ////////////////////////////////////////////////////////////////
        /// //// AvailableNames /////// Selected Names ///// 
        /// ////
        /// ////
        /// ////
        /// ////
        /// ///////////////////////////////////////////////////////////////
        /// </summary>
        /// <param name="writer"></param>
        private void RenderConfigLayout(HtmlTextWriter writer)
        {
            // The panel is rendered with display:none, so it stays invisible until its style is
            // changed on the client. overflow-y:auto lets content taller than the fixed 735 by 400
            // pixel box scroll inside it.
            Panel configLayout = new Panel();
            configLayout.Style.Add("display", "none");
            // Prefixing with UniqueID gives each control instance its own panel ID, so two
            // instances on one page do not collide. For example, a UniqueID of TaskList1 yields
            // TaskList1_ConfigLayout.
            configLayout.ID = this.UniqueID + "_ConfigLayout";
            configLayout.Width = Unit.Pixel(735);
            configLayout.Height = Unit.Pixel(400);
            configLayout.Style.Add("overflow-y", "auto");

            // containingTable is only another name for the tblTaskListControl field. Every row
            // added below is appended to that shared table, which is placed in the panel near the
            // end of the method.
            Table containingTable = tblTaskListControl;
            tblTaskListControl.Width = Unit.Percentage(100);

            // First row: a 20-pixel header cell spanning two columns that shows the localized
            // configuration title. Wrap is false so the title stays on one line.
            TableRow paddingRow = new TableRow();
            TableCell paddingCell = new TableCell();
            Literal lblConfigTitle = new Literal();
            paddingCell.CssClass = "infoTable";
            paddingCell.Height = Unit.Pixel(20);
            paddingCell.ColumnSpan = 2;
            // The FriendlyName attribute is set on the row, not the cell, giving the header row a
            // fixed name that does not depend on generated IDs.
            paddingRow.Attributes.Add("FriendlyName", "CustomColumnHelperLabel");
            paddingCell.Text = Resources.GetAvailableResources().GetString("lblConfigHeader");
            paddingCell.Wrap = false;
            paddingRow.Cells.Add(paddingCell);
            containingTable.Rows.Add(paddingRow);

            // cellpadding and cellspacing are written as raw attributes on the shared table so its
            // rows sit flush, with no gaps between the tab strip and the border cells.
            containingTable.Attributes.Add("cellpadding", "0");
            containingTable.Attributes.Add("cellspacing", "0");
            containingTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
            paddingRow = new TableRow();
            paddingCell = new TableCell();
            paddingCell.Attributes.Add("align", "left");
            paddingCell.ColumnSpan = 2;
            // The tab strip is raw HTML built by String.Format. {0} is UniqueID and {2} is
            // _stateObjectID, both passed to every tab's onclick handler, while {3} to {5} are the
            // localized Filters, Columns and Out of Office captions. The Columns tab uses the
            // selected CSS classes and the other two the unselected ones, matching this panel.
            // Widths add up to 100%: three tabs at 15% plus a 55% filler cell that draws the top
            // line. Any literal brace added to this template must be doubled or String.Format
            // throws.
            paddingCell.Text = String.Format(@"<table cellpadding=""0"" cellspacing=""0"" style=""width: 100%; height: 100%; margin-top: 1px"">
                                                <tr>
	                                                <td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowFilerConfig('{0}','{2}')"" nowrap>
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
	                                                            <td class=""tab_24_leftstart_unselected"" style=""width: 9px; height: 24px"" nowrap></td>
                                                                <td class=""tab_24_repeat_unselected"" style=""height: 24px"" nowrap>{3}</td>
                                                                <td class=""tab_24_right_unselected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
	                                                <td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowFilerConfigLayout('{0}','{2}')"" nowrap>
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
                                                                <td class=""tab_24_left_selected"" style=""width: 4px; height: 24px"" nowrap></td>
                                                                <td class=""tab_24_repeat_selected"" style=""height: 24px"" nowrap>{4}</td>
                                                                <td class=""tab_24_right_selected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
	                                                <td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowOutOfOfficeConfig('{0}','{2}')"" nowrap>
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
	                                                            <td class=""tab_24_left_unselected"" style=""width: 4px; height: 24px"" nowrap></td>
                                                                <td class=""tab_24_repeat_unselected"" style=""height: 24px"" nowrap>{5}</td>
                                                                <td class=""tab_24_right_unselected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                    <td style=""width: 55%"">
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
                                                                <td class=""tab_24_top_line"" style=""height: 24px; width: 100%"" align=""right"" nowrap>                                                
                                                                    <table style=""width: 300px; margin-bottom: 7px"" cellpadding=""0"" cellspacing=""0"">  
                                                                        <tr>
                                                                            <td style=""width: 100%"" align=""right"">
                                                                            </td>
                                                                        </tr>          
                                                                    </table>
                                                                </td>
                                                                <td class=""tab_24_rightend_end"" style=""width: 8px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                </tr>
                                            </table>", this.UniqueID, this.GetImagePath(), _stateObjectID, Resources.GetAvailableResources().GetString("tabFilters"),
                                                      Resources.GetAvailableResources().GetString("tabColumns"), Resources.GetAvailableResources().GetString("tabOOO"));
            //Big table holding everything
            paddingRow.Cells.Add(paddingCell);
            // The tab strip becomes the second row. Rows are appended in display order, so moving
            // these Add calls reorders the layout.
            containingTable.Rows.Add(paddingRow);

            //Holds the next row containing main UI of tasklist filters, etc
            TableRow mainRow = new TableRow();
            // The cell is attached to the row, and the row to the table, before its styles are
            // set. That order is harmless because nothing is written until RenderControl at the
            // end.
            paddingCell = new TableCell();
            mainRow.Cells.Add(paddingCell);
            containingTable.Rows.Add(mainRow);
            paddingCell.ColumnSpan = 4;
            paddingCell.Style.Add(HtmlTextWriterStyle.Width, "100%");
            paddingCell.Style.Add(HtmlTextWriterStyle.Height, "4px");

            //Border mesh Left right
            Table borderMashContainer = new Table();
            // The border table has one row of three cells: a 5px left border, a flexible middle
            // cell that receives the real content, and a 5px right border. Each cell gets a spacer
            // image so it is not empty.
            paddingCell.Controls.Add(borderMashContainer);
            borderMashContainer.CellPadding = 0;
            borderMashContainer.CellSpacing = 0;
            borderMashContainer.Style.Add(HtmlTextWriterStyle.Width, "100%");
            borderMashContainer.Style.Add(HtmlTextWriterStyle.Height, "100%");

            TableRow borderMeshRow1 = new TableRow();
            borderMashContainer.Rows.Add(borderMeshRow1);

            TableCell borderMeshCell1 = new TableCell();
            borderMeshCell1.CssClass = "borderleftrepeat";
            borderMeshCell1.Style.Add(HtmlTextWriterStyle.Width, "5px");
            borderMeshCell1.Text = String.Format(@"<img style=""width: 5px"" src=""../Images/spacer.gif"" alt="""" />");
            borderMeshRow1.Cells.Add(borderMeshCell1);

            // borderMeshCell2 is the content area. columnTable and then tblColumns are added to it
            // further down, after its spacer text is set here.
            TableCell borderMeshCell2 = new TableCell();
            borderMeshCell2.Style.Add(HtmlTextWriterStyle.Width, "100%");
            borderMeshCell2.Style.Add(HtmlTextWriterStyle.Height, "100%");
            borderMeshCell2.Text = String.Format(@"<img style=""width: 5px"" src=""../Images/spacer.gif"" alt="""" />");
            borderMeshRow1.Cells.Add(borderMeshCell2);

            TableCell borderMeshCell3 = new TableCell();
            borderMeshCell3.CssClass = "borderrightrepeat";
            borderMeshCell3.Style.Add(HtmlTextWriterStyle.Width, "5px");
            borderMeshCell3.Text = String.Format(@"<img style=""width: 5px"" src=""../Images/spacer.gif"" alt="""" />");
            borderMeshRow1.Cells.Add(borderMeshCell3);

            //Create Bottom Padding Row
            TableRow bottomPaddingRow = new TableRow();
            // The bottom row draws the lower border: two 4px corner cells around a stretching
            // middle cell, under the 5px side borders above.
            paddingCell = new TableCell();
            bottomPaddingRow.Cells.Add(paddingCell);
            containingTable.Rows.Add(bottomPaddingRow);

            paddingCell.ColumnSpan = 4;
            paddingCell.Style.Add(HtmlTextWriterStyle.Width, "100%");
            paddingCell.Style.Add(HtmlTextWriterStyle.Margin, "0");
            paddingCell.Style.Add(HtmlTextWriterStyle.PaddingBottom, "1px");
            // This template has no placeholders, so String.Format returns it as written. Adding a
            // {0} here would also require passing a matching argument.
            paddingCell.Text = String.Format(@"   <table cellpadding=""0"" cellspacing=""0"" style=""width:100%; height: 4px; margin:0; padding:0; border:none"">
                                                <tr>
                                                    <td class=""borderbottomleft"" style=""width: 4px; height: 4px""><img style=""width: 4px; height: 4px"" src=""../Images/spacer.gif"" alt="""" /></td>
                                                    <td class=""borderbottomrepeat"" style=""width:100%; height: 4px""><img style=""width:100%; height: 4px"" src=""../Images/spacer.gif"" alt="""" /></td>
                                                    <td class=""borderbottomright"" style=""width: 4px; height: 4px""><img style=""width: 4px; height: 4px""src=""../Images/spacer.gif"" alt="""" /></td>
                                                </tr>
                                            </table>
                                        </td>
                                    </tr>
                                </table>");

            // columnTable holds three rows: the column-set selector, the group-by selectors, and
            // the hidden custom column settings.
            Table columnTable = new Table();
            borderMeshCell2.Controls.Add(columnTable);

            paddingCell = new TableCell();
            paddingRow = new TableRow();

            // The Literal declared near the top of the method is used only here, as the Set of
            // Columns caption with a colon appended.
            lblConfigTitle.Text = Resources.GetAvailableResources().GetString("lblSetofColumns") + ":";

            paddingCell.Controls.Add(lblConfigTitle);
            paddingCell.Wrap = false;
            paddingCell.Width = Unit.Pixel(100);
            paddingRow.Cells.Add(paddingCell);

            paddingCell = new TableCell();

            // The four items are fixed strings in the order Small, Normal, Detail, Custom. They
            // are the same strings the switch below writes into the hidden save-state box, so
            // renaming one means renaming both.
            ddlColumnSet.CssClass = "UserInput";
            ddlColumnSet.Attributes.Add("friendlyname", "ddlColumnSet");
            ddlColumnSet.Items.Add("Small");
            ddlColumnSet.Items.Add("Normal");
            ddlColumnSet.Items.Add("Detail");
            ddlColumnSet.Items.Add("Custom");
            // Items added from plain strings get a value equal to their text. In the inline
            // handler, value is the select element's own value, so ChangedColumnSetDropDown
            // receives a string such as Detail.
            ddlColumnSet.Attributes.Add("onchange", "javascript:ChangedColumnSetDropDown(value);");
            paddingCell.Controls.Add(ddlColumnSet);

            //Pre Configure the Column Layout if this control is in edit mode
            TextBox customColumnLayout = new TextBox();

            // Maps the stored ColumnLayout enum to the matching item text; for example,
            // ColumnSetup.Detail becomes Detail. A value outside these four cases leaves the
            // string empty.
            string layoutTest = "";
            switch (this.CurrentConfiguration.ColumnLayout)
            {
                case TaskListConfigurationProperties.ColumnSetup.Custom:
                    layoutTest = "Custom";
                    break;
                case TaskListConfigurationProperties.ColumnSetup.Normal:
                    layoutTest = "Normal";
                    break;
                case TaskListConfigurationProperties.ColumnSetup.Detail:
                    layoutTest = "Detail";
                    break;
                case TaskListConfigurationProperties.ColumnSetup.Small:
                    layoutTest = "Small";
                    break;
            }
                
            // This hidden box carries the saved layout name in the form. display:none hides it on
            // screen but it is still rendered as an input.
            customColumnLayout.Text = layoutTest;
            customColumnLayout.CssClass = "ms-input";
            customColumnLayout.Attributes.Add("friendlyname", "ddlColumnSetSaveState");
            customColumnLayout.Style.Add("display", "none");
            paddingCell.Controls.Add(customColumnLayout);

            //Pre Configure the Group By if this control is in edit mode
            TextBox customColumnGroupBy = new TextBox();
            // A null GroupBy is written as an empty string, so the hidden group-by box always has
            // a defined text value.
            if (CurrentConfiguration.GroupBy != null)
            {
                customColumnGroupBy.Text = CurrentConfiguration.GroupBy;
            }
            else
            {
                customColumnGroupBy.Text = "";
            }
            customColumnGroupBy.CssClass = "ms-input";
            customColumnGroupBy.Attributes.Add("friendlyname", "ddlGroupBySaveState");
            customColumnGroupBy.Style.Add("display", "none");
            paddingCell.Controls.Add(customColumnGroupBy);

            paddingRow.Cells.Add(paddingCell);
            columnTable.Rows.Add(paddingRow);

            paddingRow = new TableRow();
            paddingCell = new TableCell();

            Literal lblGroupBy = new Literal();
            lblGroupBy.Text = Resources.GetAvailableResources().GetString("lblGroupBy") + ":";
            paddingCell.Width = Unit.Pixel(100);
            paddingCell.Controls.Add(lblGroupBy);
            paddingRow.Cells.Add(paddingCell);

            paddingCell = new TableCell();

            //Holds the drop downs for the column types of all common names
            //Prepopulates with small set
            ddlSmallGroupBy.CssClass = "UserInput";
            // Each of the four group-by drop-downs starts hidden and is filled by SetupGroupBy
            // from the column set of one layout: Small, Normal, Detail, then Custom. All four are
            // rendered together, and this method makes none of them visible.
            ddlSmallGroupBy.Attributes.Add("friendlyname", "ddlSmallGroupBy");
            ddlSmallGroupBy.Attributes.Add("style", "display:none");
            SetupGroupBy(TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Small), ref ddlSmallGroupBy);
            paddingCell.Controls.Add(ddlSmallGroupBy);

            //Holds the drop downs for the column types of all common names
            //Prepopulates with normal set
            ddlNormalGroupBy.CssClass = "UserInput";
            ddlNormalGroupBy.Attributes.Add("friendlyname", "ddlNormalGroupBy");
            ddlNormalGroupBy.Attributes.Add("style", "display:none");
            SetupGroupBy(TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Normal), ref ddlNormalGroupBy);
            paddingCell.Controls.Add(ddlNormalGroupBy);

            //Holds the drop downs for the column types of all common names
            //Prepopulates with detail set
            ddlDetailGroupBy.CssClass = "UserInput";
            ddlDetailGroupBy.Attributes.Add("friendlyname", "ddlDetailGroupBy");
            ddlDetailGroupBy.Attributes.Add("style", "display:none");
            SetupGroupBy(TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Detail), ref ddlDetailGroupBy);
            paddingCell.Controls.Add(ddlDetailGroupBy);

            //Holds the drop downs for the column types of all common names
            //Prepopulates with custom (none selected) set
            ddlCustomGroupBy.CssClass = "UserInput";
            ddlCustomGroupBy.Attributes.Add("friendlyname", "ddlCustomGroupBy");
            ddlCustomGroupBy.Attributes.Add("style", "display:none");
            SetupGroupBy(TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Custom), ref ddlCustomGroupBy);
            paddingCell.Controls.Add(ddlCustomGroupBy);

            paddingRow.Cells.Add(paddingCell);
            columnTable.Rows.Add(paddingRow);

            //Hidden text box holding the custom column settings
            paddingRow = new TableRow();
            paddingCell = new TableCell();
            // The hidden settings box is cleared on every render. Whatever it holds when written
            // out must be set after this line, for example by GetAllValues at the end.
            txtRealColumnSettings.Attributes.Add("style", "display: none");
            txtRealColumnSettings.CssClass = "UserInput";
            txtRealColumnSettings.Text = String.Empty;
            txtRealColumnSettings.Attributes.Add("friendlyname", "customcolumnsettings");
            paddingCell.Controls.Add(txtRealColumnSettings);
            paddingRow.Cells.Add(paddingCell);
            columnTable.Rows.Add(paddingRow);

            // tblColumns goes into the content cell after columnTable, so it renders below the
            // three selector rows. Its friendlyname is added a few lines later, still before
            // rendering.
            tblColumns.Attributes.Add("style", "border-spacing: 0");
            borderMeshCell2.Controls.Add(tblColumns);

            // The shared table is put into the panel only after all its rows exist. The panel is
            // not added to this control's Controls here; RenderControl below writes it directly.
            configLayout.Controls.Add(containingTable);

            tblColumns.Attributes.Add("friendlyname", "tblColumns");

            //Prepopulate the selected controls
            GetAllValues(CurrentConfiguration);
            // GetAllValues receives CurrentConfiguration only after every control is in place, so
            // any values it sets on them are included when the panel, and with it the whole table,
            // is written to writer.
            configLayout.RenderControl(writer);
        }
        #endregion Config Layout ==============================================================================================

        #endregion Private Render Methods =====================================================================================
    }
}
