/*
 * Renders a web part editor panel for choosing the worklist's date format, its column set, the
 * column to group by and, for the Custom set, which columns appear and under which friendly names.
 * CreateChildControls builds all controls once: a column set dropdown, four group-by dropdowns
 * that each list one predefined column set, and a table of checkbox and textbox rows for the
 * Custom set. SyncChanges loads the bound TaskListWebPartFactory's Configuration into those
 * controls through GetAllValues. ApplyChanges writes them back through SetAllValues and stores the
 * serialized configuration on the part. The column set dropdown's selected value decides which
 * group-by dropdown counts, and custom rows are matched to columns by name: through the underlined
 * label when loading and through the textbox ID when saving.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Workflow.TaskList.Tables.Columns;

namespace SourceCode.Workflow.TaskList.WebPart.Editors
{
    #region

    /// <summary>
    /// Provides an editor which enables the user to manage settings related to the layout of the worklist
    /// </summary>
    public class ColumnEditor : EditorPart
    {
        /// <summary>
        /// Its item values must be exactly "Small", "Normal", "Detail" and "Custom", because
        /// FindActiveGroupBy switches on them and GetAllValues selects by the layout enum's
        /// ToString().
        /// </summary>
        private DropDownList ddlColumnSet = new DropDownList();
        private DropDownList ddlDateFormat = new DropDownList();
        /// <summary>
        /// There is one group-by dropdown per column set, each filled from that set's columns; at
        /// most one is shown at a time, so the choice offered always matches the selected set.
        /// </summary>
        private DropDownList ddlSmallGroupBy = new DropDownList();
        private DropDownList ddlNormalGroupBy = new DropDownList();
        private DropDownList ddlDetailGroupBy = new DropDownList();
        private DropDownList ddlCustomGroupBy = new DropDownList();
        /// <summary>
        /// Holds the custom date formatting string; GetAllValues shows it only when the date format
        /// is "Custom".
        /// </summary>
        private TextBox txtDateFormatting = new TextBox();
        /// <summary>
        /// Hidden textbox rendered next to the custom columns table and emptied each time the
        /// controls are built.
        /// </summary>
        private TextBox txtRealColumnSettings = new TextBox();
        /// <summary>
        /// Gets one row per column of the Custom set from SetupColumnsList; both
        /// PopulateColumnsList and GetColumnsFromColumnList depend on the exact control layout of
        /// those rows.
        /// </summary>
        private Table tblColumns = new Table();
        private Literal CustomColumnsText = new Literal();

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public ColumnEditor() : base()
        {
            try
            {
                // Setting a fixed ID here gives the editor the same control ID on every request.
                ID = "ColumnEditor";

                //Friendly title, used by the editor component to identify itself to the user.
                Title = "Worklist Columns";
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem initializing ColumnEditor.", exc);

                // The error is logged and then rethrown, so a failed construction still reaches
                // the Web Parts framework.
                throw exc;                
            }
        }

        /// <summary>
        /// Create the child controls needed to by this editor.
        /// </summary>
        protected override void CreateChildControls()
        {
            try
            {
                Table tblMain = new Table();
                Controls.Add(tblMain);
                               
                // The item values are what CalculateDateFormatSetup receives on save and what the
                // date format enum's ToString() must equal on load. That is why the two spaced
                // items carry "DateOnly" and "TimeOnly" as values rather than their display text.
                ddlDateFormat.CssClass = "UserInput";
                ddlDateFormat.Items.Add("Normal");
                ddlDateFormat.Items.Add("Long");
                ddlDateFormat.Items.Add("Short");                
                ddlDateFormat.Items.Add(new ListItem("Date Only", "DateOnly"));
                ddlDateFormat.Items.Add(new ListItem("Time Only", "TimeOnly"));
                ddlDateFormat.Items.Add("Custom");
                // The selected value is passed to a client-side function on change, so the browser
                // can react before any postback.
                ddlDateFormat.Attributes.Add("onchange", "javascript:ChangedDateFormatDropDown(value);"); 
                txtDateFormatting.Attributes.Add("friendlyname", "txtDateFormatting");

                tblMain.Rows.Add( Utils.CreateStringValueRow("Date Format:") );
                tblMain.Rows.Add( Utils.CreateControlRow(ddlDateFormat) );
                tblMain.Rows.Add( Utils.CreateControlRow(txtDateFormatting) ); 

                ddlColumnSet.CssClass = "UserInput";
                ddlSmallGroupBy.CssClass = "UserInput";
                ddlNormalGroupBy.CssClass = "UserInput";
                ddlDetailGroupBy.CssClass = "UserInput";
                ddlCustomGroupBy.CssClass = "UserInput";

                tblMain.Rows.Add( Utils.CreateStringValueRow("Set of Columns:") );
                tblMain.Rows.Add( Utils.CreateControlRow (ddlColumnSet) );

                tblMain.Rows.Add( Utils.CreateStringValueRow("Group By:") );
                // All four group-by dropdowns share one cell, and each is hidden with an inline
                // style. GetAllValues later shows only the one that matches the column set.
                TableRow tr = new TableRow();
                TableCell tc = new TableCell();
                tc.Controls.Add(ddlSmallGroupBy);
                tc.Controls.Add(ddlNormalGroupBy);
                tc.Controls.Add(ddlDetailGroupBy);
                tc.Controls.Add(ddlCustomGroupBy);
                tr.Cells.Add(tc);
                tblMain.Rows.Add( tr );

                tblMain.Rows.Add( Utils.CreateStringValueRow("Custom Columns (choose 'Custom')") );
                tr = new TableRow();
                tc = new TableCell();                
                // The custom columns table gets a fixed ID so it renders with the same ID on every
                // request.
                tblColumns.ID = "UniqueTblColumns";
                tc.Controls.Add(tblColumns);
                // The rows must exist before GetAllValues or SetAllValues run, since both only
                // walk rows that are already in the table.
                SetupColumnsList();
                tc.Controls.Add(txtRealColumnSettings);
                tr.Cells.Add(tc);
                tblMain.Rows.Add( tr );
                // Hidden with an inline style, so the box is still rendered and posted with the
                // form but not shown.
                txtRealColumnSettings.Attributes.Add("style", "display: none");
                txtRealColumnSettings.Text = string.Empty;

                txtDateFormatting.CssClass = "UserInput";
                txtRealColumnSettings.CssClass = "UserInput";

                // These items are added after the dropdown is placed in the table; their values
                // equal their text, which the case labels in FindActiveGroupBy rely on.
                this.ddlColumnSet.Items.Add("Small");
                this.ddlColumnSet.Items.Add("Normal");
                this.ddlColumnSet.Items.Add("Detail");
                this.ddlColumnSet.Items.Add("Custom");                

                this.tblColumns.CellPadding = 3;

                // Passes the newly selected set to a client-side function, so the visible group-by
                // dropdown and the custom table can change without a postback.
                ddlColumnSet.Attributes.Add("onchange", "javascript:ChangedColumnSetDropDown(value);");                
         
                tblColumns.Attributes.Add("friendlyname", "tblColumns");
                txtRealColumnSettings.Attributes.Add("friendlyname", "customcolumnsettings");

                ddlSmallGroupBy.Attributes.Add("friendlyname", "ddlSmallGroupBy");
                ddlSmallGroupBy.Attributes.Add("style", "display:none");
                // Each call fills one dropdown from the predefined column set of the same name;
                // the Custom dropdown lists every column in the Custom set, whatever the user
                // later ticks.
                SetupGroupBy(TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Small), ref ddlSmallGroupBy);
                ddlNormalGroupBy.Attributes.Add("friendlyname", "ddlNormalGroupBy");
                ddlNormalGroupBy.Attributes.Add("style", "display:none");
                SetupGroupBy(TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Normal), ref ddlNormalGroupBy);
                ddlDetailGroupBy.Attributes.Add("friendlyname", "ddlDetailGroupBy");
                ddlDetailGroupBy.Attributes.Add("style", "display:none");
                SetupGroupBy(TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Detail), ref ddlDetailGroupBy);
                ddlCustomGroupBy.Attributes.Add("friendlyname", "ddlCustomGroupBy");
                ddlCustomGroupBy.Attributes.Add("style", "display:none");
                SetupGroupBy(TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Custom), ref ddlCustomGroupBy);
                
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem creating child controls in ColumnEditor.", exc);
                throw exc;
            }
        }

        /// <summary>
        /// Applies the values set by the user to the bound worklist part.
        /// </summary>
        /// <returns>true if the values could be applied, false otherwise</returns>
        public override bool ApplyChanges()
        {
            // Any exception is logged and rethrown rather than turned into a false return.
            try
            {
                //Need to do this first, to ensure rendering of child controls.
                EnsureChildControls();

                //Get a reference to the actual worklist part being edited.
                TaskListWebPartFactory currentPart = (TaskListWebPartFactory)this.WebPartToEdit.WebBrowsableObject;                

                //Update the part with the changes
                if (currentPart != null)
                {
                    // Copies the control values into currentPart.Configuration; currentPart is
                    // passed by ref, but the method only changes the configuration it refers to.
                    SetAllValues(ref currentPart);
                    // The serialized string must be refreshed after SetAllValues, otherwise the
                    // part would keep the previous configuration text.
                    currentPart.SerializedConfiguration = currentPart.Configuration.Serialize();
                }
                else
                {
                    General.EventLogFactory.WriteMessage("Didn't apply changes to ColumnEditor.",
                        "Changes to the ColumnEditor were not applied.");
                    // False tells the Web Parts framework that the edit was not applied, for
                    // example when the part has no browsable object.
                    return false;
                }

                return true;
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem synchronizing changes in ColumnEditor.", exc);
                
                throw exc;
            }
        }

        /// <summary>
        /// Synchronize the bound part's property values with those in this editor.
        /// </summary>
        public override void SyncChanges()
        {
            try
            {
                //Need to do this first, to ensure rendering of child controls.
                EnsureChildControls();

                //Get a reference to the actual worklist part being edited.
                TaskListWebPartFactory currentPart = (TaskListWebPartFactory)this.WebPartToEdit.WebBrowsableObject;

                //Update the part with the changes
                if (currentPart != null)
                {
                    // Fills the controls from the stored configuration, including which group-by
                    // dropdown and which custom table rows are visible.
                    GetAllValues(ref currentPart);
                }
                else
                {
                    // No exception is raised here; the editor keeps whatever values its controls
                    // already hold.
                    General.EventLogFactory.WriteMessage("Didn't synchronize changes to ColumnEditor.",
                        "Values were not synchronized with the ColumnEditor.");
                }
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem synchronizing changes in ColumnEditor.", exc);

                throw exc;
            }
        }

        /// <summary>
        /// Sets the values from this editor into the web part.
        /// </summary>
        /// <param name="pCurrentPart"></param>
        private void SetAllValues(ref TaskListWebPartFactory pCurrentPart)
        {
            try
            {
                // Chosen from the column set dropdown's selected value, so the group-by saved is
                // the one shown for that set.
                DropDownList activeGroupBy = FindActiveGroupBy();

                // The "None" entry that SetupGroupBy adds has an empty value; choosing it stores
                // null, meaning no grouping.
                if (!activeGroupBy.SelectedItem.Value.Equals(String.Empty))
                {
                    pCurrentPart.Configuration.GroupBy = activeGroupBy.SelectedItem.Value;
                }
                else
                {
                    // GetAllValues turns a null GroupBy back into the "None" selection.
                    pCurrentPart.Configuration.GroupBy = null;
                }

                pCurrentPart.Configuration.ColumnLayout = TaskListConfigurationProperties.CalculateColumnSetup(
                    this.ddlColumnSet.SelectedItem.Value);
                // Columns is replaced with a freshly retrieved predefined set, so any earlier
                // customisation is dropped for the non-Custom sets. For Custom, this list is the
                // one the next step edits.
                pCurrentPart.Configuration.Columns = TaskListConfigurationProperties.RetrieveColumnSet(
                        pCurrentPart.Configuration.ColumnLayout);

                pCurrentPart.Configuration.DateFormat = TaskListConfigurationProperties.CalculateDateFormatSetup(
                    this.ddlDateFormat.SelectedItem.Value);

                // The formatting string is saved whatever date format is chosen, not only for
                // "Custom".
                pCurrentPart.Configuration.DateFormattingString = this.txtDateFormatting.Text;

                if (pCurrentPart.Configuration.ColumnLayout.Equals(TaskListConfigurationProperties.ColumnSetup.Custom))
                {
                    // This must run after Columns is assigned. It sets Visible and FriendlyName on
                    // those column objects from the checkbox and textbox rows; columns with no
                    // matching row keep their retrieved values.
                    GetColumnsFromColumnList(pCurrentPart.Configuration.Columns);
                }
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem setting the values to save in ColumnEditor.", exc);
                
                throw exc;                
            }
        }

        /// <summary>
        /// Loads the values from the web part into this editor.
        /// </summary>
        /// <param name="pCurrentPart"></param>
        private void GetAllValues(ref TaskListWebPartFactory pCurrentPart)
        {            
            try
            {
                // Selecting by ToString() only works when the enum names match the dropdown item
                // values exactly.
                this.ddlColumnSet.SelectedValue = pCurrentPart.Configuration.ColumnLayout.ToString();
                this.ddlDateFormat.SelectedValue = pCurrentPart.Configuration.DateFormat.ToString();                
                this.txtDateFormatting.Text = pCurrentPart.Configuration.DateFormattingString;

                // Shows the formatting textbox only for the "Custom" date format and hides it for
                // every other format.
                if (this.ddlDateFormat.SelectedValue.Equals("Custom"))
                {
                    txtDateFormatting.Style.Add("display", "block");
                }
                else
                {
                    txtDateFormatting.Style.Add("display", "none");
                }

                // In Custom layout the checkbox table is shown. If no columns are saved yet, the
                // table is seeded from the Normal set so it starts with a sensible selection.
                if (pCurrentPart.Configuration.ColumnLayout.Equals(TaskListConfigurationProperties.ColumnSetup.Custom))
                {
                    tblColumns.Attributes.Add("style", "display:block");                

                    if (pCurrentPart.Configuration.Columns == null || pCurrentPart.Configuration.Columns.Count == 0)
                    {
                        PopulateColumnsList(
                            TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Normal));
                    }
                    else
                    {
                        PopulateColumnsList(
                            pCurrentPart.Configuration.Columns);
                    }
                }
                else
                {
                    // For predefined layouts the table is still filled, from that layout's own
                    // set, and then hidden; switching to Custom on the client then starts from the
                    // current layout's columns.
                    PopulateColumnsList(
                        TaskListConfigurationProperties.RetrieveColumnSet(pCurrentPart.Configuration.ColumnLayout));
                
                    tblColumns.Attributes.Add("style", "display:none");
                }

                //Hide everything first
                this.ddlSmallGroupBy.Attributes["style"] = "display:none";
                // All four dropdowns are reset before one is shown, so a dropdown left visible
                // from an earlier sync does not stay visible.
                this.ddlNormalGroupBy.Attributes["style"] = "display:none";
                this.ddlDetailGroupBy.Attributes["style"] = "display:none";
                this.ddlCustomGroupBy.Attributes["style"] = "display:none";

                // Follows the ddlColumnSet selection made at the start of this method, so it must
                // come after that assignment.
                DropDownList activeGroupBy = FindActiveGroupBy();
                activeGroupBy.Attributes["style"] = "display:block";

                // Both the null case and an unknown saved column fall back to "None". Setting
                // SelectedValue to a value that is not in the list would throw, which the
                // FindByValue check avoids.
                if (pCurrentPart.Configuration.GroupBy == null)
                {
                    activeGroupBy.SelectedValue = "";
                }
                else
                {
                    if (activeGroupBy.Items.FindByValue(pCurrentPart.Configuration.GroupBy) == null)
                    {
                        activeGroupBy.SelectedValue = string.Empty;
                    }
                    else
                    {
                        activeGroupBy.SelectedValue = pCurrentPart.Configuration.GroupBy;
                    }
                }
                    
            }
            catch (Exception exc)
            {
                General.EventLogFactory.WriteError("Problem getting the values to load in ColumnEditor.", exc);
                
                throw exc;                
            }
        }

        /// <summary>
        /// Determines which group by is displayed
        /// </summary>
        /// <returns></returns>
        private DropDownList FindActiveGroupBy()
        {
            // Compares the item value with ordinal, case-sensitive string matching.
            switch (this.ddlColumnSet.SelectedItem.Value)
        {
            case "Small":
                return this.ddlSmallGroupBy;

            case "Normal":
                return this.ddlNormalGroupBy;

            case "Detail":
                return this.ddlDetailGroupBy;

            case "Custom":
                return this.ddlCustomGroupBy;
            }

            // Reached only for a value outside the four listed; callers use the result without a
            // null check.
            return null;
        }

        /// <summary>
        /// Populates the group by drop down.
        /// </summary>
        /// <param name="pColumnSet">Columns to group by</param>
        /// <param name="pGroupBy">Targeted group by</param>
        private void SetupGroupBy(List<ColumnInformation> pColumnSet, ref DropDownList pGroupBy)
        {
            // Clearing first keeps items from being duplicated if this runs more than once for the
            // same dropdown.
            pGroupBy.Items.Clear();
            // The empty value marks "no grouping" and must stay first so it is the default
            // selection.
            pGroupBy.Items.Add(new ListItem("None", String.Empty));

            foreach (ColumnInformation column in pColumnSet)
            {
                // The value is always the column Name and only the text changes. For example, Name
                // "Status" with FriendlyName "State" shows "State (Status)", while an empty
                // FriendlyName shows just "Status".
                if (column.FriendlyName.Equals(String.Empty))
                    pGroupBy.Items.Add(new ListItem(column.Name, column.Name));
                else
                    pGroupBy.Items.Add(new ListItem(column.FriendlyName + " (" + column.Name + ")", column.Name));
            }
        }

        /// <summary>
        /// Setups the columns list.
        /// 
        /// Currently we just use the available columns from this object's functions.
        /// </summary>
        private void SetupColumnsList()
        {
            // Builds one row per column of the Custom set. Each row has a single cell holding, in
            // order: checkbox, space, underlined name label, line break, friendly-name textbox and
            // line break.
            foreach (ColumnInformation column in TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Custom))
            {                                                                
                TableRow tr = new TableRow();
                TableCell tc = new TableCell();
                CheckBox chkCustomColumn = new CheckBox();
                chkCustomColumn.Text = "";
                chkCustomColumn.Attributes.Add("onclick", "javascript:CopyColumnTable();");
                // The ID prefixes "chk" and "txt" plus the column name keep IDs unique per column.
                // GetColumnsFromColumnList recovers the name from the textbox ID.
                chkCustomColumn.ID = "chk" + column.Name;
                tc.Controls.Add(chkCustomColumn);

                Literal l = new Literal();
                l.Text = "&nbsp;";

                tc.Controls.Add(l);

                Label lbl = new Label();
                // The underline is what PopulateColumnsList uses to find the label holding the
                // column name among the cell's controls.
                lbl.Font.Underline = true;
                lbl.Text = column.Name;
                tc.Controls.Add(lbl);

                l = new Literal();
                l.Text = "<br />";

                tc.Controls.Add(l);

                TextBox txtCustomFriendly = new TextBox();
                txtCustomFriendly.ID = "txt" + column.Name;
                txtCustomFriendly.Text = column.FriendlyName;
                txtCustomFriendly.CssClass = "UserInput";
                // Both the checkbox click and the keystrokes in this box call the same client
                // function, so the client copy runs after every change.
                txtCustomFriendly.Attributes.Add("onkeyup", "javascript:CopyColumnTable();");
                tc.Controls.Add(txtCustomFriendly);

                l = new Literal();
                l.Text = "<br />";

                tc.Controls.Add(l);

                tr.Cells.Add(tc);
                tblColumns.Rows.Add(tr);
            }
        }

        /// <summary>
        /// Populates the column list control with the supplied columns.
        /// </summary>
        /// <param name="pColumns">Columns to display</param>
        private void PopulateColumnsList(List<ColumnInformation> pColumns)
        {
            // Every row is expected to hold an underlined Label in its first cell; a row without
            // one makes this method throw.
            foreach (TableRow tr in tblColumns.Rows)
            {
                bool foundLabel = false;
                string itemName = String.Empty;

                foreach (Control c in tr.Cells[0].Controls)
                {
                    // Compares full runtime type names, so only exact Label instances match, not
                    // subclasses.
                    if (c.GetType().ToString().Equals("System.Web.UI.WebControls.Label"))
                    {
                        if (((Label)c).Font.Underline == true)
                        {
                            itemName = ((Label)c).Text;
                            foundLabel = true;
                            break;
                        }
                    }
                }

                if (foundLabel)
                {
                    ColumnInformation matchingColumn = null;

                    //Match the names to set the values from
                    foreach (ColumnInformation column in pColumns)
                    {
                        // Matching here is by exact, case-sensitive name, while
                        // GetColumnsFromColumnList matches case-insensitively. Rows for columns
                        // missing from pColumns keep their current checkbox and text.
                        if (column.Name.Equals(itemName))
                        {
                            matchingColumn = column;
                            break;
                        }
                    }

                    if (matchingColumn != null)
                    {
                        foreach (Control c in tr.Cells[0].Controls)
                        {
                            // The checkbox takes the column's visibility and the textbox its
                            // friendly name; the Literal and Label controls in the cell are
                            // skipped.
                            switch (c.GetType().ToString())
                            {
                                case "System.Web.UI.WebControls.CheckBox":
                                    ((CheckBox)c).Checked = matchingColumn.Visible;
                                    break;

                                case "System.Web.UI.WebControls.TextBox":
                                    ((TextBox)c).Text = matchingColumn.FriendlyName;
                                    break;
                            }
                        }
                    }
                }
                else
                    throw new Exception("Problem setting values in the custom columns. One or more expected components was not present.");
            }

            // Registers a startup call to CopyColumnTable once per page for this editor instance,
            // keyed by its UniqueID, so the client copy starts in line with the values just
            // loaded.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), this.UniqueID + ";", "CopyColumnTable();", true);
        }

        /// <summary>
        /// Copies the values from the supplied column to the one in the editor for changing.
        /// </summary>
        /// <param name="pColumns">Columns to copy</param>
        private void GetColumnsFromColumnList(List<ColumnInformation> pColumns)
        {            
            // For every column all rows are scanned, so the work grows with columns times rows; a
            // column with no matching row is left unchanged.
            foreach (ColumnInformation column in pColumns)
            {
                foreach (object tableob in tblColumns.Controls)
                {
                    TableRow tr = tableob as TableRow;

                    if (tr != null)
                    {
                        CheckBox chk = null;

                        foreach (object o in tr.Cells[0].Controls)
                        {
                            // Only the first checkbox in the cell is kept. It precedes the textbox
                            // in the layout built by SetupColumnsList, so it is already set when
                            // the textbox is reached.
                            if(chk == null)
                                chk = o as CheckBox;

                            TextBox t = o as TextBox;

                            if (t != null && chk != null)
                            {
                                string strFriendly = t.Text;

                                if (t.ID.Contains("txt"))
                                {
                                    //This one is the friendly
                                    string[] columnName = t.ID.Split(new string[] {"txt"}, StringSplitOptions.RemoveEmptyEntries);

                                    // Splitting the ID on "txt" and dropping empty parts leaves
                                    // the column name first, for example "txtStatus" gives
                                    // "Status", which is then compared with column.Name ignoring
                                    // case.
                                    if (!string.IsNullOrEmpty(columnName[0]) && columnName[0].Equals(column.Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        column.Visible = chk.Checked;
                                        column.FriendlyName = strFriendly;
                                    }
                                }
                                else
                                {
                                    // Covers textboxes whose ID lacks the "txt" prefix by
                                    // comparing the whole ID with the column name.
                                    if (t.ID.Equals(column.Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        column.Visible = chk.Checked;
                                        column.FriendlyName = strFriendly;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion
}
