/*
 * A reporting grid built on BaseGrid that lists user task records: user, action, duration,
 * assignment and completion dates, and workflow version. Column choices are kept as string options
 * through GetOption and SetOption, with a default of none. At runtime, CreateColumns binds six
 * Telerik columns to fixed data fields and then hands over to the base class. In design mode,
 * CreateDummyData instead builds a sample table through GridUtility.ManualGridCreate. That table
 * is keyed by display header names and filtered by the semicolon-separated VisibleColumns.
 */
using System;
using System.Collections;
using Telerik.Web.UI;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Grid;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UserPerformanceGrid
{
    /// <summary>
    /// User performance grid for ControlPack.Reporting
    /// </summary>
    [ControlTypeDefinitionAttribute("SourceCode.Forms.Controls.Web.ControlPack.Reporting.UserPerformanceGrid.Register.xml")]
    public class UserPerformanceGrid : BaseGrid
    {
        /// <summary>
        /// The "user" column
        /// </summary>
        public string UserColumn
        {
            // Reads the UserColumn option and returns none when it was never set; the setter
            // stores under the same key with the same default.
            get { return GetOption<string>("UserColumn", "none"); }
            set { SetOption("UserColumn", value, "none"); }
        }

        /// <summary>
        /// The "action" column
        /// </summary>
        public string ActionColumn
        {
            get { return GetOption<string>("ActionColumn", "none"); }
            set { SetOption("ActionColumn", value, "none"); }
        }

        /// <summary>
        /// The "date assigned" column
        /// </summary>
        public string DateAssignedColumn
        {
            get { return GetOption<string>("DateAssignedColumn", "none"); }
            set { SetOption("DateAssignedColumn", value, "none"); }
        }

        /// <summary>
        /// The "status" column
        /// </summary>
        public string StatusColumn
        {
            get { return GetOption<string>("StatusColumn", "none"); }
            set { SetOption("StatusColumn", value, "none"); }
        }

        /// <summary>
        /// The "date completed" column
        /// </summary>
        public string DateCompletedColumn
        {
            get { return GetOption<string>("DateCompletedColumn", "none"); }
            set { SetOption("DateCompletedColumn", value, "none"); }
        }

        /// <summary>
        /// The "duration" column
        /// </summary>
        public string DurationColumn
        {
            get { return GetOption<string>("DurationColumn", "none"); }
            set { SetOption("DurationColumn", value, "none"); }
        }

        /// <summary>
        /// The "version number" column
        /// </summary>
        public string VersionNumberColumn
        {
            // The option key here starts with a lower-case v, unlike the property name and the
            // other keys, so anything reading this option by key must use versionNumberColumn.
            get { return GetOption<string>("versionNumberColumn", "none"); }
            set { SetOption("versionNumberColumn", value, "none"); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPerformanceGrid"/> class
        /// </summary>
        public UserPerformanceGrid()
            : base()
        {
        }

        /// <summary>
        /// Creates the columns in the grid
        /// </summary>
        public override void CreateColumns()
        {
            // Each column binds to a fixed field of the bound data: DestinationUser, final_action,
            // StartDate, FinishDate, Duration and Version. Header text and tooltip come from the
            // localized ReportingCommon resources, and every header shares the same CSS class
            // list.
            GridBoundColumn userColumn = new GridBoundColumn();
            userColumn.DataField = "DestinationUser";
            // The CSS class string begins with a space and is repeated verbatim on every column,
            // so a change to header styling must be made in all six places.
            userColumn.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            userColumn.HeaderText = ControlPack.Common.Properties.ReportingCommon.User;
            userColumn.HeaderTooltip = ControlPack.Common.Properties.ReportingCommon.User;

            GridBoundColumn actionColumn = new GridBoundColumn();
            actionColumn.DataField = "final_action";
            actionColumn.HeaderText = ControlPack.Common.Properties.ReportingCommon.Action;
            actionColumn.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            actionColumn.HeaderTooltip = ControlPack.Common.Properties.ReportingCommon.Action;

            GridBoundColumn dateAssignedColumn = new GridBoundColumn();
            dateAssignedColumn.DataField = "StartDate";
            dateAssignedColumn.HeaderText = ControlPack.Common.Properties.ReportingCommon.DateAssigned;
            dateAssignedColumn.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            dateAssignedColumn.HeaderTooltip = ControlPack.Common.Properties.ReportingCommon.DateAssigned;

            GridBoundColumn dateCompletedColumn = new GridBoundColumn();
            dateCompletedColumn.DataField = "FinishDate";
            dateCompletedColumn.HeaderText = ControlPack.Common.Properties.ReportingCommon.DateCompleted;
            dateCompletedColumn.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            dateCompletedColumn.HeaderTooltip = ControlPack.Common.Properties.ReportingCommon.DateCompleted;

            GridBoundColumn durationColumn = new GridBoundColumn();
            durationColumn.DataField = "Duration";
            durationColumn.HeaderText = ControlPack.Common.Properties.ReportingCommon.DurationRow;
            durationColumn.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            durationColumn.HeaderTooltip = ControlPack.Common.Properties.ReportingCommon.DurationRow;

            GridBoundColumn versionNumberColumn = new GridBoundColumn();
            versionNumberColumn.DataField = "Version";
            versionNumberColumn.HeaderText = ControlPack.Common.Properties.ReportingCommon.WorkflowVersion;
            versionNumberColumn.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            versionNumberColumn.HeaderTooltip = ControlPack.Common.Properties.ReportingCommon.WorkflowVersion;

            // Columns are added in this order, not the order they were built: user, action,
            // duration, date assigned, date completed, version. This matches the header order used
            // by CreateDummyData.
            this.Grid.Columns.Add(userColumn);
            this.Grid.Columns.Add(actionColumn);
            this.Grid.Columns.Add(durationColumn);
            this.Grid.Columns.Add(dateAssignedColumn);
            this.Grid.Columns.Add(dateCompletedColumn);
            this.Grid.Columns.Add(versionNumberColumn);

            // Called last, so the base class sees Grid.Columns already holding the six columns.
            base.CreateColumns();
        }

        /// <summary>
        /// Called in design mode when the control needs to create dummy controls.
        /// </summary>
        /// <param name="styleDiv">The place holder for the dummy controls.</param>
        /// <param name="guidid">The control unique identifier.</param>
        public override void CreateDummyData(Control styleDiv, String guidid)
        {
            // The six header names double as the keys of each sample row Hashtable, so a header
            // and its row key must be spelled identically for the pairing to hold.
            string[] hColumns = new string[6];
            // The grid gets one sample row per page slot, so a pagingNumber of 10 gives ten
            // identical rows and 0 gives no rows. A negative value makes the array allocation
            // throw.
            Hashtable[] results = new Hashtable[pagingNumber];
            hColumns[0] = "User";
            hColumns[1] = "Action";
            hColumns[2] = "Duration";
            hColumns[3] = "Date Assigned";
            hColumns[4] = "Date Completed";
            hColumns[5] = "Workflow Version";

            for (int i = 0; i < results.Length; i++)
            {
                var item = new Hashtable();
                item["Workflow Version"] = "1";
                // Dates are relative to the server's current day and use the current culture's
                // short date pattern. If today is the 10th, the assignment date is the 8th and the
                // completion date is the 11th.
                item["Date Completed"] = DateTime.Today.AddDays(1).ToShortDateString();
                item["Date Assigned"] = DateTime.Today.AddDays(-2).ToShortDateString();
                item["Duration"] = "30:30";
                item["Action"] = "Approved";
                item["User"] = "User";

                results[i] = item;
            }

            // Splitting an empty string yields one empty entry rather than an empty array, which
            // is why the next test also checks the first entry.
            var visColumns = VisibleColumns.Split(';');
            var visColumnsHash = new Hashtable();

            // With nothing configured, three columns are shown by default and the control text is
            // set to a placeholder title.
            if (visColumns.Length == 0 || visColumns[0] == string.Empty)
            {
                visColumns = new string[3];
                visColumns[0] = "User";
                visColumns[1] = "Duration";
                visColumns[2] = "Date Assigned";
                Text = "UserPerformance Grid";
            }

            // Each visible name becomes a key. A repeated name, as in User;User, makes
            // Hashtable.Add throw, and a trailing semicolon adds an empty-string key.
            foreach (string visColumn in visColumns)
                visColumnsHash.Add(visColumn, "visible");

            // The three calls differ only in the sixth argument, which is true only in Edit state;
            // ReadOnly and any other state pass the same arguments.
            if (State == ControlState.ReadOnly)
                styleDiv.Controls.Add(UtilityTemplates.GridUtility.ManualGridCreate(
                   guidid,
                   hColumns,
                   results,
                   visColumnsHash,
                   usePaging,
                   false,
                   1,
                   false));
            else if (State == ControlState.Edit)
                styleDiv.Controls.Add(UtilityTemplates.GridUtility.ManualGridCreate(
                    guidid,
                    hColumns,
                    results,
                    visColumnsHash,
                    usePaging,
                    true,
                    1,
                    false));
            else
                styleDiv.Controls.Add(UtilityTemplates.GridUtility.ManualGridCreate(
                    guidid,
                    hColumns,
                    results,
                    visColumnsHash,
                    usePaging,
                    false,
                    1,
                    false));
        }
    }
}
