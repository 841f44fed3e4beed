/*
 * Builds a chart control rendered as a div, whose settings live in named options read and written
 * through the base class's GetOption and SetOption. Its child tree depends on the control state
 * when CreateChildControls runs. In the runtime state a RadHtmlChartInternal with every axis
 * gridline hidden is placed under a title block, both nested in an outer table inside a styled
 * wrapper div. Other states, except authoring, build the same wrapper and tables but leave an
 * empty cell in place of the chart. The authoring state gets no children at all.
 */
using System.Web.UI;
using Telerik.Web.UI.HtmlChart.PlotArea;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Chart
{
    using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
    using SourceCode.Forms.Controls.Web.SDK.Attributes;
    using TableCellInternal = SourceCode.Forms.Controls.Web.TableCellInternal;
    using TableInternal = SourceCode.Forms.Controls.Web.TableInternal;
    using TableRowInternal = SourceCode.Forms.Controls.Web.TableRowInternal;
    
    /// <summary>
    /// These attributes name a shared resource set and an embedded Chart.js script resource that
    /// are tied to this control type.
    /// </summary>
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.ReportingCommon")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Chart.Resources.JS.Chart.js")]
    internal class Chart : SDK.BaseControl
    {
        /// <summary>
        /// Each property below is a thin wrapper over an option whose key string equals the
        /// property name, so changing a key string changes which stored setting the property
        /// reaches.
        /// </summary>
        public string FullProcName
        {
            // The getter passes an empty string to GetOption, while the setter passes "test" as
            // SetOption's third argument; the two sides use different values.
            get { return GetOption("FullProcName", string.Empty); }
            set { SetOption("FullProcName", value, "test"); }
        }

        public string FullProcNameHTML
        {
            get { return GetOption("FullProcNameHTML", string.Empty); }
            set { SetOption("FullProcNameHTML", value, "test"); }
        }

        public string FullProcNameDisp
        {
            get { return GetOption("FullProcNameDisp", string.Empty); }
            set { SetOption("FullProcNameDisp", value, "test"); }
        }

        public string Users
        {
            get { return GetOption("Users", string.Empty); }
            set { SetOption("Users", value, "test"); }
        }
        public string UsersHTML
        {
            get { return GetOption("UsersHTML", string.Empty); }
            set { SetOption("UsersHTML", value, "test"); }
        }
        public string UsersFQN
        {
            get { return GetOption("UsersFQN", string.Empty); }
            set { SetOption("UsersFQN", value, "test"); }
        }

        /// <summary>
        /// The getter and setter both pass false for this option.
        /// </summary>
        public bool GridLines
        {
            get { return GetOption("GridLines", false); }
            set { SetOption("GridLines", value, false); }
        }

        public string DimCheck
        {
            get { return GetOption("DimCheck", "None"); }
            set { SetOption("DimCheck", value, "None"); }
        }

        public bool showCompleted
        {
            get { return GetOption("showCompleted", false); }
            set { SetOption("showCompleted", value, false); }
        }

        /// <summary>
        /// The getter passes "Workflow Instances" and the setter passes an empty string.
        /// CreateChildControls reads this value as the title's inner HTML in both of its branches.
        /// </summary>
        public string Title
        {
            get { return GetOption("Title", "Workflow Instances"); }
            set { SetOption("Title", value, string.Empty); }
        }

        public int ProcCount
        {
            get { return GetOption("ProcCount", 0); }
            set { SetOption("ProcCount", value, 0); }
        }

        public int LabelsOrientation
        {
            get { return GetOption("LabelsOrientation", 0); }
            set { SetOption("LabelsOrientation", value, 0); }
        }

        public string RangeToken
        {
            get { return GetOption("RangeToken", string.Empty); }
            set { SetOption("RangeToken", value, string.Empty); }
        }

        /// <summary>
        /// Width and Height are kept as strings, with "0" passed on both the get and set side.
        /// </summary>
        public string Width
        {
            get { return GetOption("Width", "0"); }
            set { SetOption("Width", value, "0"); }
        }

        public string Height
        {
            get { return GetOption("Height", "0"); }
            set { SetOption("Height", value, "0"); }
        }

        public bool sortDefault
        {
            get { return GetOption("sortDefault", true); }
            set { SetOption("sortDefault", value, true); }
        }

        public int sortValue
        {
            get { return GetOption("sortValue", 0); }
            set { SetOption("sortValue", value, 0); }
        }

        public bool usePaging
        {
            get { return GetOption("usePaging", true); }
            set { SetOption("usePaging", value, true); }
        }

        /// <summary>
        /// The getter passes -1 but the setter passes 10, so the two values differ for this option.
        /// </summary>
        public int pagingNumber
        {
            get { return GetOption("pagingNumber", -1); }
            set { SetOption("pagingNumber", value, 10); }
        }

        public bool groupDefault
        {
            get { return GetOption("groupDefault", true); }
            set { SetOption("groupDefault", value, true); }
        }

        public int groupValue
        {
            get { return GetOption("groupValue", 0); }
            set { SetOption("groupValue", value, 0); }
        }

        public bool showDateRange
        {
            get { return GetOption("showDateRange", false); }
            set { SetOption("showDateRange", value, false); }
        }

        public int EventType
        {
            get { return GetOption("EventType", -1); }
            set { SetOption("EventType", value, -1); }
        }

        public string Status
        {
            get { return GetOption("Status", "none"); }
            set { SetOption("Status", value, "none"); }
        }

        /// <summary>
        /// The getter passes "none" while the setter passes "d43"; the two values differ.
        /// </summary>
        public string StartedOnly
        {
            get { return GetOption("StartedOnly", "none"); }
            set { SetOption("StartedOnly", value, "d43"); }
        }

        public string YValue
        {
            get { return GetOption("YValue", string.Empty); }
            set { SetOption("YValue", value, string.Empty); }
        }

        public string ChartType
        {
            get { return GetOption("ChartType", string.Empty); }
            set { SetOption("ChartType", value, string.Empty); }
        }

        public string SelectEffect
        {
            get { return GetOption("SelectEffect", string.Empty); }
            set { SetOption("SelectEffect", value, string.Empty); }
        }

        public bool Transitions
        {
            get { return GetOption("Transitions", false); }
            set { SetOption("Transitions", value, false); }
        }

        /// <summary>
        /// Assigned only in the runtime branch of CreateChildControls, so it stays null in every
        /// other state and before that method runs.
        /// </summary>
        protected RadHtmlChartInternal HtmlChart;

        /// <summary>
        /// Passing "div" to the base constructor sets the control's own outer element, which the
        /// styled wrapper div is nested inside.
        /// </summary>
        public Chart() : base("div")
        {
        }


        /// <summary>
        /// Adds children to Controls only in the runtime state or in a state that is neither
        /// runtime nor authoring.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (State == Shared.ControlState.Runtime)
            {
                // The child ID is derived from this control's ID, so a control with ID "Chart5"
                // gets a chart with ID "Chart5_Chart1".
                HtmlChart = new RadHtmlChartInternal
                {
                    ID = this.ID + "_Chart1"
                };

                // Both major and minor gridlines are switched off on the X and Y axes, regardless
                // of the GridLines option.
                HtmlChart.PlotArea.XAxis.MajorGridLines.Visible = false;
                HtmlChart.PlotArea.XAxis.MinorGridLines.Visible = false;
                HtmlChart.PlotArea.YAxis.MajorGridLines.Visible = false;
                HtmlChart.PlotArea.YAxis.MinorGridLines.Visible = false;

                // The wrapper div carries the "stylewrapper" class and border-box sizing, so
                // padding and border count inside its size.
                var styleWrapper = new HtmlGenericControlInternal
                {
                    TagName = "div"
                };
                styleWrapper.Attributes.Add("class", "stylewrapper");
                styleWrapper.Style.Add("box-sizing", "border-box");
                
                // The layout is an outer table with two rows. The first row's cell holds a nested
                // title table with a title row and a subtitle row. The second row's cell holds the
                // chart.
                var tblChart = new TableInternal();
                var titleTable = new TableInternal();
                var titleTblRow = new TableRowInternal();
                var titleSubtitleRow = new TableRowInternal();
                var titleTblCell = new TableCellInternal();
                var titleSubtitleCell = new TableCellInternal();

                // Title is assigned as InnerHtml, so its text is written out as markup rather than
                // encoded.
                var titleTag = new HtmlGenericControlInternal
                {
                    TagName = "div",
                    InnerHtml = this.Title
                };

                // The class names on the title and subtitle divs are the hooks that styles use to
                // target them.
                titleTag.Attributes.Add("class", "radhtmlcharttitle");

                var subtitleTag = new HtmlGenericControlInternal
                {
                    TagName = "div"
                };

                subtitleTag.Attributes.Add("class", "radhtmlchartsubtitle");
                // In the runtime state the subtitle gets this fixed text, while the other branch
                // leaves it empty.
                subtitleTag.InnerHtml = "Hello World";

                titleTblCell.Controls.Add(titleTag);
                titleSubtitleCell.Controls.Add(subtitleTag);

                titleTblRow.Controls.Add(titleTblCell);
                titleSubtitleRow.Controls.Add(titleSubtitleCell);

                titleTable.Controls.Add(titleTblRow);
                titleTable.Controls.Add(titleSubtitleRow);

                // The first outer row wraps the whole title table in one cell.
                var chartTblRow = new TableRowInternal();
                var chartTblCell = new TableCellInternal();
                chartTblCell.Controls.Add(titleTable);
                chartTblRow.Controls.Add(chartTblCell);
                tblChart.Controls.Add(chartTblRow);

                var chartTblRow2 = new TableRowInternal();
                var chartTblCell2 = new TableCellInternal();
                // Adding HtmlChart here places it under the outer table, so it renders inside the
                // wrapper div.
                chartTblCell2.Controls.Add(HtmlChart);
                chartTblRow2.Controls.Add(chartTblCell2);
                tblChart.Controls.Add(chartTblRow2);

                styleWrapper.Controls.Add(tblChart);
                // The width style is added after the table joins the wrapper, which is fine
                // because styles are only written when rendering.
                tblChart.Style.Add("width", "100%");

                // The wrapper is the only direct child this control adds, so the whole tree
                // renders under the control's own div.
                Controls.Add(styleWrapper);
            }
            else if (State != Shared.ControlState.Authoring) // design time cannot see controls specid to runtime and will error, only runtime logic allowed for those controls
            {
                // This branch repeats the runtime layout step by step but leaves out anything that
                // uses RadHtmlChartInternal.
                var styleWrapper = new HtmlGenericControlInternal
                {
                    TagName = "div"
                };
                styleWrapper.Attributes.Add("class", "stylewrapper");
                styleWrapper.Style.Add("box-sizing", "border-box");

                var tblChart = new TableInternal();
                var titleTable = new TableInternal();
                var titleTblRow = new TableRowInternal();
                var titleSubtitleRow = new TableRowInternal();
                var titleTblCell = new TableCellInternal();
                var titleSubtitleCell = new TableCellInternal();

                // As in the runtime branch, Title is inserted as raw inner HTML.
                var titleTag = new HtmlGenericControlInternal
                {
                    TagName = "div",
                    InnerHtml = Title
                };

                titleTag.Attributes.Add("class", "radhtmlcharttitle");

                var subtitleTag = new HtmlGenericControlInternal
                {
                    TagName = "div"
                };

                // No inner HTML is set here, so the subtitle div renders empty.
                subtitleTag.Attributes.Add("class", "radhtmlchartsubtitle");

                titleTblCell.Controls.Add(titleTag);
                titleSubtitleCell.Controls.Add(subtitleTag);

                titleTblRow.Controls.Add(titleTblCell);
                titleSubtitleRow.Controls.Add(titleSubtitleCell);

                titleTable.Controls.Add(titleTblRow);
                titleTable.Controls.Add(titleSubtitleRow);

                var chartTblRow = new TableRowInternal();
                var chartTblCell = new TableCellInternal();
                chartTblCell.Controls.Add(titleTable);
                chartTblRow.Controls.Add(chartTblCell);
                tblChart.Controls.Add(chartTblRow);

                var chartTblRow2 = new TableRowInternal();
                var chartTblCell2 = new TableCellInternal();
                // In place of a chart, the second row's cell is left empty and given the
                // "chartCell" class, so it can still be targeted by class.
                chartTblCell2.CssClass = "chartCell";

                chartTblRow2.Controls.Add(chartTblCell2);
                tblChart.Controls.Add(chartTblRow2);

                styleWrapper.Controls.Add(tblChart);
                tblChart.Style.Add("width", "100%");

                // The outer structure matches the runtime branch, so the wrapper and table classes
                // are the same in both states.
                Controls.Add(styleWrapper);
            }
        }
    }
}
