/*
 * Defines a grid of Name and Value columns built on BaseGrid, with ProcInstID, NameColumn and
 * ValueColumn options stored through GetOption and SetOption. CreateColumns adds the two bound
 * columns before base processing runs. CreateDummyData fills a preview grid with identical
 * placeholder rows whose keys match those column fields. The control state changes only one
 * argument passed to GridUtility.ManualGridCreate.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Grid;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.SmartObjects.Client;
using Telerik.Web.UI;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Client;
using SourceCode.HostClientAPI;
using System.Web;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Utilities;



namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.ProcessDataGrid
{
    /// <summary>
    /// States the ProcessDataGrid .
    /// </summary>
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.ProcessDataGrid.Register.xml")]

    public class ProcessDataGrid : BaseGrid
    {
        /// <summary>
        /// Gets or sets the process instance id.
        /// </summary>
        public string ProcInstID
        {

            get
            {
                // When the option has never been set, the getter returns the default test rather
                // than an empty string.
                return GetOption<string>("ProcInstID", "test");
            }

            set
            {
                SetOption("ProcInstID", value, "none");
            }


        }
        /// <summary>
        /// Gets or sets the name column.
        /// </summary>
        public string NameColumn
        {
            get
            {
                // The getter returns an empty string when the option is unset.
                return GetOption("NameColumn", string.Empty);
            }

            set
            {
                SetOption("NameColumn", value, "test");
            }
        }
        /// <summary>
        /// Gets or sets the value column.
        /// </summary>
        public string ValueColumn
        {
            get
            {
                return GetOption("ValueColumn", string.Empty);
            }

            set
            {
                SetOption("ValueColumn", value, "test");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessDataGrid"/> class.
        /// </summary>
        public ProcessDataGrid()
        {
            // The BaseGrid range option is turned off for every new instance.
            ShowRange = false;
        }

        /// <summary>
        /// Creates the grid columns.
        /// </summary>
        public override void CreateColumns()
        {

            // The DataField values Name and Value are the same keys that the placeholder rows in
            // CreateDummyData use.
            GridBoundColumn name = new GridBoundColumn();
            name.DataField = "Name";
            name.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell1 radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            name.HeaderText = ReportingCommon.Name;
            name.HeaderTooltip = ReportingCommon.Name;

            GridBoundColumn value = new GridBoundColumn();
            value.DataField = "Value";
            value.HeaderText = ReportingCommon.Value;
            value.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell1 radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            value.HeaderTooltip = ReportingCommon.Value;
            Grid.Columns.Add(name);
            Grid.Columns.Add(value);
            // Base processing runs after both columns have been added to Grid.Columns.
            base.CreateColumns();
        }

        /// <summary>
        /// Creates the dummy data for designer mode.
        /// </summary>
        /// <param name="styleDiv">The style div control.</param>
        /// <param name="guidid">The guidid.</param>
        public override void CreateDummyData(System.Web.UI.Control styleDiv, String guidid)
        {
            Hashtable hs;
            string[] columns = new string[2];
            // One placeholder row is made for each unit of pagingNumber, so a pagingNumber of 0
            // gives a preview with no rows.
            System.Collections.Hashtable[] hs1 = new System.Collections.Hashtable[pagingNumber];
            columns[0] = "Name";
            columns[1] = "Value";

            for (int i = 0; i < hs1.Length; i++)
            {
                var ht = new System.Collections.Hashtable();
                // Every placeholder row is identical, with Name Prop1 and Value 30:30:30.
                ht["Value"] = "30:30:30";
                ht["Name"] = "Prop1";
                hs1[i] = ht;
            }
            hs = new Hashtable();
            // hs holds the single entry (All) mapped to visible and is passed to ManualGridCreate
            // together with the column names.
            hs.Add("(All)", "visible");
            // Only the Design state passes true as the sixth argument; Active and every other
            // state make the same call with false.
            if (this.State == ControlState.Active)
            {
                styleDiv.Controls.Add(GridUtility.ManualGridCreate(guidid, columns, hs1, hs, usePaging, false, 1, false));
            }
            else if (this.State == ControlState.Design)
            {

                styleDiv.Controls.Add(GridUtility.ManualGridCreate(guidid, columns, hs1, hs, usePaging, true, 1, false));
            }
            else
            {

                styleDiv.Controls.Add(GridUtility.ManualGridCreate(guidid, columns, hs1, hs, usePaging, false, 1, false));
            }
        }
    }

}
