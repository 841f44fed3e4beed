/*
 * Defines a server-side chart control whose settings are stored as named options. Drawing is left
 * to the client scripts and stylesheets declared as embedded resources. Each public property pairs
 * GetOption and SetOption on one camel-case key with a fallback value, so the class keeps no
 * fields of its own. RenderAttributes writes data attributes for the control state and for whether
 * a service object is bound, then defers to the base class. CreateChildControls builds the markup:
 * an optional preview iframe, the chart container (wrapped in a header template when the header is
 * shown), hidden theme reference nodes, an overlay and, outside preview, a loader.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Configuration;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// The attributes name embedded resources by their full manifest path, so renaming or moving a
    /// script, stylesheet or XML file means updating the string here as well. The ClientTemplate
    /// entry declares "ControlWrapper" with TemplateBehaviour.MergeControl. CreateChildControls
    /// later asks for that same name and behaviour through GetTemplate when it wraps the chart in a
    /// header, so the two must stay identical.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.kendo.custom.min.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.Style.kendo.common.min.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.Style.kendo.default.min.css")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.EventUtil106.js")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Install_Scripts.GenericChartRegister.xml")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.GenericChart")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.GenericChart.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Scripts.GenericChartType.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Style.GenericChartBase.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Scripts.Style.GenericChart.ControlPack.css")]
    [ClientTemplate("ControlWrapper", TemplateBehaviour.MergeControl)]
    public class GenericChart : ControlPackBase
    {
        /// <summary>
        /// Passes the widget name straight to ControlPackBase. manualLoad defaults to false here,
        /// whereas the parameterless constructor passes true.
        /// </summary>
        public GenericChart(string widget, bool manualLoad = false)
            : base(widget, manualLoad)
        {
        }

        /// <summary>
        /// Overload that hands the base class a tag string instead of the manualLoad flag. The
        /// shown code does not use the tag itself.
        /// </summary>
        public GenericChart(string widget, string tag)
            : base(widget, tag)
        {
        }

        /// <summary>
        /// Parameterless form used when no widget name is supplied: it fixes the widget to
        /// "SFCGenericChart" and sets manualLoad to true.
        /// </summary>
        public GenericChart() : base("SFCGenericChart", true)
        {
        }

        /// <summary>
        /// Expression-bodied, so every read builds a fresh two-item array. Property includes are
        /// flagged for both runtime and design time. The Controls include sets only
        /// IncludeDesignTime, leaving IncludeRuntime at its default.
        /// </summary>
        public override ClientIncludeItem[] ClientTypeIncludes => new[] {
                new ClientIncludeItem() { Type = IncludeType.Properties, IncludeRuntime = true, IncludeDesignTime = true },
                new ClientIncludeItem() { Type = IncludeType.Controls, IncludeDesignTime = true }
            };

        /// <summary>
        /// Data source type.
        /// </summary>
        public string DataSourceType { get { return this.GetOption<string>("dataSourceType", string.Empty); } set { this.SetOption("dataSourceType", value, string.Empty); } }

        /// <summary>
        /// Method that returns a data collection of values sorted by category and series.
        /// </summary>
        public string AssociationMethod { get { return this.GetOption<string>("associationMethod", string.Empty); } set { this.SetOption("associationMethod", value, string.Empty); } }

        /// <summary>
        /// Service object that returns a data collection of values sorted by category and series.
        /// </summary>
        public string AssociationSO { get { return this.GetOption<string>("associationSO", string.Empty); } set { this.SetOption("associationSO", value, string.Empty); } }

        /// <summary>
        /// Gets or sets Header Label
        /// </summary>
        public string HeaderText { get { return this.GetOption("headerText", string.Empty); } set { this.SetOption("headerText", value, string.Empty); } }

        /// <summary>
        /// Header Visible
        /// </summary>
        public bool HeaderVisible { get { return this.GetOption("headerVisible", true); } set { this.SetOption<bool>("headerVisible", value, true); } }

        /// <summary>
        /// Watermark Text
        /// </summary>
        public string WatermarkText { get { return this.GetOption("watermarkText", string.Empty); } set { this.SetOption("watermarkText", value, string.Empty); } }

        /// <summary>
        /// Control Value
        /// </summary>
        public string ControlValue { get { return this.GetOption("controlValue", string.Empty); } set { this.SetOption("controlValue", value, string.Empty); } }

        /// <summary>
        /// Category Value
        /// </summary>
        public string CategoryValue { get { return this.GetOption("categoryValue", string.Empty); } set { this.SetOption("categoryValue", value, string.Empty); } }

        /// <summary>
        /// Series Value
        /// </summary>
        public string SeriesValue { get { return this.GetOption("seriesValue", string.Empty); } set { this.SetOption("seriesValue", value, string.Empty); } }

        /// <summary>
        /// Data Point Count
        /// </summary>
        public int DataPointCount { get { return this.GetOption("dataPointCount", 0); } set { this.SetOption("dataPointCount", value, 0); } }

        /// <summary>
        /// Category Count
        /// </summary>
        public int CategoryCount { get { return this.GetOption("categoryCount", 0); } set { this.SetOption("categoryCount", value, 0); } }

        /// <summary>
        /// Same pattern as the surrounding properties: key "seriesCount" with fallback 0. The
        /// getter and setter each repeat the key and the fallback, so when editing one accessor
        /// keep both literals in step with the other.
        /// </summary>
        public int SeriesCount { get { return this.GetOption("seriesCount", 0); } set { this.SetOption("seriesCount", value, 0); } }

        /// <summary>
        /// Base Unit
        /// </summary>
        public string CategoryAxisBaseUnit { get { return this.GetOption("categoryAxisBaseUnit", string.Empty); } set { this.SetOption("categoryAxisBaseUnit", value, string.Empty); } }

        /// <summary>
        /// Base Unit Step
        /// </summary>
        public string CategoryAxisBaseUnitStep { get { return this.GetOption("categoryAxisBaseUnitStep", string.Empty); } set { this.SetOption("categoryAxisBaseUnitStep", value, string.Empty); } }

        /// <summary>
        /// Axis Display Name
        /// </summary>
        public string CategoryAxisDisplayName { get { return this.GetOption("categoryAxisDisplayName", string.Empty); } set { this.SetOption("categoryAxisDisplayName", value, string.Empty); } }

        /// <summary>
        /// Justified Text
        /// </summary>
        public bool CategoryAxisJustified { get { return this.GetOption("categoryAxisJustified", false); } set { this.SetOption("categoryAxisJustified", value, false); } }
        /// <summary>
        /// Date Format
        /// </summary>
        public string CategoryAxisLabelDateFormatDays { get { return this.GetOption("categoryAxisLabelDateFormatDays", string.Empty); } set { this.SetOption("categoryAxisLabelDateFormatDays", value, string.Empty); } }

        /// <summary>
        /// Date Format
        /// </summary>
        public string CategoryAxisLabelDateFormatHours { get { return this.GetOption("categoryAxisLabelDateFormatHours", string.Empty); } set { this.SetOption("categoryAxisLabelDateFormatHours", value, string.Empty); } }

        /// <summary>
        /// Date Format
        /// </summary>
        public string CategoryAxisLabelDateFormatMonths { get { return this.GetOption("categoryAxisLabelDateFormatMonths", string.Empty); } set { this.SetOption("categoryAxisLabelDateFormatMonths", value, string.Empty); } }

        /// <summary>
        /// Date Format
        /// </summary>
        public string CategoryAxisLabelDateFormatWeeks { get { return this.GetOption("categoryAxisLabelDateFormatWeeks", string.Empty); } set { this.SetOption("categoryAxisLabelDateFormatWeeks", value, string.Empty); } }

        /// <summary>
        /// Date Format
        /// </summary>
        public string CategoryAxisLabelDateFormatYears { get { return this.GetOption("categoryAxisLabelDateFormatYears", string.Empty); } set { this.SetOption("categoryAxisLabelDateFormatYears", value, string.Empty); } }

        /// <summary>
        /// Label Format
        /// </summary>
        public string CategoryAxisLabelFormat { get { return this.GetOption("categoryAxisLabelFormat", string.Empty); } set { this.SetOption("categoryAxisLabelFormat", value, string.Empty); } }

        /// <summary>
        /// Label Rotation
        /// </summary>
        public string CategoryAxisLabelRotation { get { return this.GetOption("categoryAxisLabelRotation", string.Empty); } set { this.SetOption("categoryAxisLabelRotation", value, string.Empty); } }

        /// <summary>
        /// Axis Label Step
        /// </summary>
        public int CategoryAxisLabelStep { get { return this.GetOption("categoryAxisLabelStep", 1); } set { this.SetOption("categoryAxisLabelStep", value, 1); } }

        /// <summary>
        /// Axis Label Visible
        /// </summary>
        public bool CategoryAxisLabelVisible { get { return this.GetOption("categoryAxisLabelVisible", true); } set { this.SetOption("categoryAxisLabelVisible", value, true); } }

        /// <summary>
        /// Major Grid Lines
        /// </summary>
        public bool CategoryAxisMajorGridLinesVisible { get { return this.GetOption("categoryAxisMajorGridLinesVisible", true); } set { this.SetOption("categoryAxisMajorGridLinesVisible", value, true); } }

        /// <summary>
        /// Minor Grid Lines
        /// </summary>
        public bool CategoryAxisMinorGridLinesVisible { get { return this.GetOption("categoryAxisMinorGridLinesVisible", true); } set { this.SetOption("categoryAxisMinorGridLinesVisible", value, true); } }

        /// <summary>
        /// Max Date Groups
        /// </summary>
        public int CategoryAxisMaxDateGroups { get { return this.GetOption("categoryAxisMaxDateGroups", 0); } set { this.SetOption("categoryAxisMaxDateGroups", value, 0); } }

        /// <summary>
        /// Axis Property
        /// </summary>
        public string CategoryAxisProperty { get { return this.GetOption("categoryAxisProperty", string.Empty); } set { this.SetOption("categoryAxisProperty", value, string.Empty); } }

        /// <summary>
        /// Reverse Data Flow
        /// </summary>
        public bool CategoryAxisReverse { get { return this.GetOption("categoryAxisReverse", false); } set { this.SetOption("categoryAxisReverse", value, false); } }

        /// <summary>
        /// Axis Title
        /// </summary>
        public string CategoryAxisTitle { get { return this.GetOption("categoryAxisTitle", string.Empty); } set { this.SetOption("categoryAxisTitle", value, string.Empty); } }

        /// <summary>
        /// Title Position
        /// </summary>
        public string CategoryAxisTitlePosition { get { return this.GetOption("categoryAxisTitlePosition", string.Empty); } set { this.SetOption("categoryAxisTitlePosition", value, string.Empty); } }

        /// <summary>
        /// Title Rotation
        /// </summary>
        public string CategoryAxisTitleRotation { get { return this.GetOption("categoryAxisTitleRotation", string.Empty); } set { this.SetOption("categoryAxisTitleRotation", value, string.Empty); } }

        /// <summary>
        /// Title Visible
        /// </summary>
        public bool CategoryAxisTitleVisible { get { return this.GetOption("categoryAxisTitleVisible", true); } set { this.SetOption("categoryAxisTitleVisible", value, true); } }

        /// <summary>
        /// Axis Type
        /// </summary>
        public string CategoryAxisType { get { return this.GetOption("categoryAxisType", string.Empty); } set { this.SetOption("categoryAxisType", value, string.Empty); } }

        /// <summary>
        /// Start Weekday
        /// </summary>
        public int CategoryAxisWeekStartDay { get { return this.GetOption("categoryAxisWeekStartDay", 0); } set { this.SetOption("categoryAxisWeekStartDay", value, 0); } }

        /// <summary>
        /// Axis Minimum
        /// </summary>
        public string CategoryAxisMin { get { return this.GetOption("categoryAxisMin", string.Empty); } set { this.SetOption("categoryAxisMin", value, string.Empty); } }

        /// <summary>
        /// Axis Maximum
        /// </summary>
        public string CategoryAxisMax { get { return this.GetOption("categoryAxisMax", string.Empty); } set { this.SetOption("categoryAxisMax", value, string.Empty); } }

        /// <summary>
        /// Chart Type
        /// </summary>
        public string ChartType { get { return this.GetOption("chartType", string.Empty); } set { this.SetOption("chartType", value, string.Empty); } }

        /// <summary>
        /// Stack Series
        /// </summary>
        public bool ChartStack { get { return this.GetOption("chartStack", false); } set { this.SetOption("chartStack", value, false); } }

        /// <summary>
        /// Stack Type
        /// </summary>
        public string ChartStackType { get { return this.GetOption("chartStackType", string.Empty); } set { this.SetOption("chartStackType", value, string.Empty); } }

        /// <summary>
        /// Zoomable
        /// </summary>
        public bool ChartZoomable { get { return this.GetOption("chartZoomable", false); } set { this.SetOption("chartZoomable", value, false); } }

        /// <summary>
        /// Pannable
        /// </summary>
        public bool ChartPannable { get { return this.GetOption("chartPannable", false); } set { this.SetOption("chartPannable", value, false); } }

        /// <summary>
        /// Horizontal Alignment
        /// </summary>
        public string LegendHorizontalAlignment { get { return this.GetOption("legendHorizontalAlignment", string.Empty); } set { this.SetOption("legendHorizontalAlignment", value, string.Empty); } }

        /// <summary>
        /// Orientation
        /// </summary>
        public string LegendOrientation { get { return this.GetOption("legendOrientation", string.Empty); } set { this.SetOption("legendOrientation", value, string.Empty); } }

        /// <summary>
        /// Position
        /// </summary>
        public string LegendPosition { get { return this.GetOption("legendPosition", string.Empty); } set { this.SetOption("legendPosition", value, string.Empty); } }

        /// <summary>
        /// Reverse Order
        /// </summary>
        public bool LegendReverse { get { return this.GetOption("legendReverse", false); } set { this.SetOption("legendReverse", value, false); } }

        /// <summary>
        /// Visible
        /// </summary>
        public bool LegendVisible { get { return this.GetOption("legendVisible", true); } set { this.SetOption("legendVisible", value, true); } }

        /// <summary>
        /// Series Aggregate
        /// </summary>
        public string SeriesAggregate { get { return this.GetOption("seriesAggregate", string.Empty); } set { this.SetOption("seriesAggregate", value, string.Empty); } }

        /// <summary>
        /// Series Display Name
        /// </summary>
        public string SeriesDisplayName { get { return this.GetOption("seriesDisplayName", string.Empty); } set { this.SetOption("seriesDisplayName", value, string.Empty); } }

        /// <summary>
        /// Series Gap
        /// </summary>
        public double SeriesGap { get { return this.GetOption("seriesGap", 1.5); } set { this.SetOption("seriesGap", value, 1.5); } }

        /// <summary>
        /// Series Property
        /// </summary>
        public string SeriesProperty { get { return this.GetOption("seriesProperty", string.Empty); } set { this.SetOption("seriesProperty", value, string.Empty); } }

        /// <summary>
        /// Series Spacing
        /// </summary>
        public double SeriesSpacing { get { return this.GetOption("seriesSpacing", 0.4); } set { this.SetOption("seriesSpacing", value, 0.4); } }

        /// <summary>
        /// Series Markers
        /// </summary>
        public bool SeriesMarkersVisible { get { return this.GetOption("seriesMarkersVisible", false); } set { this.SetOption("seriesMarkersVisible", value, false); } }

        /// <summary>
        /// Marker Size
        /// </summary>
        public int SeriesMarkerSize { get { return this.GetOption("seriesMarkerSize", 6); } set { this.SetOption("seriesMarkerSize", value, 6); } }

        /// <summary>
        /// Area Line
        /// </summary>
        public bool SeriesAreaLineVisible { get { return this.GetOption("seriesAreaLineVisible", false); } set { this.SetOption("seriesAreaLineVisible", value, false); } }

        /// <summary>
        /// Area Line Size
        /// </summary>
        public int SeriesAreaLineSize { get { return this.GetOption("seriesAreaLineSize", 2); } set { this.SetOption("seriesAreaLineSize", value, 2); } }

        /// <summary>
        /// Area Gradient Color
        /// </summary>
        public bool SeriesAreaGradientColor { get { return this.GetOption("seriesAreaGradientColor", false); } set { this.SetOption("seriesAreaGradientColor", value, false); } }

        /// <summary>
        /// Title Text
        /// </summary>
        public string Title { get { return this.GetOption("title", string.Empty); } set { this.SetOption("title", value, string.Empty); } }

        /// <summary>
        /// Horizontal Alignment
        /// </summary>
        public string TitleHorizontalAlignment { get { return this.GetOption("titleHorizontalAlignment", string.Empty); } set { this.SetOption("titleHorizontalAlignment", value, string.Empty); } }

        /// <summary>
        /// Vertical Alignment
        /// </summary>
        public string TitleVerticalAlignment { get { return this.GetOption("titleVerticalAlignment", string.Empty); } set { this.SetOption("titleVerticalAlignment", value, string.Empty); } }

        /// <summary>
        /// Title Visible
        /// </summary>
        public bool TitleVisible { get { return this.GetOption("titleVisible", false); } set { this.SetOption("titleVisible", value, false); } }

        /// <summary>
        /// Tooltip Visible
        /// </summary>
        public bool TooltipVisible { get { return this.GetOption("tooltipVisible", false); } set { this.SetOption("tooltipVisible", value, false); } }

        /// <summary>
        /// Display Animations
        /// </summary>
        public bool Transitions { get { return this.GetOption("transitions", true); } set { this.SetOption("transitions", value, true); } }

        /// <summary>
        /// Axis Display Name
        /// </summary>
        public string ValueAxisDisplayName { get { return this.GetOption("valueAxisDisplayName", string.Empty); } set { this.SetOption("valueAxisDisplayName", value, string.Empty); } }

        /// <summary>
        /// Label Format
        /// </summary>
        public string ValueAxisLabelFormat { get { return this.GetOption("valueAxisLabelFormat", string.Empty); } set { this.SetOption("valueAxisLabelFormat", value, string.Empty); } }

        /// <summary>
        /// Label Rotation
        /// </summary>
        public string ValueAxisLabelRotation { get { return this.GetOption("valueAxisLabelRotation", string.Empty); } set { this.SetOption("valueAxisLabelRotation", value, string.Empty); } }

        /// <summary>
        /// Axis Label Step
        /// </summary>
        public int ValueAxisLabelStep { get { return this.GetOption("valueAxisLabelStep", 1); } set { this.SetOption("valueAxisLabelStep", value, 1); } }

        /// <summary>
        /// Axis Label Visible
        /// </summary>
        public bool ValueAxisLabelVisible { get { return this.GetOption("valueAxisLabelVisible", true); } set { this.SetOption("valueAxisLabelVisible", value, true); } }

        /// <summary>
        /// Major Grid Lines
        /// </summary>
        public bool ValueAxisMajorGridLinesVisible { get { return this.GetOption("valueAxisMajorGridLinesVisible", true); } set { this.SetOption("valueAxisMajorGridLinesVisible", value, true); } }

        /// <summary>
        /// Minor Grid Lines
        /// </summary>
        public bool ValueAxisMinorGridLinesVisible { get { return this.GetOption("valueAxisMinorGridLinesVisible", true); } set { this.SetOption("valueAxisMinorGridLinesVisible", value, true); } }

        /// <summary>
        /// Reverse Data Flow
        /// </summary>
        public bool ValueAxisReverse { get { return this.GetOption("valueAxisReverse", false); } set { this.SetOption("valueAxisReverse", value, false); } }

        /// <summary>
        /// Axis Title
        /// </summary>
        public string ValueAxisTitle { get { return this.GetOption("valueAxisTitle", string.Empty); } set { this.SetOption("valueAxisTitle", value, string.Empty); } }

        /// <summary>
        /// Title Position
        /// </summary>
        public string ValueAxisTitlePosition { get { return this.GetOption("valueAxisTitlePosition", string.Empty); } set { this.SetOption("valueAxisTitlePosition", value, string.Empty); } }

        /// <summary>
        /// Title Rotation
        /// </summary>
        public string ValueAxisTitleRotation { get { return this.GetOption("valueAxisTitleRotation", string.Empty); } set { this.SetOption("valueAxisTitleRotation", value, string.Empty); } }

        /// <summary>
        /// Title Visible
        /// </summary>
        public bool ValueAxisTitleVisible { get { return this.GetOption("valueAxisTitleVisible", true); } set { this.SetOption("valueAxisTitleVisible", value, true); } }

        /// <summary>
        /// Value Axis Property
        /// </summary>
        public string ValueAxisProperty { get { return this.GetOption("valueAxisProperty", string.Empty); } set { this.SetOption("valueAxisProperty", value, string.Empty); } }

        /// <summary>
        /// Axis Type
        /// </summary>
        public string ValueAxisType { get { return this.GetOption("valueAxisType", string.Empty); } set { this.SetOption("valueAxisType", value, string.Empty); } }

        /// <summary>
        /// Axis Minimum
        /// </summary>
        public string ValueAxisMin { get { return this.GetOption("valueAxisMin", string.Empty); } set { this.SetOption("valueAxisMin", value, string.Empty); } }

        /// <summary>
        /// Axis Maximum
        /// </summary>
        public string ValueAxisMax { get { return this.GetOption("valueAxisMax", string.Empty); } set { this.SetOption("valueAxisMax", value, string.Empty); } }

        /// <summary>
        /// No summary is attached, but it follows the shared pattern: boolean option
        /// "valueAxisForceConsistentUnits" with false as the fallback in both accessors.
        /// </summary>
        public bool ValueAxisForceConsistentUnits { get { return this.GetOption("valueAxisForceConsistentUnits", false); } set { this.SetOption("valueAxisForceConsistentUnits", value, false); } }

        /// <summary>
        /// Boolean option "valueLabelsVisible", false by default in getter and setter. It is
        /// separate from ValueLabelPosition and ValueLabelFormat, which keep their own keys.
        /// </summary>
        public bool ValueLabelsVisible { get { return this.GetOption("valueLabelsVisible", false); } set { this.SetOption("valueLabelsVisible", value, false); } }

        /// <summary>
        /// Label Position
        /// </summary>
        public string ValueLabelPosition { get { return this.GetOption("valueLabelPosition", string.Empty); } set { this.SetOption("valueLabelPosition", value, string.Empty); } }

        /// <summary>
        /// Friendly Durations
        /// </summary>
        public bool ValueFriendlyDurations { get { return this.GetOption("valueFriendlyDurations", false); } set { this.SetOption("valueFriendlyDurations", value, false); } }

        /// <summary>
        /// Point Friendly Durations
        /// </summary>
        public bool ValuePointFriendlyDurations { get { return this.GetOption("valuePointFriendlyDurations", false); } set { this.SetOption("valuePointFriendlyDurations", value, false); } }

        /// <summary>
        /// Input Unit
        /// </summary>
        public string ValueInputUnit { get { return this.GetOption("valueInputUnit", string.Empty); } set { this.SetOption("valueInputUnit", value, string.Empty); } }

        /// <summary>
        /// Input Unit
        /// </summary>
        public string ValuePointInputUnit { get { return this.GetOption("valuePointInputUnit", string.Empty); } set { this.SetOption("valuePointInputUnit", value, string.Empty); } }

        /// <summary>
        /// Display Unit
        /// </summary>
        public string ValueDisplayUnit { get { return this.GetOption("valueDisplayUnit", string.Empty); } set { this.SetOption("valueDisplayUnit", value, string.Empty); } }

        /// <summary>
        /// Display Unit
        /// </summary>
        public string ValuePointDisplayUnit { get { return this.GetOption("valuePointDisplayUnit", string.Empty); } set { this.SetOption("valuePointDisplayUnit", value, string.Empty); } }

        /// <summary>
        /// Label Format
        /// </summary>
        public string ValueLabelFormat { get { return this.GetOption("valueLabelFormat", string.Empty); } set { this.SetOption("valueLabelFormat", value, string.Empty); } }

        /// <summary>
        /// Render the attribute for the control
        /// </summary>
        /// <param name="writer">HtmlTextWriter</param>
        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            // ControlState is turned into lower-case text. For example, ControlState.Design
            // becomes "design", which is the form written into data-state.
            string sState = this.State.ToString().ToLower();
            // The builder starts with a single space so that the attributes written here are
            // separated from whatever the writer has already emitted for the element.
            var strBuilder = new StringBuilder(" ");
            // Each AppendFormat adds one attribute wrapped in single quotes. The state text comes
            // from the enum name, so it contains no quote characters.
            strBuilder.AppendFormat("data-state='{0}'", sState);
            // The bound flag depends only on AssociationSO. An unset option (empty string) yields
            // False, and any non-empty name yields True, whatever DataSourceType or
            // AssociationMethod hold. The bool is formatted with its default ToString, so the
            // attribute value is "True" or "False".
            strBuilder.AppendFormat("data-isBinded='{0}'", !string.IsNullOrEmpty(AssociationSO));

            // Only design state receives an explicit id attribute. In other states no id is
            // written from this method.
            if (this.State == ControlState.Design)
            {
                // In design state the id is a new Guid, so each instance rendered in design state
                // gets its own value.
                Guid tmpId = Guid.NewGuid();
                // A new Guid is generated on every call. Rendering the same control twice in
                // design state therefore gives two different ids, and nothing can depend on the id
                // staying the same between renders.
                strBuilder.AppendFormat("id='{0}'", tmpId);
            }

            // The custom attributes are written first. base.RenderAttributes then adds its own
            // attributes after them on the same element.
            writer.Write(strBuilder.ToString());
            // These are the DefaultAttributes provided by the control
            base.RenderAttributes(writer);
        }

        /// <summary>
        /// Create and render child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            // Outer wrapper that always ends up in this.Controls. Its two classes are joined with
            // a space to give "stylewrapper GenericChartControlContainer".
            var container = new PanelInternal()
            {
                CssClass = string.Join(" ", "stylewrapper", "GenericChartControlContainer")
            };
            // Inner element for the chart. When IsAnimationDisabled returns true the class becomes
            // "GenericChartContainer disableAnimations". Otherwise the join with an empty string
            // leaves "GenericChartContainer " with a trailing space.
            var inner = new PanelInternal()
            {
                CssClass = string.Join(" ", "GenericChartContainer", IsAnimationDisabled() ? "disableAnimations" : "")
            };

            // Preview handling runs before the container is added. As a result, the iframe comes
            // ahead of the chart in the rendered child order.
            if (this.State == ControlState.Preview)
            {
                // HtmlGenericControlInternal is given the tag name "iframe", so it renders as an
                // iframe element rather than as a generic tag.
                var iframe = new HtmlGenericControlInternal
                {
                    TagName = "iframe"
                };
                // The "loadEditor" class is the only marker this code puts on the iframe.
                iframe.Attributes.Add("class", "loadEditor");
                // When the iframe finishes loading, the browser runs the client-side previewLoad
                // function and passes the iframe element itself as the argument.
                iframe.Attributes.Add("onLoad", "SourceCode.Forms.Controls.Web.ControlPack.GenericChart.previewLoad(this)");
                // Added directly to the control's own children, not to the chart container.
                this.Controls.Add(iframe);
                // Adds "disabled designtime" as one joined string to the control's own CssClass
                // collection, marking the whole control during preview.
                this.CssClass.Add(string.Join(" ", "disabled", "designtime"));
            }

            //Check if we need to add the header
            if (HeaderVisible == true)
            {
                // With the header shown, the inner panel is rendered to an HTML string rather than
                // being added as a child control. Its markup is fixed at this moment, so any later
                // change to inner would not appear in the output.
                var sb = new StringBuilder();
                // The StringWriter writes into sb. The nested using blocks dispose the
                // HtmlTextWriter first and the StringWriter second, after which sb holds the inner
                // markup.
                using (var tw = new StringWriter(sb))
                {
                    // The HtmlTextWriter wraps the StringWriter so that RenderControl can write
                    // markup into the StringBuilder.
                    using (var htw = new HtmlTextWriter(tw))
                    {
                        // Renders inner on its own, outside the page's normal render pass, because
                        // it is not yet part of any control tree.
                        inner.RenderControl(htw);
                    }
                }
                // Must use the same name and behaviour as the ClientTemplate attribute on the
                // class, or the wrapper template will not match.
                var wrapperTemplate = this.GetTemplate("ControlWrapper", TemplateBehaviour.MergeControl);
                // The WrapperBody token receives the rendered chart markup, so the chart ends up
                // inside the template's body.
                wrapperTemplate.SetToken("WrapperBody", sb.ToString());
                // The HeaderTitle token receives HeaderText as-is. When no header text is set, it
                // receives the empty fallback.
                wrapperTemplate.SetToken("HeaderTitle", HeaderText);

                // The parameterless HtmlGenericControl renders as a span. Its InnerHtml is the
                // filled-in template content, emitted as raw markup.
                var placeholder = new HtmlGenericControl
                {
                    InnerHtml = wrapperTemplate.Content
                };
                // In this branch the container holds only the placeholder. The inner panel reaches
                // the page only as text inside the template.
                container.Controls.Add(placeholder);
            }
            else//No need to add the header.
            {
                // Without a header, inner is added as a real child control, so it renders in the
                // normal page pass together with its CSS classes.
                container.Controls.Add(inner);
            }

            // Added after the optional iframe and before the theme nodes, overlay and loader,
            // which fixes their order in the rendered output.
            this.Controls.Add(container);

            //Adding Theme Reference Node
            this.Controls.Add(GetThemeReferenceNodes());


            //In order for modals to show up correctly lets make sure they are all in the root controls
            var overlay = new PanelInternal()
            {
                CssClass = string.Join(" ", "hidden", "disable-overlay")
            };
            // The overlay is a sibling of the chart container at root level, not nested inside it.
            // It starts out carrying the "hidden" class.
            this.Controls.Add(overlay);

            // The loader is left out only in preview state. Design and every other state get it.
            if (this.State != ControlState.Preview)
            {
                // The loader carries "ajaxLoader inner-modal". string.Join with a single argument
                // returns that text unchanged.
                var loader = new PanelInternal()
                {
                    CssClass = string.Join(" ", "ajaxLoader inner-modal")
                };
                // Added last among this method's own children, after the overlay.
                this.Controls.Add(loader);
            }
			// The base implementation runs only after all of this control's children have been
			// added.
			base.CreateChildControls();

        }

        #region Private Helper Functions

        /// <summary>
        /// Builds one hidden wrapper holding fourteen empty panels that differ only by their class
        /// names: twelve numbered colour nodes, one label node and one tooltip node.
        /// </summary>
        private PanelInternal GetThemeReferenceNodes()
        {
            // The "hidden" class keeps the whole group out of view. The "genericChartThemeWrapper"
            // class identifies the group itself.
            var container = new PanelInternal()
            {
                CssClass = string.Join(" ", "genericChartThemeWrapper", "hidden")
            };

            // The loop runs for i from 0 to 11, which gives exactly twelve colour nodes.
            for (var i = 0; i < 12; i++)
            {
                // Each colour node has a numbered class and a shared class. For i = 3, for
                // example, the classes are "genericChartControlColor3 genericChartControlColor".
                var controlColorNode = new PanelInternal()
                {
                    CssClass = $"genericChartControlColor{i} genericChartControlColor"
                };
                // Nodes are appended in index order, so colour 0 comes first and colour 11 comes
                // last in the markup.
                container.Controls.Add(controlColorNode);
            }

            // A single label node follows the twelve colour nodes.
            var controlLabelNode = new PanelInternal()
            {
                CssClass = "genericChartControlLabel"
            };
            // Appended after all colour nodes.
            container.Controls.Add(controlLabelNode);

            // A single tooltip node, appended last.
            var controlTooltipNode = new PanelInternal()
            {
                CssClass = "genericChartControlTooltip"
            };
            // Once this node is added, the wrapper holds its fourteen children.
            container.Controls.Add(controlTooltipNode);

            // The caller adds the returned wrapper directly to the control's root children.
            return container;
        }

        /// <summary>
        /// Reads the setting again on every call. CreateChildControls calls this once, while
        /// building the inner panel's class.
        /// </summary>
        private bool IsAnimationDisabled()
        {
            // A missing key falls back to "false". bool.TryParse ignores case and surrounding
            // whitespace, so " True " yields true. A value it cannot parse, such as "1" or "yes",
            // makes TryParse fail and leaves the out variable false.
            bool.TryParse(ConfigurationManager.AppSettings["Forms.Controls.Web.ControlPack.AnimationsDisabled"] ?? "false", out var animationDisabled);

            // The result is true only when the setting parses as true. Any other value, including
            // a missing one, keeps animations enabled.
            return animationDisabled;
        }

        #endregion
    }
}
