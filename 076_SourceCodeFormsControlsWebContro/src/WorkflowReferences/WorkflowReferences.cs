/*
 * Grid reporting control whose rows carry a display name, three value fields and a properties
 * field, with client-side expand and collapse turned on. CreateColumns adds a hidden expand
 * column, a name column and four hidden data columns, then calls the base. CreateDummyData builds
 * placeholder rows all named "Workflow", plus an expand-marker column when ExpandSMO is set, and
 * adds the grid from GridUtility.ManualGridCreate to the container. Options are stored and read
 * through GetOption and SetOption.
 */
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using Telerik.Web.UI;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Extensions;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Grid;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowReferences
{
    /// <summary>
    /// WorkflowReferences is a control that displays progress of a list of workflow instances.
    /// </summary>
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowReferences.Register.xml")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowReferences.Resources.Style.WorkflowReferences.css")]
    public class WorkflowReferences : BaseGrid
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether ExpandSMO.
        /// </summary>
        /// <value>
        /// true if expand SMO or false if not.
        /// </value>
        public bool ExpandSMO
        {
            // Read by CreateDummyData to decide whether the placeholder gets an expand column and
            // what its last ManualGridCreate argument is.
            get { return GetOption<bool>("ExpandSMO", false); }
            set { SetOption("ExpandSMO", value, false); }
        }

        /// <summary>
        /// Gets or sets the ProcInstID column.
        /// </summary>
        /// <value>
        /// The processInstanceID column.
        /// </value>
        public string ProcInstID
        {
            get { return GetOption<string>("ProcInstID", string.Empty); }
            set { SetOption("ProcInstID", value, "test"); }
        }

        /// <summary>
        /// Gets or sets the Reference column.
        /// </summary>
        /// <value>
        /// The reference column.
        /// </value>
        public string ReferenceColumn
        {
            get { return GetOption<string>("ReferenceColumn", string.Empty); }
            set { SetOption("ReferenceColumn", value, "test"); }
        }

        /// <summary>
        /// Gets or sets the Value1 column.
        /// </summary>
        /// <value>
        /// The value1 column.
        /// </value>
        public string Value1Column
        {
            get { return GetOption<string>("Value1Column", string.Empty); }
            set { SetOption("Value1Column", value, "test"); }
        }

        /// <summary>
        /// Gets or sets the Value2 column.
        /// </summary>
        /// <value>
        /// The value2 column.
        /// </value>
        public string Value2Column
        {
            get { return GetOption<string>("Value2Column", string.Empty); }
            set { SetOption("Value2Column", value, "test"); }
        }

        /// <summary>
        /// Gets or sets the Value3 column.
        /// </summary>
        /// <value>
        /// The value3 column.
        /// </value>
        public string Value3Column
        {
            get { return GetOption<string>("Value3Column", string.Empty); }
            set { SetOption("Value3Column", value, "test"); }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowReferences"/> class.
        /// </summary>
        public WorkflowReferences()
        {
            // Set in the constructor, so it already holds when CreateColumns or CreateDummyData
            // run.
            ShowRange = false;
        }

        /// <summary>
        /// Creates the columns.
        /// </summary>
        public override void CreateColumns()
        {
            // Hidden through Display = false rather than Visible = false, with an empty client
            // item template.
            GridTemplateColumn expandColumn = new GridTemplateColumn 
            {
                HeaderStyle = {CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text"},
                ClientItemTemplate = string.Empty,
                Display = false
            };

            // The only column without Display or Visible set to false, so each row shows
            // DisplayName under the localized Name header.
            GridBoundColumn workflowColumn = new GridBoundColumn
            {
                DataField = "DisplayName",
                HeaderStyle = {CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text"},
                HeaderText = ReportingCommon.Name,
                HeaderTooltip = ReportingCommon.Name
            };

            // Header is the localized Value text with the digit appended; the column is bound to
            // Value1 but not shown, and Value2 and Value3 follow the same pattern.
            GridBoundColumn value1Column = new GridBoundColumn
            {
                DataField = "Value1",
                HeaderText = ReportingCommon.Value + "1",
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                Visible = false
            };

            GridBoundColumn value2Column = new GridBoundColumn
            {
                DataField = "Value2",
                HeaderText = ReportingCommon.Value + "2",
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                Visible = false
            };

            GridBoundColumn value3Column = new GridBoundColumn
            {
                DataField = "Value3",
                HeaderText = ReportingCommon.Value + "3",
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                Visible = false
            };

            // Bound to Properties and hidden, so no header text or style is set.
            GridBoundColumn props = new GridBoundColumn 
            { DataField = "Properties",Visible = false};

            Grid.Columns.Add(expandColumn);
            Grid.Columns.Add(workflowColumn);
            Grid.Columns.Add(value1Column);
            Grid.Columns.Add(value2Column);
            Grid.Columns.Add(value3Column);
            Grid.Columns.Add(props);

            // Set before the base call, so the base runs with expand and collapse enabled and
            // column resizing off.
            Grid.ClientSettings.AllowExpandCollapse = true;
            Grid.ClientSettings.Resizing.AllowColumnResize = false;
            base.CreateColumns();
        }

        /// <summary>
        /// Creates the dummy data.
        /// </summary>
        /// <param name="styleDiv">The style div.</param>
        /// <param name="guidid">The guidid.</param>
        public override void CreateDummyData(Control styleDiv, string guidid)
        {
            string[] columns;

            Hashtable[] dt = new Hashtable[pagingNumber];
            // With ExpandSMO each placeholder row gets a leading " " column holding an expand
            // marker; otherwise rows have only a Name.
            if (ExpandSMO)
            {
                columns = new string[] { " ", "Name" };
                for (int counter = 0; counter < dt.Length; counter++)
                {
                    Hashtable ht = new Hashtable();
                    // The cell value is literal HTML markup, giving the placeholder a div with the
                    // rgExpand class.
                    ht[" "] = "<div class=\"rgExpand\"></div>";
                    ht["Name"] = "Workflow";
                    dt[counter] = ht;
                }
            }
            else
            {
                columns = new string[] { "Name" };
                for (int counter = 0; counter < dt.Length; counter++)
                {
                    Hashtable ht = new Hashtable();
                    ht["Name"] = "Workflow";
                    dt[counter] = ht;
                }
            }

            // A single "(All)" entry is passed in place of a list of visible column names.
            Hashtable visiblecolumns = new Hashtable { { "(All)", "visible" } };
            if (State == Shared.ControlState.DesignMode)
            {
                // Design mode passes ExpandSMO as the last argument.
                styleDiv.Controls.Add(GridUtility.ManualGridCreate(guidid, columns, dt, visiblecolumns, usePaging, false, 1, ExpandSMO));
            }
            else if (State == Shared.ControlState.Runtime)
            {
                // Runtime passes true as the sixth argument and false as the last, even when
                // ExpandSMO is set and the " " column exists.
                styleDiv.Controls.Add(GridUtility.ManualGridCreate(guidid, columns, dt, visiblecolumns, usePaging, true, 1, false));
            }
            else
            {
                // Any other state matches design mode.
                styleDiv.Controls.Add(GridUtility.ManualGridCreate(guidid, columns, dt, visiblecolumns, usePaging, false, 1, ExpandSMO));
            }
        }
    }
}
