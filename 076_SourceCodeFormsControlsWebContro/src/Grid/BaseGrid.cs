/*
 * Builds a reporting grid control on a Telerik RadGrid, with a title and date-range header above
 * it. Every configurable property is kept as a named option through GetOption/SetOption, each with
 * its own default. CreateChildControls picks one of two paths by control state. In Development it
 * calls InitControl to build and configure the real grid, adds the header and grid to a style
 * wrapper, and registers the Telerik scripts on the page. In any other state it builds the same
 * header but hands the wrapper to the virtual CreateDummyData hook, so subclasses supply sample
 * content instead.
 */
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using System;
using System.Linq;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using System.Web.Configuration;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range;
using System.Web;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Grid
{
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Grid.JS.Grid.js")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Properties.ReportingCommon")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.DateRange.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Grid.Style.Grid.ControlPack.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ReportingComplex.ControlPack.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ReportingCombined_Images.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.DateRange.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Grid.Default.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Grid.css")]
    [ResourceDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Grid.ResourceDefinition.xml")]

    public class BaseGrid : ControlPackBase, IControl
    {
        #region Controlpack Properties;

        /// <summary>
        /// The inner text of this control
        /// </summary>
        public string Text
        {
            // The option key here is lowercase "text", unlike the other keys, which match their
            // property names except "versionNumber"; renaming a key changes which stored option is
            // read.
            get { return GetOption<string>("text", String.Empty); }
            set { SetOption<string>("text", value, String.Empty); }
        }

        public bool ShowTitle
        {
            get { return GetOption<bool>("ShowTitle", true); }
            set { SetOption<bool>("ShowTitle", value, true); }
        }

        public string InitialValue
        {
            get { return GetOption<string>("InitialValue", "none"); }
            set { SetOption<string>("InitialValue", value, "none"); }
        }

        public bool ShowRange
        {
            get { return GetOption<bool>("ShowRange", true); }
            set { SetOption<bool>("ShowRange", value, true); }
        }

        /// <summary>
        /// Each property below reads and writes its option with the same default on both sides, so
        /// an unset option and one set to its default read back the same value.
        /// </summary>
        public string FullProcName
        {
            get { return GetOption<string>("FullProcName", "(All)"); }
            set { SetOption<string>("FullProcName", value, "(All)"); }
        }

        public string VisibleColumns
        {
            get { return GetOption<string>("VisibleColumns", String.Empty); }
            set { SetOption<string>("VisibleColumns", value, String.Empty); }
        }

        public string FullProcNameDisp
        {
            get { return GetOption<string>("FullProcNameDisp", "(All)"); }
            set { SetOption<string>("FullProcNameDisp", value, "(All)"); }
        }

        public bool showCompleted
        {
            get { return GetOption<bool>("showCompleted", false); }
            set { SetOption<bool>("showCompleted", value, false); }
        }

        public string VersionNumber
        {
            // The default is the string "-1", not a number, and is returned when no version has
            // been set.
            get { return GetOption<string>("versionNumber", "-1"); }
            set { SetOption<string>("versionNumber", value, "-1"); }
        }

        public string AssociationSO
        {
            get { return GetOption<string>("AssociationSO", String.Empty); }
            set { SetOption<string>("AssociationSO", value, String.Empty); }
        }

        public string SmartObjectPrimaryKey
        {
            get { return GetOption<string>("SmartObjectPrimaryKey", String.Empty); }
            set { SetOption<string>("SmartObjectPrimaryKey", value, String.Empty); }
        }

        public string ActivityNames
        {
            get { return GetOption<string>("ActivityNames", "(All)"); }
            set { SetOption<string>("ActivityNames", value, "(All)"); }
        }

        public string ActivityName
        {
            get { return GetOption<string>("ActivityName", "(All)"); }
            set { SetOption<string>("ActivityName", value, "(All)"); }
        }

        public string ActivitySystemName
        {
            get { return GetOption<string>("ActivitySystemName", "(None)"); }
            set { SetOption<string>("ActivitySystemName", value, "(None)"); }
        }

        public string SmartObjectColumns
        {
            get { return GetOption<string>("SmartObjectColumns", String.Empty); }
            set { SetOption<string>("SmartObjectColumns", value, String.Empty); }
        }

        public string SmartObjectMethod
        {
            get { return GetOption<string>("SmartObjectMethod", String.Empty); }
            set { SetOption<string>("SmartObjectMethod", value, String.Empty); }
        }

        public int ProcCount
        {
            get { return GetOption<int>("ProcCount", 0); }
            set { SetOption<int>("ProcCount", value, 0); }
        }

        public string RangeToken
        {
            get { return GetOption<string>("RangeToken", String.Empty); }
            set { SetOption<string>("RangeToken", value, String.Empty); }
        }

        public bool sortDefault
        {
            get { return GetOption<bool>("sortDefault", true); }
            set { SetOption<bool>("sortDefault", value, true); }
        }

        public string sortValue
        {
            get { return GetOption<string>("sortValue", String.Empty); }
            set { SetOption<string>("sortValue", value, String.Empty); }
        }

        public bool usePaging
        {
            get { return GetOption<bool>("usePaging", true); }
            set { SetOption<bool>("usePaging", value, true); }
        }

        public int pagingNumber
        {
            // Used as the grid's PageSize only when usePaging is true; the preview path overwrites
            // it with 15 when paging is off.
            get { return GetOption<int>("pagingNumber", 10); }
            set { SetOption<int>("pagingNumber", value, 10); }
        }

        public string Status
        {
            get { return GetOption<string>("Status", "(All)"); }
            set { SetOption<string>("Status", value, "(All)"); }
        }

        public string StartedOnly
        {
            get { return GetOption<string>("StartedOnly", string.Empty); }
            set { SetOption<string>("StartedOnly", value, string.Empty); }
        }

        public string Users
        {
            get { return GetOption<string>("Users", "(All)"); }
            set { SetOption<string>("Users", value, "(All)"); }
        }

        public string UsersFQN
        {
            get { return GetOption<string>("UsersFQN", "(All)"); }
            set { SetOption<string>("UsersFQN", value, "(All)"); }
        }
        #endregion


        #region Control
        /// <summary>
        /// Called at the end of InitControl, after the grid is configured; overrides that add
        /// columns must do so before calling this base method, because only columns already in
        /// Grid.Columns get the sorting class.
        /// </summary>
        public virtual void CreateColumns()
        {
            if (!sortDefault)
            {
                // When default sorting is turned off, header clicks go to a client-side handler
                // and each header gets an extra " sorting" CSS class; nothing changes when
                // sortDefault is true.
                Grid.ClientSettings.ClientEvents.OnColumnClick = "SourceCode.Forms.Controls.Web.ControlPack.Grid.columnClick";

                // Each entry is cast to GridColumn, so every column in the collection must be a
                // GridColumn or the cast throws.
                foreach (var column in Grid.Columns)
                {
                    ((GridColumn)column).HeaderStyle.CssClass = ((GridColumn)column).HeaderStyle.CssClass + " sorting";   
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to append sample content to the wrapper; the base adds nothing. It
        /// receives this.ID in Development and a fresh GUID string on the preview path.
        /// </summary>
        public virtual void CreateDummyData(Control styleDiv, string guidid)
        {

        }

        #endregion

        /// <summary>
        /// Created by InitControl, which only the Development path of CreateChildControls calls
        /// here.
        /// </summary>
        public RadGridInternal Grid;

        /// <summary>
        /// Control constructor
        /// </summary>
        public BaseGrid() : base("SFCReportingGrid", false)
        {
            // The same "StandardGrid" class name is also passed to the pager template in
            // InitControl.
            CssClass.Add("StandardGrid");
        }


        /// <summary>
        /// Builds and configures the grid, then calls CreateColumns last so overrides see the
        /// finished settings. It reads usePaging, pagingNumber and sortDefault, so options must be
        /// set before it runs.
        /// </summary>
        public void InitControl()
        {
            this.Grid = new RadGridInternal();
            // The grid ID is derived from this control's ClientID, e.g. ClientID "Form1_Grid1"
            // gives "Form1_Grid1_ReportingGrid", and parentID carries the owner's ClientID as an
            // attribute on the grid.
            this.Grid.ID = this.ClientID + "_ReportingGrid";
            this.Grid.Attributes.Add("parentID", this.ClientID);
            this.Grid.PagerStyle.Mode = GridPagerMode.NumericPages;

            //attach all of our events
            this.Grid.ClientSettings.ClientEvents.OnCommand = "SourceCode.Forms.Controls.Web.ControlPack.Grid.changePage";
            // All row, data-bound and hierarchy events are routed to functions in the Grid.js
            // client script registered on this class.
            this.Grid.ClientSettings.ClientEvents.OnRowDblClick = "SourceCode.Forms.Controls.Web.ControlPack.Grid.dblRowClick";
            this.Grid.ClientSettings.ClientEvents.OnRowClick = "SourceCode.Forms.Controls.Web.ControlPack.Grid.rowClick";
            this.Grid.ClientSettings.ClientEvents.OnRowDataBound = "SourceCode.Forms.Controls.Web.ControlPack.Grid.onRowDataBound";
            this.Grid.ClientSettings.ClientEvents.OnHierarchyExpanding = "SourceCode.Forms.Controls.Web.ControlPack.Grid.ExpandHierarchy";

            //refers to any of the columns in the grid
            this.Grid.ClientSettings.Resizing.AllowColumnResize = true;

            //tooltip when dragging a column is blank
            this.Grid.ClientSettings.ClientMessages.ColumnResizeTooltipFormatString = "";
            // Both resize messages are blanked so no tooltip text appears while a column is being
            // resized.
            this.Grid.ClientSettings.ClientMessages.DragToResize = "";


            // Paired with AllowColumnResize above, this hooks column mouse-over to a client
            // function.
            this.Grid.ClientSettings.ClientEvents.OnColumnMouseOver = "SourceCode.Forms.Controls.Web.ControlPack.Grid.cursorResize";

            this.Grid.ClientSettings.EnableRowHoverStyle = true;
            this.Grid.ClientSettings.Selecting.AllowRowSelect = true;
            // Embedded skins and scripts are off; the look comes from the ClientCss resources on
            // this class, and the scripts are added to the ScriptManager at the end of
            // CreateChildControls.
            this.Grid.EnableEmbeddedSkins = false;
            this.Grid.EnableEmbeddedScripts = false;
            this.Grid.ShowStatusBar = true;
            // View state is off, so the grid's contents are not carried across postbacks by view
            // state.
            this.Grid.EnableViewState = false;
            this.Grid.AutoGenerateColumns = false;
            // Grid-level paging starts off and is switched on below only when usePaging is true,
            // while the master table view always allows paging.
            this.Grid.AllowPaging = false;
            // PagerStyle.Mode is assigned several times in this method; NumericPages, set further
            // down, is the value left in effect.
            this.Grid.PagerStyle.Mode = GridPagerMode.NextPrevAndNumeric;

            // Replaces the default pager with footPager, given this control's ID (not its
            // ClientID), the master table view's ClientID and the grid's CSS name.
            this.Grid.MasterTableView.PagerTemplate = new footPager(this.ID, Grid.MasterTableView.ClientID, "StandardGrid");
            this.Grid.AlternatingItemStyle.CssClass = "radgrid-altrowLayout";
            this.Grid.ItemStyle.CssClass = "radgrid-rowLayout";
            this.Grid.MasterTableView.CssClass = "radgrid-tableMain";
            this.Grid.SelectedItemStyle.CssClass = "radgrid-selectedItem";
            this.Grid.CssClass = "radgrid-tableMain GridruntimeLoad";
            this.Grid.BorderStyle = BorderStyle.None;
            this.Grid.AutoGenerateColumns = false;
            this.Grid.PagerStyle.Mode = GridPagerMode.NumericPages;
            this.Grid.PagerStyle.CssClass = "radgrid-footer";
            this.Grid.MasterTableView.AllowPaging = true;

            #region paging
            // With paging on, the page size comes from pagingNumber (default 10), and
            // AlwaysVisible false lets the grid hide the pager when there is only one page.
            if (usePaging)
            {
                this.Grid.AllowPaging = true;
                this.Grid.PageSize = pagingNumber;
                this.Grid.PagerStyle.AlwaysVisible = false;
            }
            #endregion

            #region sorting
            // Turning off default sorting both enables grid sorting and marks the outer element
            // with "sort-default-off"; CreateColumns adds the matching column-click hook.
            if (!sortDefault)
            {
                this.Grid.AllowSorting = true;
                this.CssClass.Add("sort-default-off");
            }
            #endregion

            #region disable expand
            // Gives the expand/collapse column's header the same header classes as the other
            // columns.
            this.Grid.MasterTableView.ExpandCollapseColumn.HeaderStyle.CssClass = "radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
            #endregion

            this.CreateColumns();
        }

        /// <summary>
        /// Development builds a live grid; every other state builds a preview with CreateDummyData
        /// instead of a grid. Both paths end with a style wrapper holding the header, then a
        /// "disable-overlay" panel, before base.CreateChildControls runs.
        /// </summary>
        protected override void CreateChildControls()
        {
            DateRange _DateRange = new DateRange(this.RangeToken);

            // Only this branch calls InitControl, so only here does this method create Grid and
            // add it to the output.
            if (this.State == ControlState.Development)
            {
                //All controls must call InitControl()
                this.InitControl();
                this.CssClass.Add("runtime");
                // The watermark is the grid's text for a master table with no records.
                this.Grid.MasterTableView.NoMasterRecordsText = ReportingCommon.GridWaterMark;

                var defaultRunTimePagingNumber = bool.Parse(WebConfigurationManager.AppSettings["SmartObject.RuntimeListViewRowCount"]);

                var hiddenPagingNumber = new HtmlGenericControlInternal();
                hiddenPagingNumber.TagName = "hidden";
                hiddenPagingNumber.Attributes.Add("value", defaultRunTimePagingNumber.ToString());
                hiddenPagingNumber.Attributes.Add("class", ".pageValue");

                // This element is added straight to the control, before the style wrapper, so it
                // comes first among the children added here.
                this.Controls.Add(hiddenPagingNumber);

                Unit myUnit = new Unit("100%");

                // The grid fills its container; the outer width comes from this.Width in the style
                // attribute below.
                this.Grid.Width = myUnit;

                //this is a shockingly important piece of code that when removed the div will be empty of 100% width data or be unclickable
                this.Attributes.Add("style", String.Concat("width:", this.Width, "; border:none; margin:0;"));
                this.CssClass.Add("maindiv1");

                HtmlGenericControlInternal styleWrapper = new HtmlGenericControlInternal();
                styleWrapper.TagName = "div";
                styleWrapper.Attributes.Add("class", "stylewrapper boxing");


                // Copies the control's configured styles onto the wrapper's attributes through the
                // shared static builder, so user styling applies to the wrapper rather than to the
                // grid.
                ControlPackBase._outerStyleBuilder.SetStyles(this.Styles, styleWrapper.Attributes);

                HtmlGenericControlInternal headerDivWrapper = new HtmlGenericControlInternal();
                headerDivWrapper.TagName = "div";
                headerDivWrapper.Attributes.Add("class", "report-grid-header-wrapper");

                HtmlGenericControlInternal headerDiv = new HtmlGenericControlInternal();
                headerDiv.TagName = "div";
                headerDiv.Attributes.Add("class", "UserPerfHeader");
                headerDiv.InnerHtml = this.Text;

                // With the title hidden, the header keeps a single space instead of the text, so
                // the header div is still rendered.
                if (!this.ShowTitle)
                {
                    headerDiv.InnerHtml = " ";
                }

                headerDivWrapper.Controls.Add(headerDiv);

                DateRange _localDateRange = new DateRange(this.RangeToken);
                HtmlGenericControlInternal rangeHeader = new HtmlGenericControlInternal();
                rangeHeader.TagName = "div";
                rangeHeader.Attributes.Add("class", "UserPerfSubHeader");

                // The comparison is exact and case-sensitive; any token other than "All" shows the
                // range's pretty name plus its span, e.g. "Last week (5/1/2023 - 5/7/2023)", with
                // short dates in the current culture's format.
                if (this.RangeToken != "All")
                {
                    // Only the pretty name is HTML-encoded; the date strings come from
                    // ToShortDateString.
                    rangeHeader.InnerHtml = HttpUtility.HtmlEncode(_localDateRange.pretty) + " (" + _localDateRange.StartDate.ToShortDateString() + " - " + _localDateRange.EndDate.ToShortDateString() + ")";
                }
                else
                {
                    rangeHeader.InnerHtml = HttpUtility.HtmlEncode(_localDateRange.pretty);
                }

                // With ShowRange off the sub-header is still rendered but hidden by inline style;
                // otherwise the style value is empty.
                rangeHeader.Attributes.Add("style", !this.ShowRange ? "display:none;" : string.Empty);

                headerDivWrapper.Controls.Add(rangeHeader);

                styleWrapper.Controls.Add(headerDivWrapper);

                // Order inside the wrapper is header first, then the grid, then anything
                // CreateDummyData appends.
                styleWrapper.Controls.Add(this.Grid);

                // Sample content is added only when the control is visible, and it lands after the
                // grid in the wrapper.
                if (this.IsVisible)
                {
                    this.CreateDummyData(styleWrapper, this.ID);
                }

                this.Controls.Add(styleWrapper);

                // The overlay panel is added after the wrapper, so it is the last child added
                // here.
                PanelInternal panel = new PanelInternal { CssClass = "disable-overlay" };

                this.Controls.Add(panel);
            }
            else //if Designer, viewOnform or Prod then build dummy data, don't pull real data
            {

                // Preview path: InitControl is not called, so any grid-like output must come from
                // CreateDummyData.
                this.Attributes.Add("style", "width:100%;");
                this.CssClass.Add("preview");

                if (this.State == ControlState.Design)
                {
                    // Design state adds classes here and a different style and class further down.
                    this.CssClass.Add("disabled designtime");
                }

                // A new GUID is produced on every call, so the element id differs from one render
                // to the next; the same value is handed to CreateDummyData.
                var clientID = Guid.NewGuid().ToString();

                this.Attributes.Add("id", clientID);

                var styleWrapper = new HtmlGenericControlInternal()
                {
                    TagName = "div"
                };
                styleWrapper.Attributes.Add("class", "stylewrapper boxing");
                styleWrapper.Attributes.Add("style", "overflow:hidden; ");

                var headerDivWrapper = new HtmlGenericControlInternal();
                headerDivWrapper.TagName = "div";
                headerDivWrapper.Attributes.Add("class", "report-grid-header-wrapper");

                HtmlGenericControlInternal headerDiv = new HtmlGenericControlInternal();
                headerDiv.TagName = "div";
                headerDiv.Attributes.Add("class", "UserPerfHeader");
                headerDiv.InnerHtml = this.Text;

                if (!this.ShowTitle)
                {
                    headerDiv.InnerHtml = " ";
                }
                // This writes the option, so later reads of pagingNumber, including any in
                // CreateDummyData, return 15 when paging is off.
                if (!usePaging)
                {
                    pagingNumber = 15;
                }

                headerDivWrapper.Controls.Add(headerDiv);

                DateRange _localDateRange = new DateRange(this.RangeToken);
                HtmlGenericControlInternal rangeHeader = new HtmlGenericControlInternal();
                rangeHeader.TagName = "div";
                rangeHeader.Attributes.Add("class", "UserPerfSubHeader");

                // Same range header as the Development branch: "All" gets only the encoded pretty
                // name, any other token also gets its start and end dates.
                if (this.RangeToken != "All")
                {
                    rangeHeader.InnerHtml = HttpUtility.HtmlEncode(_localDateRange.pretty) + " (" + _localDateRange.StartDate.ToShortDateString() + " - " + _localDateRange.EndDate.ToShortDateString() + ")";
                }
                else
                {
                    rangeHeader.InnerHtml = HttpUtility.HtmlEncode(_localDateRange.pretty);
                }

                rangeHeader.Attributes.Add("style", !this.ShowRange ? "display:none;" : string.Empty);


                headerDivWrapper.Controls.Add(rangeHeader);

                styleWrapper.Controls.Add(headerDivWrapper);

                // Unlike the Development branch, sample content is added here whether or not the
                // control is visible.
                this.CreateDummyData(styleWrapper, clientID);

                // Adds another style after the "width:100%;" one set at the start of this branch.
                this.Attributes.Add("style", "overflow:hidden; position:relative;");

                if (this.State == ControlState.Design)
                {
                    // In Design state a further style with the configured width is added, and
                    // "viewOnForm" is added to the classes.
                    this.Attributes.Add("style", "overflow:hidden; width:" + this.Width + ";");
                    this.CssClass.Add("viewOnForm");
                }

                var panel = new PanelInternal() { CssClass = "disable-overlay" };

                this.Controls.Add(styleWrapper);
                this.Controls.Add(panel);
            }
            // Runs after all children are added, on both paths.
            base.CreateChildControls();

            // Only the live grid needs Telerik scripts; because embedded scripts are disabled in
            // InitControl, they are added to the page's ScriptManager here, which this code
            // expects to find on the page.
            if (this.State == ControlState.Development)
            {
                ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);

                //Add Telerik related scripts to the page to run just like they do using a normal ScriptManager

                scriptManager.Scripts.Add(new ScriptReference() { Name = "Telerik.Web.UI.Common.Core.js", Assembly = "Telerik.Web.UI" });
                // The core script is added first, then the jQuery plugins, grid scripts, cell
                // selection and touch scroll scripts, in that order.
                scriptManager.Scripts.Add(new ScriptReference() { Name = "Telerik.Web.UI.Common.jQueryPlugins.js", Assembly = "Telerik.Web.UI" });
                scriptManager.Scripts.Add(new ScriptReference() { Name = "Telerik.Web.UI.Grid.RadGridScripts.js", Assembly = "Telerik.Web.UI" });
                scriptManager.Scripts.Add(new ScriptReference() { Name = "Telerik.Web.UI.Grid.GridCellSelection.Desktop.js", Assembly = "Telerik.Web.UI" });
                scriptManager.Scripts.Add(new ScriptReference() { Name = "Telerik.Web.UI.Common.TouchScrollExtender.js", Assembly = "Telerik.Web.UI" });
            }
        }
    }
}
