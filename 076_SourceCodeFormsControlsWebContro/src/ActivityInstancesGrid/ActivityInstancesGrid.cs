/*
 * Provides a reporting grid control that lists activity instances, built on BaseGrid, with each
 * configurable setting stored in the shared options store through GetOption and SetOption. The
 * column-mapping properties are plain string options whose default is "none". CreateColumns adds
 * ten Telerik bound columns to Grid in a fixed order, two of them hidden, and then hands off to
 * the base implementation. CreateDummyData builds a placeholder grid of identical sample rows and
 * adds it to a container the caller supplies. It shows only the columns named in VisibleColumns
 * and passes a different flag to GridUtility.ManualGridCreate when the control is in the Error
 * state.
 */
using System;
using System.Collections;
using Telerik.Web.UI;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Exceptions;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.ActivityDefinitionsGrid;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Grid;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.ActivityInstancesGrid
{
    /// <summary>
    /// The two attributes name an embedded registration XML and a stylesheet by full resource path,
    /// so renaming or moving either resource means updating these strings as well.
    /// </summary>
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.ActivityInstancesGrid.Register.xml")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.ActivityInstancesGrid.Resources.Style.ActivityInstancesGrid.css")]
    public class ActivityInstancesGrid : BaseGrid
    {
        #region Properties

        /// <summary>
        /// The getter and setter must use the same key and the same default, because the key string
        /// is how the value is found in the options store and the default is passed on both reads
        /// and writes.
        /// </summary>
        [Attributes.ControlProperty("showSystemValues"),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.CheckBox),
        DefaultValue(false)]
        public bool ShowSystemValues
        {
            get { return GetOption<bool>("showSystemValues", false); }
            set { SetOption("showSystemValues", value, false); }
        }

        /// <summary>
        /// Unlike its neighbours, this setting is declared with ControlOption rather than
        /// ControlProperty and uses the SOBrowser editor, and its default is an empty string rather
        /// than "none".
        /// </summary>
        [Attributes.ControlOption("activityDisplayName"),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.SOBrowser),
        DefaultValue("")]
        public string ActivityDisplayName
        {
            get { return GetOption<string>("activityDisplayName", ""); }
            set { SetOption("activityDisplayName", value, ""); }
        }

        /// <summary>
        /// Each column-mapping property below follows one pattern: a string option keyed by the
        /// text given in its attribute, defaulting to "none", and edited through a drop-down.
        /// </summary>
        [Attributes.ControlProperty("ActivityNameColumn", ConfigurationType.ColumnPropety),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.DropDown),
        DefaultValue("none")]
        public string ActivityNameColumn
        {
            get { return GetOption<string>("ActivityNameColumn", "none"); }
            set { SetOption("ActivityNameColumn", value, "none"); }
        }

        [Attributes.ControlProperty("PriorityColumn", ConfigurationType.ColumnPropety),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.DropDown),
        DefaultValue("none")]
        public string PriorityColumn
        {
            get { return GetOption<string>("PriorityColumn", "none"); }
            set { SetOption("PriorityColumn", value, "none"); }
        }

        [Attributes.ControlProperty("DateAssignedColumn", ConfigurationType.ColumnPropety),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.DropDown),
        DefaultValue("none")]
        public string DateAssignedColumn
        {
            get { return GetOption<string>("DateAssignedColumn", "none"); }
            set { SetOption("DateAssignedColumn", value, "none"); }
        }

        [Attributes.ControlProperty("StatusColumn", ConfigurationType.ColumnPropety),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.DropDown),
        DefaultValue("none")]
        public string StatusColumn
        {
            get { return GetOption<string>("StatusColumn", "none"); }
            set { SetOption("StatusColumn", value, "none"); }
        }

        [Attributes.ControlProperty("DateCompletedColumn", ConfigurationType.ColumnPropety),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.DropDown),
        DefaultValue("none")]
        public string DateCompletedColumn
        {
            get { return GetOption<string>("DateCompletedColumn", "none"); }
            set { SetOption("DateCompletedColumn", value, "none"); }
        }

        [Attributes.ControlProperty("DurationColumn", ConfigurationType.ColumnPropety),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.DropDown),
        DefaultValue("none")]
        public string DurationColumn
        {
            get { return GetOption<string>("DurationColumn", "none"); }
            set { SetOption("DurationColumn", value, "none"); }
        }

        /// <summary>
        /// This key and the next one start with a lowercase letter while the earlier column keys do
        /// not, so keep the key text exactly as written or previously stored values will no longer
        /// be found.
        /// </summary>
        [Attributes.ControlProperty("workflowNameColumn", ConfigurationType.ColumnPropety),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.DropDown),
        DefaultValue("none")]
        public string WorkflowNameColumn
        {
            get { return GetOption<string>("workflowNameColumn", "none"); }
            set { SetOption("workflowNameColumn", value, "none"); }
        }

        [Attributes.ControlProperty("versionNumberColumn", ConfigurationType.ColumnPropety),
        Attributes.OptionsProperty("Options"),
        Attributes.EnhancedPropertyEditor(SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes.EditorTemplates.DropDown),
        DefaultValue("none")]
        public string VersionNumberColumn
        {
            get { return GetOption<string>("versionNumberColumn", "none"); }
            set { SetOption("versionNumberColumn", value, "none"); }
        }

        #endregion

        /// <summary>
        /// Create Grid Columns
        /// </summary>
        public override void CreateColumns()
        {
            // The visible column showing the activity binds to the ActivityDisplayName field, and
            // its header and tooltip both come from the ReportingCommon resource strings.
            GridBoundColumn actName = new GridBoundColumn();
            actName.DataField = "ActivityDisplayName";
            // Every column repeats this same header CSS class string, leading space included, so a
            // change to header styling must be made in each copy.
            actName.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            actName.HeaderText = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.ActivityName;
            actName.HeaderTooltip = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.ActivityName;

            GridBoundColumn duration = new GridBoundColumn();
            duration.DataField = "Duration";
            // The "{0:f1}" format renders a numeric duration with one decimal place, so 12.46
            // shows as "12.5"; a non-numeric value would be formatted as-is.
            duration.DataFormatString = "{0:f1}";
            duration.HeaderText = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.DurationRow;
            duration.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            duration.HeaderTooltip = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.DurationRow;

            GridBoundColumn dateAssigned = new GridBoundColumn();
            // Date Assigned is bound to the StartDate field, so the header label and the data
            // field name differ here.
            dateAssigned.DataField = "StartDate";
            dateAssigned.HeaderText = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.DateAssigned;
            dateAssigned.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            dateAssigned.HeaderTooltip = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.DateAssigned;

            GridBoundColumn dateCompleted = new GridBoundColumn();
            // Date Completed is bound to the FinishDate field.
            dateCompleted.DataField = "FinishDate";
            dateCompleted.HeaderText = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.DateCompleted;
            dateCompleted.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            dateCompleted.HeaderTooltip = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.DateCompleted;

            GridBoundColumn priority = new GridBoundColumn();
            priority.DataField = "Priority";
            priority.HeaderText = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.Priority;
            priority.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            priority.HeaderTooltip = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.Priority;

            GridBoundColumn status = new GridBoundColumn();
            status.DataField = "Status";
            status.HeaderText = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.Status;
            status.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            status.HeaderTooltip = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.Status;

            GridBoundColumn workflowName = new GridBoundColumn();
            // The workflow name column reads the ProcName field.
            workflowName.DataField = "ProcName";
            workflowName.HeaderText = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.WorkflowName;
            workflowName.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            workflowName.HeaderTooltip = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.WorkflowName;

            GridBoundColumn workflowVersion = new GridBoundColumn();
            workflowVersion.DataField = "Version";
            workflowVersion.HeaderText = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.WorkflowVersion;
            workflowVersion.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            workflowVersion.HeaderTooltip = (string)SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon.WorkflowVersion;

            // This column and the next bind ActInstID and ActivityName but have Visible set to
            // false, so the values are in the grid without being shown. Their headers are literal
            // text rather than resource strings, and they get no tooltip.
            GridBoundColumn workflowInstanceID = new GridBoundColumn();
            workflowInstanceID.DataField = "ActInstID";
            workflowInstanceID.HeaderText = "ActInstID";
            workflowInstanceID.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            workflowInstanceID.Visible = false;

            GridBoundColumn activityName = new GridBoundColumn();
            activityName.DataField = "ActivityName";
            activityName.HeaderText = "ActivityName";
            activityName.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            activityName.Visible = false;

            // The order of these Add calls is the left-to-right column order. The base
            // CreateColumns runs only after all ten columns are in Grid.Columns, so anything it
            // adds or changes sees them already present.
            Grid.Columns.Add(actName);
            Grid.Columns.Add(duration);
            Grid.Columns.Add(dateAssigned);
            Grid.Columns.Add(dateCompleted);
            Grid.Columns.Add(priority);
            Grid.Columns.Add(status);
            Grid.Columns.Add(workflowName);
            Grid.Columns.Add(workflowVersion);
            Grid.Columns.Add(workflowInstanceID);
            Grid.Columns.Add(activityName);
            base.CreateColumns();
        }

        /// <summary>
        /// Create dummy data for the grid
        /// </summary>
        public override void CreateDummyData(Control StyleDiv, string guidid)
        {
            // These eight entries are display headers, not DataField names, and each must match a
            // key in the sample rows and in the visible-column table for the cell to line up.
            string[] DummyColumns = new string[8];
            // One sample row is made for each of pagingNumber. A value of zero gives an empty
            // array and a grid with no rows, while a negative value makes the array allocation
            // throw.
            Hashtable[] data = new Hashtable[pagingNumber];

            DummyColumns[0] = "Activity Name";
            DummyColumns[1] = "Duration";
            DummyColumns[2] = "Date Assigned";
            DummyColumns[3] = "Date Completed";
            DummyColumns[4] = "Priority";
            DummyColumns[5] = "Status";
            DummyColumns[6] = "Workflow Name";
            DummyColumns[7] = "Workflow Version";

            for (int i = 0; i < data.Length; i++)
            {
                // All rows are identical. The dates are relative to today, with assigned two days
                // ago and completed tomorrow, written as short dates in the current culture.
                // Duration is the text "02:30:30", not a number.
                data[i] = new Hashtable { { "Activity Name", "Activity" }, { "Duration", "02:30:30" }, { "Date Assigned", DateTime.Today.AddDays(-2).ToShortDateString() }, { "Date Completed", DateTime.Today.AddDays(1).ToShortDateString() }, { "Priority", "Medium" }, { "Status", "Complete" }, { "Workflow Name", "Workflow1" }, { "Workflow Version", "1" } };
            }

            // VisibleColumns is split on ';', so "Activity Name;Status" gives two entries. Each
            // name must match a DummyColumns header exactly to appear.
            var visCol = VisibleColumns.Split(';');

            System.Collections.Hashtable visColumns = new System.Collections.Hashtable();

            // Split never returns an empty array; an empty VisibleColumns yields one empty string,
            // which the index-0 check catches.
            if (visCol.Length == 0 || visCol[0] == string.Empty)
            {
                // When nothing is configured, the grid falls back to the first three sample
                // columns. This is also the only path that sets Text.
                visCol = new string[3];
                visCol[0] = "Activity Name";
                visCol[1] = "Duration";
                visCol[2] = "Date Assigned";
                this.Text = "Activity Instances Grid";
            }

            foreach (var item in visCol)
            {
                // Hashtable.Add throws ArgumentException on a duplicate key. "Status;Status" would
                // throw here, and so would "A;;", which splits into "A" and two empty strings.
                visColumns.Add(item, "visible");
            }

            // The Design branch and the final else pass identical arguments. Only the Error branch
            // differs, passing true as the sixth argument to ManualGridCreate.
            if (State == ControlState.Design)
            {
                StyleDiv.Controls.Add(GridUtility.ManualGridCreate(guidid, DummyColumns, data, visColumns, usePaging, false, 1, false));
            }
            else if (State == ControlState.Error)
            {
                // Error state: the same sample data, column list and paging setting are used, but
                // the sixth argument is true.
                StyleDiv.Controls.Add(GridUtility.ManualGridCreate(guidid, DummyColumns, data, visColumns, usePaging, true, 1, false));
            }
            else
            {
                StyleDiv.Controls.Add(GridUtility.ManualGridCreate(guidid, DummyColumns, data, visColumns, usePaging, false, 1, false));
            }
        }
    }
}
