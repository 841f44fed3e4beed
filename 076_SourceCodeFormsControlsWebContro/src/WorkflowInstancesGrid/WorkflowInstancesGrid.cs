/*
 * Builds a Telerik-column grid control that lists workflow instances. CreateColumns binds columns
 * to fields such as Folio, ProcOriginator, StartDate and Duration, adds a template column for a
 * view-flow link and two hidden ID columns, then hands over to the base grid. CreateDummyData does
 * not use those columns: it builds a placeholder table of identical sample rows keyed by display
 * names. It picks the sample columns to show from the semicolon-separated VisibleColumns option
 * and adds the grid returned by GridUtility.ManualGridCreate to the supplied container. The column
 * properties store their values as options, each falling back to "none".
 */
using System;
using System.Collections;
using System.Web.UI;

using Telerik.Web.UI;

using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Extensions;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using Resources = SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowInstancesGrid
{
    /// <summary>
    /// WorkflowInstancesGrid is a control that displays progress of a list of workflow instances.
    /// </summary>
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowInstancesGrid.Register.xml")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowInstancesGrid.Resources.Style.WorkflowInstancesGrid.css")]
    public class WorkflowInstancesGrid : Grid.BaseGrid
    {
        #region Properties

        /// <summary>
        /// Gets or sets the FolioColumn.
        /// </summary>
        /// <value>
        /// The FolioColumn.
        /// </value>
        public string FolioColumn
        {
            // Getter and setter use the same option key and the same "none" value, so an unset
            // option reads back as "none"; all eleven column properties in this region follow this
            // pattern.
            get { return GetOption<string>("FolioColumn", "none"); }
            set { SetOption("FolioColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the workflowOriginatorColumn.
        /// </summary>
        /// <value>
        /// The workflowOriginatorColumn.
        /// </value>
        public string WorkflowOriginatorColumn
        {
            // The option key starts with a lowercase letter, unlike the property name; keep the
            // string as it is, because the key alone decides which stored value is read and
            // written.
            get { return GetOption<string>("workflowOriginatorColumn", "none"); }
            set { SetOption("workflowOriginatorColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the StartDateColumn.
        /// </summary>
        /// <value>
        /// The StartDateColumn.
        /// </value>
        public string StartDateColumn
        {
            get { return GetOption<string>("StartDateColumn", "none"); }
            set { SetOption("StartDateColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the FinishDateColumn.
        /// </summary>
        /// <value>
        /// The FinishDateColumn.
        /// </value>
        public string FinishDateColumn
        {
            get { return GetOption<string>("FinishDateColumn", "none"); }
            set { SetOption("FinishDateColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the StatusColumn.
        /// </summary>
        /// <value>
        /// The StatusColumn.
        /// </value>
        public string StatusColumn
        {
            get { return GetOption<string>("StatusColumn", "none"); }
            set { SetOption("StatusColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the CurrentActivityColumn.
        /// </summary>
        /// <value>
        /// The CurrentActivityColumn.
        /// </value>
        public string CurrentActivityColumn
        {
            get { return GetOption<string>("CurrentActivityColumn", "none"); }
            set { SetOption("CurrentActivityColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the PriorityColumn.
        /// </summary>
        /// <value>
        /// The PriorityColumn.
        /// </value>
        public string PriorityColumn
        {
            get { return GetOption<string>("PriorityColumn", "none"); }
            set { SetOption("PriorityColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the DurationColumn.
        /// </summary>
        /// <value>
        /// The DurationColumn.
        /// </value>
        public string DurationColumn
        {
            get { return GetOption<string>("DurationColumn", "none"); }
            set { SetOption("DurationColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the workflowNameColumn.
        /// </summary>
        /// <value>
        /// The workflowNameColumn.
        /// </value>
        public string WorkflowNameColumn
        {
            // Lowercase-first key, as with workflowOriginatorColumn; it must match exactly.
            get { return GetOption<string>("workflowNameColumn", "none"); }
            set { SetOption("workflowNameColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the versionNumberColumn.
        /// </summary>
        /// <value>
        /// The versionNumberColumn.
        /// </value>
        public string VersionNumberColumn
        {
            // Lowercase-first key; renaming the property does not change it.
            get { return GetOption<string>("versionNumberColumn", "none"); }
            set { SetOption("versionNumberColumn", value, "none"); }
        }

        /// <summary>
        /// Gets or sets the ViewFlowColumn.
        /// </summary>
        /// <value>
        /// The ViewFlowColumn.
        /// </value>
        public string ViewFlowColumn
        {
            get { return GetOption<string>("ViewFlowColumn", "none"); }
            set { SetOption("ViewFlowColumn", value, "none"); }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowInstancesGrid"/> class.
        /// </summary>
        public WorkflowInstancesGrid()
        {
        }

        /// <summary>
        /// Creates the columns.
        /// </summary>
        public override void CreateColumns()
        {
            // Each visible column gets the same header CSS class list and uses its localized
            // resource text as both header and tooltip.
            GridBoundColumn folioColumn = new GridBoundColumn
            {
                DataField = "Folio",
                HeaderText = Resources.Folio,
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                HeaderTooltip = Resources.Folio
            };

            GridBoundColumn originatorColumn = new GridBoundColumn
            {
                DataField = "ProcOriginator",
                HeaderText = Resources.WorkflowOriginator,
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                HeaderTooltip = Resources.WorkflowOriginator
            };

            GridBoundColumn startDateColumn = new GridBoundColumn
            {
                DataField = "StartDate",
                HeaderText = Resources.StartDate,
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                HeaderTooltip = Resources.StartDate
            };

            GridBoundColumn finishDateColumn = new GridBoundColumn
            {
                DataField = "FinishDate",
                HeaderText = Resources.FinishDate,
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                HeaderTooltip = Resources.FinishDate
            };

            GridBoundColumn statusColumn = new GridBoundColumn
            {
                DataField = "Status",
                HeaderText = Resources.Status,
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                HeaderTooltip = Resources.Status
            };

            GridBoundColumn currentActivityColumn = new GridBoundColumn { DataField = "ActName", HeaderText = Resources.CurrentActivity, HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" }, HeaderTooltip = Resources.CurrentActivity };

            // The "{0:f1}" format shows a numeric duration with one decimal place, so 12.345 is
            // displayed as 12.3, using the current culture's decimal separator.
            GridBoundColumn durationColumn = new GridBoundColumn
            {
                DataField = "Duration",
                DataFormatString = "{0:f1}",
                HeaderText = Resources.DurationRow,
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                HeaderTooltip = Resources.DurationRow
            };

            GridBoundColumn priorityColumn = new GridBoundColumn
            {
                DataField = "Priority",
                HeaderText = Resources.Priority,
                HeaderStyle =
                                  {
                                       CssClass =
                                           " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text"
                                  },
                HeaderTooltip = Resources.Priority
            };

            GridBoundColumn workflowNameColumn = new GridBoundColumn
            {
                DataField = "ProcName",
                HeaderText = Resources.WorkflowName,
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                HeaderTooltip = Resources.WorkflowName
            };

            GridBoundColumn versionNumberColumn = new GridBoundColumn
            {
                DataField = "Version",
                HeaderText = Resources.Version,
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                HeaderTooltip = Resources.Version
            };

            // A template column has no DataField; its cell content comes from
            // viewFlowLinkTemplate, which receives both the inner grid's client ID and this
            // control's client ID.
            GridTemplateColumn viewFlowColumn = new GridTemplateColumn
            {
                HeaderText = Resources.ViewFlow,
                ItemTemplate = new UtilityTemplates.viewFlowLinkTemplate(Grid.ClientID, ClientID),
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
                HeaderTooltip = Resources.ViewFlow
            };

            // Bound but not shown, so each row still carries ProcID; the UniqueName lets other
            // code find the column by that name.
            GridBoundColumn procIDColumn = new GridBoundColumn
            {
                DataField = "ProcID",
                UniqueName = "ProcID",
                Visible = false,
                HeaderText = "ProcID",
                HeaderStyle = { CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text" },
            };

            // Hidden like ProcID and bound to ControlID; it has no header style because its header
            // is never shown.
            GridBoundColumn controlIDColumn = new GridBoundColumn
                {
                    DataField = "ControlID",
                    UniqueName = "ControlID",
                    Visible = false,
                    HeaderText = "ControlID"
                };

            // Add order sets display order, so Duration comes third even though it is declared
            // later; the dummy-data column array uses the same order.
            Grid.Columns.Add(folioColumn);
            Grid.Columns.Add(originatorColumn);
            Grid.Columns.Add(durationColumn);
            Grid.Columns.Add(startDateColumn);
            Grid.Columns.Add(finishDateColumn);
            Grid.Columns.Add(statusColumn);
            Grid.Columns.Add(priorityColumn);
            Grid.Columns.Add(workflowNameColumn);
            Grid.Columns.Add(versionNumberColumn);
            Grid.Columns.Add(viewFlowColumn);
            Grid.Columns.Add(procIDColumn);
            Grid.Columns.Add(controlIDColumn);

            // Called last, so whatever the base class does runs with all twelve columns already in
            // Grid.Columns.
            base.CreateColumns();
        }

        /// <summary>
        /// Creates the dummy data.
        /// </summary>
        /// <param name="styleDiv">The style div.</param>
        /// <param name="guidid">The unique part of each controls client Id.</param>
        public override void CreateDummyData(Control styleDiv, string guidid)
        {
            // These are display names, not the DataField names used by CreateColumns; each sample
            // row is keyed by them in the same order as the real columns.
            string[] columns = new string[] { "Folio", "Workflow Originator", "Duration", "Start Date", "Finish Date", "Status", "Priority", "Workflow Name", "Version", "View Flow" };

            // One sample row per page slot; a pagingNumber of zero gives an empty table, and every
            // row holds the same values.
            Hashtable[] dt = new Hashtable[pagingNumber];
            for (int counter = 0; counter < dt.Length; counter++)
            {
                Hashtable ht = new Hashtable();
                ht["View Flow"] = "View";
                ht["Version"] = "1";
                ht["Workflow Name"] = "Workflow1";
                ht["Priority"] = "Medium";
                ht["Status"] = "Active";
                // Both dates are tomorrow, formatted as a short date in the current culture.
                ht["Start Date"] = DateTime.Today.AddDays(1).ToShortDateString();
                ht["Finish Date"] = DateTime.Today.AddDays(1).ToShortDateString();
                ht["Duration"] = "30:30";
                ht["Workflow Originator"] = "User1";
                ht["Folio"] = "Workflow1";

                dt[counter] = ht;
            }

            // Split always returns at least one element, so an empty VisibleColumns yields a
            // single empty string rather than an empty array.
            string[] visibleColumnsArray = VisibleColumns.Split(new char[] { ';' });

            Hashtable visiblecolumns = new Hashtable();
            // An empty first entry switches to the three default columns and sets the title: both
            // "" and ";Folio" (giving "" and "Folio") end up showing Folio, Duration and Start
            // Date.
            if (visibleColumnsArray.Length != 0 && visibleColumnsArray[0] == string.Empty)
            {
                visibleColumnsArray = new string[] { "Folio", "Duration", "Start Date" };
                Text = "Workflow Instances Grid";
            }

            foreach (string item in visibleColumnsArray)
            {
                // Hashtable.Add throws on a repeated key, so "Folio;Folio" raises an
                // ArgumentException here; a trailing ';' just adds an empty key.
                visiblecolumns.Add(item, "visible");
            }

            // The three branches differ only in the sixth argument, which is true in Runtime and
            // false in design mode and any other state.
            if (State == Shared.ControlState.DesignMode)
            {
                styleDiv.Controls.Add(UtilityTemplates.GridUtility.ManualGridCreate(guidid, columns, dt, visiblecolumns, usePaging, false, 1 , false));
            }
            else if (State == Shared.ControlState.Runtime)
            {
                styleDiv.Controls.Add(UtilityTemplates.GridUtility.ManualGridCreate(guidid, columns, dt, visiblecolumns, usePaging, true , 1 , false));
            }
            else
            {
                styleDiv.Controls.Add(UtilityTemplates.GridUtility.ManualGridCreate(guidid, columns, dt, visiblecolumns, usePaging, false , 1 , false));
            }
        }
    }
}
