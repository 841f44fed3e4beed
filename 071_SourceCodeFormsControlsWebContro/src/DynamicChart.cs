namespace SourceCode.Forms.Controls.Web.ControlPack
{
	using System;
	using System.IO;
	using System.Text;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using SourceCode.Forms.Controls.Web.SDK;
	using SourceCode.Forms.Controls.Web.SDK.Attributes;
	using SourceCode.Forms.Controls.Web.Shared;

	/// <summary>
	/// Dynamic chart renderer
	/// </summary>
	[ControlTypeDefinition(@"SourceCode.Forms.Controls.Web.ControlPack.Resources.Install.Register.xml")]
	[ClientScript(@"SourceCode.Forms.Controls.Web.ControlPack.Resources.Scripts.DynamicChart.js")]
	[ClientScript(@"SourceCode.Forms.Controls.Web.ControlPack.Datasource.DynamicChartDataSourceConfig.js")]
	[ClientResources(@"SourceCode.Forms.Controls.Web.ControlPack.Properties.DynamicChart")]
	public class DynamicChart : KendoUIBase
	{
		public DynamicChart()
			: base("SFCDynamicChart")
		{
		}

		/// <summary>
		/// Type of chart
		/// </summary>
		public string ChartType
		{
			// If no chart type is set, the value falls back to the column type.
			get { return GetOption("chartType", "dynamicChartType-column"); }
			set { SetOption("chartType", value, "dynamicChartType-column"); }
		}

		/// <summary>
		/// Stack type of chart
		/// </summary>
		public string ChartStackType
		{
			get { return GetOption("chartStackType", "dynamicChartStackType-none"); }
			set { SetOption("chartStackType", value, "dynamicChartStackType-none"); }
		}

		/// <summary>
		/// Tooltip visibility
		/// </summary>
		public bool TooltipVisible
		{
			get { return GetOption("tooltipVisible", true); }
			set { SetOption("tooltipVisible", value, true); }
		}

		/// <summary>
		/// The stored default for this option is "text".
		/// </summary>
		public string DataType
		{
			get { return GetOption("dataType", "text"); }
			set { SetOption("dataType", value, "text"); }
		}

		#region Datasource configuration options
		/// <summary>
		/// Associated SmartObject Name
		/// </summary>
		public string AssociationSO
		{
			get { return GetOption("associationSO", string.Empty); }
			set { SetOption("associationSO", value, string.Empty); }
		}

		/// <summary>
		/// Associated SmartObject Method Name
		/// </summary>
		public string AssociationMethod { get; set; }

		/// <summary>
		/// Associated SmartObject Join Property 
		/// </summary>
		public string AssociatedJoinProperty
		{
			get { return GetOption("associatedJoinProperty", string.Empty); }
			set { SetOption("associatedJoinProperty", value, string.Empty); }
		}

		/// <summary>
		/// Default SmartObject Join Property 
		/// </summary>
		public string DefaultSOProperty
		{
			get { return GetOption("defaultSOProperty", string.Empty); }
			set { SetOption("defaultSOProperty", value, string.Empty); }
		}

		/// <summary>
		/// Display SmartObject Name
		/// </summary>
		public string DisplaySO
		{
			get { return GetOption("displaySO", string.Empty); }
			set { SetOption("displaySO", value, string.Empty); }
		}

		/// <summary>
		/// Display SmartObject Method Name
		/// </summary>
		public string DisplayMethod
		{
			get { return GetOption("displayMethod", string.Empty); }
			set { SetOption("displayMethod", value, string.Empty); }
		}

		/// <summary>
		/// Datasource for category axis 
		/// </summary>
		public string DatasourceCategoryAxis
		{
			get { return GetOption("DatasourceCategoryAxis", string.Empty); }
			// The getter and setter both use the same key, "DatasourceCategoryAxis", which begins
			// with a capital letter unlike most keys in this class.
			set { SetOption("DatasourceCategoryAxis", value, ""); }
		}

		/// <summary>
		/// Datasource for value axis
		/// </summary>
		public string DatasourceValueAxis
		{
			get { return GetOption("DatasourceValueAxis", string.Empty); }
			// The getter and setter both use the key "DatasourceValueAxis" with a capital D.
			set { SetOption("DatasourceValueAxis", value, ""); }
		}

		/// <summary>
		/// Datasource for series
		/// </summary>
		public string DatasourceSeries
		{
			// The key begins with a capital letter, and both accessors use it in the same form.
			get { return GetOption("DatasourceSeries", string.Empty); }
			set { SetOption("DatasourceSeries", value, ""); }
		}
		#endregion

		#region Chart Title

		/// <summary>
		/// Display name of the chart
		/// </summary>
		public string Title
		{
			get { return GetOption("title", string.Empty); }
			set { SetOption("title", value, string.Empty); }
		}

		/// <summary>
		/// Horizontal Alignment of title
		/// </summary>
		public string TitleHorizontalAlignment
		{
			get { return GetOption("titleHorizontalAlignment", "center"); }
			set { SetOption("titleHorizontalAlignment", value, "center"); }
		}

		/// <summary>
		/// Vertical Alignment of title
		/// </summary>
		public string TitleVerticalAlignment
		{
			get { return GetOption("titleVerticalAlignment", "top"); }
			set { SetOption("titleVerticalAlignment", value, "top"); }
		}

		/// <summary>
		/// Visibility of title
		/// </summary>
		public bool TitleVisible
		{
			get { return GetOption("titleVisible", true); }
			set { SetOption("titleVisible", value, true); }
		}

		#endregion

		#region Legend

		/// <summary>
		/// Horizontal Alignment of legend
		/// </summary>
		public string LegendHorizontalAlignment
		{
			get { return GetOption("legendHorizontalAlignment", "center"); }
			set { SetOption("legendHorizontalAlignment", value, "center"); }
		}

		/// <summary>
		/// Orientation of Legend
		/// </summary>
		public string LegendOrientation
		{
			get { return GetOption("legendOrientation", "horizontal"); }
			set { SetOption("legendOrientation", value, "horizontal"); }
		}

		/// <summary>
		/// Position of legend around chart
		/// </summary>
		public string LegendPosition
		{
			get { return GetOption("legendPosition", "bottom"); }
			set { SetOption("legendPosition", value, "bottom"); }
		}

		/// <summary>
		/// Reverse the legend order
		/// </summary>
		public bool LegendReverse
		{
			get { return GetOption("legendReverse", false); }
			set { SetOption("legendReverse", value, false); }
		}

		/// <summary>
		/// Visibility of Chart Legend
		/// </summary>
		public bool LegendVisible
		{
			get { return GetOption("legendVisible", true); }
			set { SetOption("legendVisible", value, true); }
		}

		#endregion

		#region "Category Axis"

		/// <summary>
		/// Category Axis Property Type
		/// </summary>
		public string CategoryAxisColumnType
		{
			get { return GetOption("categoryAxisColumnType", string.Empty); }
			set { SetOption("categoryAxisColumnType", value, string.Empty); }
		}

		/// <summary>
		/// Category Axis Name
		/// </summary>
		public string CategoryAxisDisplayName
		{
			get { return GetOption("categoryAxisDisplayName", string.Empty); }
			set { SetOption("categoryAxisDisplayName", value, string.Empty); }
		}

		/// <summary>
		/// Position the first and last category
		/// </summary>
		public bool CategoryAxisJustified
		{
			get { return GetOption("categoryAxisJustified", false); }
			set { SetOption("categoryAxisJustified", value, false); }
		}

		/// <summary>
		/// Formatting to be used for the axis labels 
		/// </summary>
		public string CategoryAxisLabelFormat
		{
			get { return GetOption("categoryAxisLabelFormat", "{0}"); }
			set { SetOption("categoryAxisLabelFormat", value, "{0}"); }
		}

		/// <summary>
		/// Number of categories to skip before each label
		/// </summary>
		public int CategoryAxisLabelStep
		{
			get { return GetOption("categoryAxisLabelStep", 1); }
			set { SetOption("categoryAxisLabelStep", value, 1); }
		}

		/// <summary>
		/// Visibility of axis labels
		/// </summary>
		public bool CategoryAxisLabelVisible
		{
			get { return GetOption("categoryAxisLabelVisible", true); }
			set { SetOption("categoryAxisLabelVisible", value, true); }
		}

		/// <summary>
		/// Rotation of axis labels
		/// </summary>
		public int CategoryAxisLabelRotation
		{
			get { return GetOption("categoryAxisLabelRotation", 0); }
			set { SetOption("categoryAxisLabelRotation", value, 0); }
		}

		/// <summary>
		/// Visibility of major grid lines
		/// </summary>
		public bool CategoryAxisMajorGridLinesVisible
		{
			get { return GetOption("categoryAxisMajorGridLinesVisible", true); }
			set { SetOption("categoryAxisMajorGridLinesVisible", value, true); }
		}

		/// <summary>
		/// Visibility of minor grid lines
		/// </summary>
		public bool CategoryAxisMinorGridLinesVisible
		{
			get { return GetOption("categoryAxisMinorGridLinesVisible", true); }
			set { SetOption("categoryAxisMinorGridLinesVisible", value, true); }
		}

		/// <summary>
		/// Maximum number of date groups
		/// </summary>
		public int CategoryAxisMaxDateGroups
		{
			get { return GetOption("categoryAxisMaxDateGroups", 0); }
			set { SetOption("categoryAxisMaxDateGroups", value, 0); }
		}

		/// <summary>
		/// Name for the axis category
		/// </summary>
		public string CategoryAxisProperty
		{
			get { return GetOption("categoryAxisProperty", string.Empty); }
			set { SetOption("categoryAxisProperty", value, string.Empty); }
		}

		/// <summary>
		/// Reverse Category Series values (i.e. X => Z, Y => Y, Z => X)
		/// </summary>
		public bool CategoryAxisReverse
		{
			get { return GetOption("categoryAxisReverse", false); }
			set { SetOption("categoryAxisReverse", value, false); }
		}

		/// <summary>
		/// Name rendered along category axis 
		/// </summary>
		public string CategoryAxisTitle
		{
			get { return GetOption("categoryAxisTitle", string.Empty); }
			set { SetOption("categoryAxisTitle", value, string.Empty); }
		}

		/// <summary>
		///  Vertical Alignment of the axis title
		/// </summary>
		public string CategoryAxisTitlePosition
		{
			get { return GetOption("categoryAxisTitlePosition", "center"); }
			set { SetOption("categoryAxisTitlePosition", value, "center"); }
		}

		/// <summary>
		/// Visibility of axis title
		/// </summary>
		public bool CategoryAxisTitleVisible
		{
			get { return GetOption("categoryAxisTitleVisible", false); }
			set { SetOption("categoryAxisTitleVisible", value, false); }
		}

		/// <summary>
		/// Type of axis category, pass date for time series
		/// </summary>
		public string CategoryAxisType
		{
			get { return GetOption("categoryAxisType", "category"); }
			set { SetOption("categoryAxisType", value, "category"); }
		}

		/// <summary>
		/// Starting value of the axis range
		/// </summary>
		public string CategoryAxisMin
		{
			get { return GetOption("categoryAxisMin", string.Empty); }
			set { SetOption("categoryAxisMin", value, string.Empty); }
		}

		/// <summary>
		/// Ending value of the axis range
		/// </summary>
		public string CategoryAxisMax
		{
			get { return GetOption("categoryAxisMax", string.Empty); }
			set { SetOption("categoryAxisMax", value, string.Empty); }
		}

		#endregion

		#region Value Axis

		/// <summary>
		/// Name for the axis value
		/// </summary>
		public string ValueAxisDisplayName
		{
			get { return GetOption("valueAxisDisplayName", string.Empty); }
			set { SetOption("valueAxisDisplayName", value, string.Empty); }
		}

		/// <summary>
		/// Formatting to be used for the axis labels
		/// </summary>
		public string ValueAxisLabelFormat
		{
			get { return GetOption("valueAxisLabelFormat", "{0}"); }
			set { SetOption("valueAxisLabelFormat", value, "{0}"); }
		}

		/// <summary>
		/// Number of values to skip before each label
		/// </summary>
		public int ValueAxisLabelStep
		{
			get { return GetOption("valueAxisLabelStep", 1); }
			set { SetOption("valueAxisLabelStep", value, 1); }
		}

		/// <summary>
		/// Visibility of axis labels
		/// </summary>
		public bool ValueAxisLabelVisible
		{
			get { return GetOption("valueAxisLabelVisible", true); }
			set { SetOption("valueAxisLabelVisible", value, true); }
		}

		/// <summary>
		/// Rotation of axis labels
		/// </summary>
		public int ValueAxisLabelRotation
		{
			get { return GetOption("valueAxisLabelRotation", 0); }
			set { SetOption("valueAxisLabelRotation", value, 0); }
		}

		/// <summary>
		/// Visibility of major grid lines
		/// </summary>
		public bool ValueAxisMajorGridLinesVisible
		{
			get { return GetOption("valueAxisMajorGridLinesVisible", true); }
			set { SetOption("valueAxisMajorGridLinesVisible", value, true); }
		}

		/// <summary>
		/// Visibility of minor grid lines
		/// </summary>
		public bool ValueAxisMinorGridLinesVisible
		{
			get { return GetOption("valueAxisMinorGridLinesVisible", true); }
			set { SetOption("valueAxisMinorGridLinesVisible", value, true); }
		}

		/// <summary>
		/// Reverse value series (i.e. X => Z, Y => Y, Z => X)
		/// </summary>
		public bool ValueAxisReverse
		{
			get { return GetOption("valueAxisReverse", false); }
			set { SetOption("valueAxisReverse", value, false); }
		}

		/// <summary>
		/// Column name rendered along value axis
		/// </summary>
		public string ValueAxisTitle
		{
			get { return GetOption("valueAxisTitle", string.Empty); }
			set { SetOption("valueAxisTitle", value, string.Empty); }
		}

		/// <summary>
		///  Vertical Alignment of the axis title
		/// </summary>
		public string ValueAxisTitlePosition
		{
			get { return GetOption("valueAxisTitlePosition", "center"); }
			set { SetOption("valueAxisTitlePosition", value, "center"); }
		}

		/// <summary>
		/// Visibility of axis title
		/// </summary>
		public bool ValueAxisTitleVisible
		{
			get { return GetOption("valueAxisTitleVisible", false); }
			set { SetOption("valueAxisTitleVisible", value, false); }
		}

		/// <summary>
		/// Name for the axis value
		/// </summary>
		public string ValueAxisProperty
		{
			get { return GetOption("valueAxisProperty", string.Empty); }
			set { SetOption("valueAxisProperty", value, string.Empty); }
		}

		/// <summary>
		/// Type of value axis
		/// </summary>
		public string ValueAxisType
		{
			get { return GetOption("valueAxisType", "numeric"); }
			set { SetOption("valueAxisType", value, "numeric"); }
		}

		/// <summary>
		/// Starting value of the axis range
		/// </summary>
		public string ValueAxisMin
		{
			get { return GetOption("valueAxisMin", string.Empty); }
			set { SetOption("valueAxisMin", value, string.Empty); }
		}

		/// <summary>
		/// Ending value of the axis range
		/// </summary>
		public string ValueAxisMax
		{
			get { return GetOption("valueAxisMax", string.Empty); }
			set { SetOption("valueAxisMax", value, string.Empty); }
		}

		#endregion

		#region "Series"

		/// <summary>
		/// Value label visibility
		/// </summary>
		public bool ValueLabelsVisible
		{
			get { return GetOption("valueLabelsVisible", false); }
			set { SetOption("valueLabelsVisible", value, false); }
		}

		/// <summary>
		/// Value label placement
		/// </summary>
		public string ValueLabelPosition
		{
			get { return GetOption("valueLabelPosition", "insideEnd"); }
			set { SetOption("valueLabelPosition", value, "insideEnd"); }
		}

		/// <summary>
		/// Formatting to be applied to value label
		/// </summary>
		public string ValueLabelFormat
		{
			get { return GetOption("valueLabelFormat", "{0}"); }
			set { SetOption("valueLabelFormat", value, "{0}"); }
		}

		/// <summary>
		/// Gap between clusters of categories 
		/// </summary>
		public double SeriesGap
		{
			// Both the gap and the spacing below are stored as doubles, with defaults of 1.5 and
			// 0.4.
			get { return GetOption("seriesGap", 1.5); }
			set { SetOption("seriesGap", value, 1.5); }
		}

		/// <summary>
		/// Gap between items within a cluster
		/// </summary>
		public double SeriesSpacing
		{
			get { return GetOption("seriesSpacing", 0.4); }
			set { SetOption("seriesSpacing", value, 0.4); }
		}

		/// <summary>
		/// Visibility of data markers for line, area and scatter series.
		/// </summary>
		public bool SeriesMarkersVisible
		{
			get { return GetOption("seriesMarkersVisible", true); }
			set { SetOption("seriesMarkersVisible", value, true); }
		}

		/// <summary>
		/// Size of data markers for line, area and scatter series.
		/// </summary>
		public int SeriesMarkerSize
		{
			get { return GetOption("seriesMarkerSize", 6); }
			set { SetOption("seriesMarkerSize", value, 6); }
		}

		/// <summary>
		/// Visibility of solid border line in area series.
		/// </summary>
		public bool SeriesAreaLineVisible
		{
			get { return GetOption("seriesAreaLineVisible", false); }
			set { SetOption("seriesAreaLineVisible", value, false); }
		}

		/// <summary>
		/// Thickness of AreaLine 
		/// </summary>
		public int SeriesAreaLineSize
		{
			get { return GetOption("seriesAreaLineSize", 2); }
			set { SetOption("seriesAreaLineSize", value, 2); }
		}

		#endregion

		#region Others

		#region Background Style
		/// <summary>
		/// Background style of the chart
		/// </summary>
		public string BackgroundStyle
		{
			// The key is spelled entirely in lower case ("backgroundstyle"), unlike the camel-case
			// keys used elsewhere.
			get { return GetOption("backgroundstyle", "glass"); }
			set { SetOption("backgroundstyle", value, "glass"); }
		}
		#endregion

		/// <summary>
		/// Transition Animation of the Control
		/// </summary>
		public bool Transitions
		{
			get { return GetOption("transitions", true); }
			set { SetOption("transitions", value, true); }
		}

		/// <summary>
		/// An empty string is the default, and the server side renders no text for it.
		/// </summary>
		public string WatermarkText
		{
			get { return GetOption("watermarkText", string.Empty); }
			set { SetOption("watermarkText", value, string.Empty); }
		}
		#endregion



		protected override void RenderAttributes(HtmlTextWriter writer)
		{
			// get control state
			string controlState = State.ToString().ToLower();

			// get control state data attr
			System.Text.StringBuilder controlAttrs = new System.Text.StringBuilder(" ");
			// The string builder starts with a single space so that the attributes written below
			// are separated from the tag name or from whatever the writer emitted before them.
			controlAttrs.AppendFormat("data-state='{0}'", controlState);
			// The width is set as an inline style on every state, before the base attributes
			// render.
			Attributes.CssStyle.Add("width", Width);
			if (State != ControlState.RUNTIME)
			{
				// A new Guid is emitted on every render at design time and in any other
				// non-runtime state, so the id never repeats between renders. It is appended
				// straight after the data-state attribute with no space between them, so both land
				// in one run of text.
				controlAttrs.AppendFormat("id='{0}'", Guid.NewGuid());
			}

			// iframe
			if (State == ControlState.DESIGN)
			{
				HtmlGenericControlInternal iframeNode = new HtmlGenericControlInternal();

				iframeNode.TagName = "iframe";
				iframeNode.Attributes.Add("class", "hidden");
				// When the hidden iframe finishes loading, it starts the client-side
				// SFCDynamicChart plugin on every element that carries this control's classes.
				// This is the only hook in this method that initialises the chart in the designer.
				iframeNode.Attributes.Add("onLoad", "$('.SFC.SourceCode-Forms-Controls-Web-ControlPack-DynamicChart').SFCDynamicChart()");
				Controls.Add(iframeNode);
				// The designer shows the chart as disabled, so the added classes let design-time
				// styling tell it apart from the runtime chart.
				CssClass.Add("disabled designtime");
			}

			// The raw attribute text is written before the base attributes. This puts data-state,
			// and the id outside runtime, ahead of anything the base class renders on the same
			// tag.
			writer.Write(controlAttrs.ToString());
			base.RenderAttributes(writer);
		}

		protected override void CreateChildControls()
		{
			PanelInternal chartControlContainer;
			PanelInternal chartBaseContainer = new PanelInternal { CssClass = "stylewrapper DynamicChartControlContainer" };
			chartControlContainer = chartBaseContainer;

			// kendo chart container
			PanelInternal chartKendoContainer = new PanelInternal { CssClass = "DynamicChartContainer" };

			StringBuilder sb = new StringBuilder();
			HtmlTextWriter hw = new HtmlTextWriter(new StringWriter(sb));
			// The kendo container is rendered to a string up front and wrapped as inner HTML. From
			// this point it is fixed markup rather than a live child control, so later changes to
			// chartKendoContainer do not reach the output.
			chartKendoContainer.RenderControl(hw);
			HtmlGenericControl hgc = new HtmlGenericControl { InnerHtml = sb.ToString() };

			// add kendo chart conatiner
			if (State == SourceCode.Forms.Controls.Web.Shared.ControlState.RUNTIME)
			{
				// At runtime a separate wrapper with the extra "runtime" class replaces the base
				// container, and only this wrapper receives the outer styles. In other states the
				// unstyled base container is used.
				chartControlContainer = new PanelInternal { CssClass = "stylewrapper DynamicChartControlContainer runtime" };
				ControlPackBase._outerStyleBuilder.SetStyles(Styles, chartControlContainer);
			}

			// The chart markup goes into whichever wrapper was chosen above, so it renders exactly
			// once.
			chartControlContainer.Controls.Add(hgc);

			Controls.Add(chartControlContainer);

			//Chart Watermark
			PanelInternal divChartWatermarkContainer = new PanelInternal { CssClass = "DynamicChartWatermarkWrapper" };
			// The watermark text element starts empty here. WatermarkText is kept only as an
			// option on this control, so the text has to be filled in on the client.
			PanelInternal divChartWatermark = new PanelInternal { CssClass = "DynamicChartWatermarkText" };
			divChartWatermarkContainer.Controls.Add(divChartWatermark);
			Controls.Add(divChartWatermarkContainer);

			// theme ref node
			Controls.Add(GetThemeReferenceNodes());

			// All custom children are added before the base call, which keeps the chart wrapper,
			// watermark and theme nodes first in child order.
			base.CreateChildControls();
		}

		/// <summary>
		/// This builds hidden, empty nodes whose only job is to carry theme CSS classes, so that
		/// client code can read the theme colours from their computed styles. Renaming any class
		/// here breaks that link.
		/// </summary>
		private PanelInternal GetThemeReferenceNodes()
		{
			// theme ref node
			PanelInternal themeRefContainer = new PanelInternal { CssClass = "dynamicChartThemeWrapper hidden" };
			var refContainer = themeRefContainer;

			// add color ref nodes 0 -> 11
			for (int i = 0; i < 12; i++)
			{
				// Each of the twelve nodes gets an indexed class and also the shared base class.
				// For example, i = 3 gives "dynamicChartControlColor3 dynamicChartControlColor".
				PanelInternal colorRefNode = new PanelInternal { CssClass = string.Format("{0}{1} {0}", "dynamicChartControlColor", i) };
				refContainer.Controls.Add(colorRefNode);
			}

			// Label Text
			string[] labelClassArray = new string[] { "dynamicChartControlLabel", "dynamicChartControlTooltip", "titleColor", "categoryAxisTitleColor", "categoryAxisLabelsColor", "valueAxisTitleColor", "valueAxisLabelsColor", "seriesLabelsColor", "legendTitleColor" };
			// One node is created per text element so that each can pick up its own theme colour.
			// Their order follows the array.
			foreach (string labelClassArrayItem in labelClassArray)
			{
				PanelInternal labelRefNode = new PanelInternal { CssClass = labelClassArrayItem };
				refContainer.Controls.Add(labelRefNode);
			}
			return refContainer;
		}
	}
}
