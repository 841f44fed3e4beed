/*
 * Defines a reporting chart web control whose output depends on the control state. Its properties
 * keep chart settings as named options through GetOption and SetOption, each with a default. In
 * the design state, CreateChildControls calls InitControl to build a Telerik RadHtmlChart column
 * series from those options and wraps it in styled divs. It then registers the Telerik scripts
 * that chart needs with the page's ScriptManager. Preview and run states emit only placeholder
 * markup, an iframe or an empty chart div, and build no server-side chart object.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Telerik.Web.UI.HtmlChart;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Chart
{
    /// <summary>
    /// The attributes declare the embedded scripts, resource sets and style sheets the control
    /// ships to the client. The class's own settings are all option-backed properties whose getter
    /// and setter pass the same default, so a change to a default has to be made in both places.
    /// </summary>
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Properties.ReportingCommon")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Properties.ReferencesAs")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Chart.Resources.JS.Chart.js", Order = 3)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.DateRange.js", Order = 4)]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ReportingCombined_Images.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.DateRange.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Chart.Style.Chart.ControlPack.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ReportingComplex.ControlPack.css")]
    [ResourceDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Chart.Resources.ResourceDefinition.xml")]
    public class BaseChart : KendoUIBase
    {
        /// <summary>
        /// Null until InitControl runs, and only the design branch of CreateChildControls calls
        /// InitControl, so preview and run rendering never touch it.
        /// </summary>
        protected UtilityTemplates.RadHtmlChartInternal HtmlChart;

        public string ActivityName
        {
            get => GetOption<string>("activityName", string.Empty);
            set => SetOption<string>("activityName", value, string.Empty);
        }
        public string ActivitySystemName
        {
            // Filter-style options default to placeholder strings such as "(None)" or "(All)"
            // rather than to an empty string.
            get => GetOption<string>("ActivitySystemName", "(None)");
            set => SetOption<string>("ActivitySystemName", value, "(None)");
        }
        public string FullProcName
        {
            get => GetOption<string>("fullProcName", "(All)");
            set => SetOption<string>("fullProcName", value, "(All)");
        }
        public string FullProcNameDisp
        {
            get => GetOption<string>("fullProcNameDisp", "(All)");
            set => SetOption<string>("fullProcNameDisp", value, "(All)");
        }
        public string Users
        {
            get => GetOption<string>("users", "(All)");
            set => SetOption<string>("users", value, "(All)");
        }
        public string UsersFQN
        {
            get => GetOption<string>("usersFQN", "(All)");
            set => SetOption<string>("usersFQN", value, "(All)");
        }
        public bool GridLines
        {
            get => GetOption<bool>("gridLines", false);
            set => SetOption<bool>("gridLines", value, false);
        }
        public string VersionNumber
        {
            // Both version options default to the string "-1", not to a number.
            get => GetOption<string>("versionNumber", "-1");
            set => SetOption<string>("versionNumber", value, "-1");
        }
        public string SelectedVersion
        {
            get => GetOption<string>("selectedVersion", "-1");
            set => SetOption<string>("selectedVersion", value, "-1");
        }
        public bool AltLines
        {
            get => GetOption<bool>("altLines", false);
            set => SetOption<bool>("altLines", value, false);
        }
        public string WaterMark
        {
            get => GetOption<string>("waterMark", "No data to Display");
            set => SetOption<string>("waterMark", value, "No data to Display");
        }
        public bool ShowCompleted
        {
            get => GetOption<bool>("showCompleted", false);
            set => SetOption<bool>("showCompleted", value, false);
        }
        public string Text
        {
            get => GetOption<string>("text", string.Empty);
            set => SetOption<string>("text", value, string.Empty);
        }
        public string LabelsOrientation
        {
            get => GetOption<string>("labelsOrientation", "zero");
            set => SetOption<string>("labelsOrientation", value, "zero");
        }
        public string RangeToken
        {
            // Read in the design branch, where DateRange turns this token into a label and a start
            // and end date for the subtitle.
            get => GetOption<string>("rangeToken", "last_90_days");
            set => SetOption<string>("rangeToken", value, "last_90_days");
        }

        public override string Height
        {
            // The stored value, the "275px" fallback and a pattern are passed to UnitHelper. The
            // pattern's alternatives match whole numbers from 0 to 32767.
            get => UnitHelper(GetOption<string>("height", "275px"), "275px", false, "3276[0-7]|327[0-5][0-9]|32[0-6][0-9]{2}|3[0-1][0-9]{3}|[1-2][0-9]{4}|[1-9][0-9]{0,3}|[0-9]");
            set => SetOption<string>("height", value, "275px");
        }

        public bool ShowDateRange
        {
            get => GetOption<bool>("showDateRange", true);
            set => SetOption<bool>("showDateRange", value, true);
        }
        public bool ShowTitle
        {
            get => GetOption<bool>("showTitle", true);
            set => SetOption<bool>("showTitle", value, true);
        }
        public string Status
        {
            get => GetOption<string>("status", "(All)");
            set => SetOption<string>("status", value, "(All)");
        }
        public string StartedOnly
        {
            get => GetOption<string>("startedOnly", "participated");
            set => SetOption<string>("startedOnly", value, "participated");
        }
        public string YValue
        {
            get => GetOption<string>("yValue", "instancecount");
            set => SetOption<string>("yValue", value, "instancecount");
        }
        public string ChartType
        {
            get => GetOption<string>("chartType", "column");
            set => SetOption<string>("chartType", value, "column");
        }
        public string SelectEffect
        {
            get => GetOption<string>("selectEffect", "explodeandfade");
            set => SetOption<string>("selectEffect", value, "explodeandfade");
        }
        public bool Transitions
        {
            get => GetOption<bool>("transitions", true);
            set => SetOption<bool>("transitions", value, true);
        }
        /// <summary>
        /// No value is assigned in this class. InitControl compares it with "workflowtime" to pick
        /// the tooltip layout, and it is written to the data-controltype attribute.
        /// </summary>
        protected string controltype;
        protected string extraField;
        /// <summary>
        /// Passes "SFCReportingChart" to the base constructor and tags the element with the
        /// StandardChart CSS class.
        /// </summary>
        public BaseChart() : base("SFCReportingChart")
        {
            CssClass.Add("StandardChart");
            Attributes.Add("data-controltype", controltype);
        }
        /// <summary>
        /// Create the chart object and adjust initial settings.
        /// </summary>
        protected void InitControl()
        {
            // Each call builds a fresh chart and replaces any earlier instance held in HtmlChart.
            HtmlChart = new UtilityTemplates.RadHtmlChartInternal();
            HtmlChart.Transitions = Transitions;
            // Built from ClientID, so two charts on one page get distinct element ids.
            HtmlChart.ID = ClientID + "_k2HtmlChartPanel";
            HtmlChart.PlotArea.XAxis.MajorGridLines.Visible = false;
            HtmlChart.PlotArea.XAxis.MinorGridLines.Visible = false;
            HtmlChart.PlotArea.YAxis.MajorGridLines.Visible = false;
            HtmlChart.PlotArea.YAxis.MinorGridLines.Visible = false;
            HtmlChart.Visible = true;
            // These strings name client-side functions in the
            // SourceCode.Forms.Controls.Web.ControlPack.Chart namespace, called when a series is
            // clicked or hovered.
            HtmlChart.OnClientSeriesClicked = "SourceCode.Forms.Controls.Web.ControlPack.Chart.seriesClicked";
            HtmlChart.OnClientSeriesHovered = "SourceCode.Forms.Controls.Web.ControlPack.Chart.seriesHover";
            // Unit parses strings such as the default "275px" into a pixel unit.
            HtmlChart.Height = new Unit(Height);
            // A single space leaves the chart's built-in title with no visible text, though its
            // alignment is still set to center.
            HtmlChart.ChartTitle.Text = " ";
            HtmlChart.ChartTitle.Appearance.Align = ChartTitleAlign.Center;
            string YValueName = "Duration";
            switch (YValue.ToLower())
            {
                case "duration":
                    YValueName = "Duration";
                    break;
                case "instancecount":
                    YValueName = "InstanceCount";
                    break;
            }
            // The chart holds a single column series bound to the chosen Y field, with bar labels
            // hidden and tooltips shown.
            ColumnSeries columnSeries = new ColumnSeries();
            columnSeries.LabelsAppearance.Visible = false;
            columnSeries.DataFieldY = YValueName;
            columnSeries.TooltipsAppearance.Visible = true;
            // The #=dataItem.X# parts are client-side template expressions filled from each data
            // item. The "workflowtime" variant adds a third line showing the item's Date.
            if (controltype != "workflowtime")
            {
                columnSeries.TooltipsAppearance.ClientTemplate = ReportingCommon.Instances + ": #=dataItem.FormattedInstances#<br />" + ReportingCommon.DurationToolTip + ": #=dataItem.FormattedDuration#";
            }
            else
            {
                columnSeries.TooltipsAppearance.ClientTemplate = ReportingCommon.Instances + ": #=dataItem.FormattedInstances#<br />" + ReportingCommon.DurationToolTip + ": #=dataItem.FormattedDuration#<br />" + ReportingCommon.Date + ": #=dataItem.Date#";
            }
            // These assignments go through the property setter, so the stored option itself is
            // rewritten as digits. For example, "ninty" becomes "90", and a later call sees "90"
            // and leaves it unchanged.
            if (LabelsOrientation == "zero")
            {
                LabelsOrientation = "0";
            }
            if (LabelsOrientation == "ninty")
            {
                LabelsOrientation = "90";
            }
            if (LabelsOrientation == "twoseventy")
            {
                LabelsOrientation = "270";
            }
            HtmlChart.PlotArea.XAxis.LabelsAppearance.Visible = true;
            // int.Parse throws a FormatException for any value that is neither one of the three
            // words above nor an integer string.
            HtmlChart.PlotArea.XAxis.LabelsAppearance.RotationAngle = int.Parse(LabelsOrientation);
            // Any field other than InstanceCount is labelled as an average duration in days,
            // hours, minutes and seconds.
            HtmlChart.PlotArea.YAxis.TitleAppearance.Text = YValueName == "InstanceCount" ? "Instance Count" : "Average Duration(dd:hh:mm:ss)";
            HtmlChart.Legend.Appearance.Visible = false;
            HtmlChart.PlotArea.Series.Add(columnSeries);
        }
        protected override void CreateChildControls()
        {
            // AttributeCollection.Add overwrites an existing key, so the controltype value present
            // at this point is the one that renders, not the one set in the constructor.
            Attributes.Add("data-controltype", controltype);
            // All the code for the designer page of the chart
            if (State == ControlState.Design)
            {
                // Only the design state builds the server-side chart, because the markup below
                // places HtmlChart itself on the page.
                InitControl();
                // The outer element takes its inline width and height straight from the Width and
                // Height properties.
                Attributes.Add("style", string.Format("width:{0}; height:{1};", Width, Height));

                LiteralInternal fixIndexChartSVG = new LiteralInternal();
                // An empty SVG element of zero height, with an id formed from the control ID plus
                // "_resizeSVG", is emitted next to the chart wrapper.
                fixIndexChartSVG.Text = "<svg height=\"0\" id=\"" + ID + "_resizeSVG\" xmlns=\"http://www.w3.org/2000/svg\" ></svg>";

                HtmlGenericControlInternal wrapperControl = new HtmlGenericControlInternal();
                wrapperControl.TagName = "div";
                wrapperControl.Attributes.Add("class", "stylewrapper boxing");
                // Applies the control's Styles to the wrapper div before the chart is placed
                // inside it.
                _outerStyleBuilder.SetStyles(Styles, wrapperControl);
                wrapperControl.Attributes.Add("id", string.Format("{0}_stylewrapper", this.ID));
                // With embedded scripts off, the chart does not register its own scripts. The
                // three ScriptReferences added after base.CreateChildControls supply them instead.
                HtmlChart.EnableEmbeddedScripts = false;
                wrapperControl.Controls.Add(HtmlChart);

                HtmlGenericControlInternal chartWrapperControl = new HtmlGenericControlInternal();
                chartWrapperControl.TagName = "div";
                chartWrapperControl.Attributes.Add("class", "tempChartDiv");

                HtmlGenericControlInternal titleDiv = new HtmlGenericControlInternal();
                titleDiv.TagName = "div";
                titleDiv.Attributes.Add("class", "radhtmlcharttitle charttitle");
                // With ShowTitle off, the title div is still created but left empty.
                if (ShowTitle)
                {
                    titleDiv.InnerHtml = Text;
                }


                HtmlGenericControlInternal subTitleDiv = new HtmlGenericControlInternal();
                subTitleDiv.TagName = "div";
                subTitleDiv.Attributes.Add("class", "radhtmlchartsubtitle chartsubtitle");
                if (ShowDateRange)
                {
                    DateRange dr = new DateRange(RangeToken);
                    // Only the range label is HTML-encoded. The dates use ToShortDateString, so
                    // their format follows the current culture, for example a default
                    // "last_90_days" token rendered as its label followed by two short dates in
                    // parentheses.
                    subTitleDiv.InnerHtml = HttpUtility.HtmlEncode(dr.pretty) + " (" + dr.StartDate.ToShortDateString() + " - " + dr.EndDate.ToShortDateString() + ")";

                }

                HtmlGenericControlInternal indexChartLookDiv = new HtmlGenericControlInternal();
                indexChartLookDiv.TagName = "div";
                chartWrapperControl.Controls.Add(titleDiv);
                chartWrapperControl.Controls.Add(subTitleDiv);
                chartWrapperControl.Controls.Add(indexChartLookDiv);
                chartWrapperControl.Attributes.Add("style", "height:100%; position:relative;");

                this.Controls.Add(wrapperControl);
                this.Controls.Add(fixIndexChartSVG);

                // Added last, after the wrapper and the SVG, so the overlay panel is the final
                // child of the control.
                PanelInternal disableOverlay = new PanelInternal();
                disableOverlay.CssClass = "disable-overlay";
                Controls.Add(disableOverlay);
            }
            // All the code for the preview page of the chart
            else if (State == ControlState.Preview)
            {

                //Write out the controls here.
                HtmlGenericControlInternal PreviewWrapper = new HtmlGenericControlInternal();


                // One call adds a single string that holds two class names, "preview" and
                // "disabled".
                CssClass.Add("preview disabled");
                PreviewWrapper.TagName = "div";
                PreviewWrapper.Attributes.Add("class", "stylewrapper");
                PreviewWrapper.Style.Add("overflow", "hidden");
                PreviewWrapper.Style.Add("width", "100%");


                HtmlGenericControlInternal divChart = new HtmlGenericControlInternal();

                divChart.TagName = "div";
                divChart.Style.Add("width", "100%");

                LiteralInternal divSVG = new LiteralInternal();
                // When the iframe loads, its onload handler passes the iframe element to the
                // client function PreviewLoad.
                divSVG.Text = "<iframe class='loadSVG' onload='SourceCode.Forms.Controls.Web.ControlPack.Chart.PreviewLoad(this)'></iframe>";
                divChart.InnerHtml = "<input id=\"" + divChart.ID + "_ClientState\" name=\"" + divChart.ID + "_ClientState\" type=\"hidden\" />";
                divChart.Controls.Add(divSVG);

                PreviewWrapper.Controls.Add(divChart);

                // In preview, the outer element clips overflow and takes its size from Width and
                // Height.
                Attributes.Add("style", string.Format("overflow:hidden; width:{0}; height:{1}", Width, Height));


                Controls.Add(PreviewWrapper);
            }

            // All the code for the run page of the chart
            else
            {
                //The code below is needed to get around the security issue with quotes when we inherit a style from the outerwrapper
                string id = Guid.NewGuid().ToString();
                // A new GUID is generated on every render and becomes the element id. The chart
                // div's id below is derived from it by appending "_ChartDiv".
                Attributes.Add("id", id);

                // Run mode marks the element with both the preview and viewMode classes, but not
                // disabled.
                CssClass.Add("preview");
                CssClass.Add("viewMode");

                HtmlGenericControlInternal stlyewrapper = new HtmlGenericControlInternal();
                stlyewrapper.TagName = "div";
                stlyewrapper.Attributes.Add("class", "stylewrapper boxing");
                stlyewrapper.Attributes.Add("style", "overflow:hidden;");
                Attributes.Add("style", "overflow:hidden;");


                HtmlGenericControlInternal divChart = new HtmlGenericControlInternal();
                divChart.TagName = "div";
                // Carries the GUID-based id, so the empty div can be located from the outer
                // element's id.
                divChart.Attributes.Add("id", id + "_ChartDiv");

                divChart.InnerHtml = "<input id=\"" + divChart.ID + "_ClientState\" name=\"" + divChart.ID + "_ClientState\" type=\"hidden\" />";
                stlyewrapper.Controls.Add(divChart);

                Attributes.Add("style", string.Format("overflow:hidden; height:{0}", Height));
                Controls.Add(stlyewrapper);
            }
            //call base method to render 
            base.CreateChildControls();
            // Script registration happens only in design mode, matching the branch that turned off
            // the chart's embedded scripts. ScriptManager.GetCurrent returns null when the page
            // has no ScriptManager, so the design page must host one.
            if (State == ControlState.Design)
            {
                System.Web.UI.ScriptManager sm = System.Web.UI.ScriptManager.GetCurrent(this.Page);
                // The three references are the Telerik core script, its jQuery plugins and the
                // HtmlChart script, all loaded from the Telerik.Web.UI assembly.
                sm.Scripts.Add(new System.Web.UI.ScriptReference("Telerik.Web.UI.Common.Core.js", "Telerik.Web.UI"));
                sm.Scripts.Add(new System.Web.UI.ScriptReference("Telerik.Web.UI.Common.jQueryPlugins.js", "Telerik.Web.UI"));
                sm.Scripts.Add(new System.Web.UI.ScriptReference("Telerik.Web.UI.HtmlChart.RadHtmlChart.js", "Telerik.Web.UI"));
            }
        }
    }
}
