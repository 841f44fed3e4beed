namespace SourceCode.Forms.Controls.Web.ControlPack
{
    internal static class DynamicChartConstants
    {
        #region Control Properties

        /// <summary>
        /// Control's Widget Name.
        /// </summary>
        internal const string WidgetName = "SFCDynamicChart";


        /// <summary>
        /// Control's WidgetJsonData.dataSourceType field.
        /// </summary>
        internal const string DataSourceType = "dataSourceType";

        /// <summary>
        /// Control's WidgetJsonData.associationMethod field.
        /// </summary>
        internal const string AssociationMethod = "associationMethod";

        /// <summary>
        /// Control's WidgetJsonData.associationSO field.
        /// </summary>
        internal const string AssociationSO = "associationSO";

        /// <summary>
        /// Control's WidgetJsonData.headerVisible field.
        /// </summary>
        internal const string HeaderVisible = "headerVisible";

        /// <summary>
        /// Control's WidgetJsonData.watermarkText field.
        /// </summary>
        internal const string WatermarkText = "watermarkText";

        /// <summary>
        /// Control's WidgetJsonData.WatermarkTextCSSClass field.
        /// </summary>
        internal const string WatermarkTextCSSClass = "DynamicChartWatermarkText";

        /// <summary>
        /// Control's WidgetJsonData.WatermarkWrapperCSSClass field.
        /// </summary>
        internal const string WatermarkWrapperCSSClass = "DynamicChartWatermarkWrapper";

        /// <summary>
        /// Control's WidgetJsonData.controlValue field.
        /// </summary>
        internal const string ControlValue = "controlValue";

        /// <summary>
        /// Control's WidgetJsonData.categoryValue field.
        /// </summary>
        internal const string CategoryValue = "categoryValue";

        /// <summary>
        /// Control's WidgetJsonData.seriesValue field.
        /// </summary>
        internal const string SeriesValue = "seriesValue";

        /// <summary>
        /// Control's WidgetJsonData.dataPointCount field.
        /// </summary>
        internal const string DataPointCount = "dataPointCount";

        // <summary>
        // Control's WidgetJsonData.categoryCount field.
        // </summary>
        internal const string CategoryCount = "categoryCount";

        // <summary>
        // Control's WidgetJsonData.seriesCount field.
        // </summary>
        internal const string SeriesCount = "seriesCount";

        // <summary>
        // Control's WidgetJsonData.AjaxLoaderClass field.
        // </summary>
        internal const string AjaxLoaderClass = "ajaxLoader inner-modal";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisBaseUnit field.
        /// </summary>
        internal const string CategoryAxisBaseUnit = "categoryAxisBaseUnit";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisColumnType field.
        /// </summary>
        internal const string CategoryAxisColumnType = "categoryAxisColumnType";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisBaseUnitStep field.
        /// </summary>
        internal const string CategoryAxisBaseUnitStep = "categoryAxisBaseUnitStep";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisDisplayName field.
        /// </summary>
        internal const string CategoryAxisDisplayName = "categoryAxisDisplayName";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisJustified field.
        /// </summary>
        internal const string CategoryAxisJustified = "categoryAxisJustified";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelDateFormatDays field.
        /// </summary>
        internal const string CategoryAxisLabelDateFormatDays = "categoryAxisLabelDateFormatDays";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelDateFormatHours field.
        /// </summary>
        internal const string CategoryAxisLabelDateFormatHours = "categoryAxisLabelDateFormatHours";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelDateFormatMonths field.
        /// </summary>
        internal const string CategoryAxisLabelDateFormatMonths = "categoryAxisLabelDateFormatMonths";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelDateFormatWeeks field.
        /// </summary>
        internal const string CategoryAxisLabelDateFormatWeeks = "categoryAxisLabelDateFormatWeeks";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelDateFormatYears field.
        /// </summary>
        internal const string CategoryAxisLabelDateFormatYears = "categoryAxisLabelDateFormatYears";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelFormat field.
        /// </summary>
        internal const string CategoryAxisLabelFormat = "categoryAxisLabelFormat";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelRotation field.
        /// </summary>
        internal const string CategoryAxisLabelRotation = "categoryAxisLabelRotation";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelStep field.
        /// </summary>
        internal const string CategoryAxisLabelStep = "categoryAxisLabelStep";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelVisible field.
        /// </summary>
        internal const string CategoryAxisLabelVisible = "categoryAxisLabelVisible";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisMajorGridLinesVisible field.
        /// </summary>
        internal const string CategoryAxisMajorGridLinesVisible = "categoryAxisMajorGridLinesVisible";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisMinorGridLinesVisible field.
        /// </summary>
        internal const string CategoryAxisMinorGridLinesVisible = "categoryAxisMinorGridLinesVisible";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisMaxDateGroups field.
        /// </summary>
        internal const string CategoryAxisMaxDateGroups = "categoryAxisMaxDateGroups";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisProperty field.
        /// </summary>
        internal const string CategoryAxisProperty = "categoryAxisProperty";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisReverse field.
        /// </summary>
        internal const string CategoryAxisReverse = "categoryAxisReverse";

        /// <summary>
        /// Control's WidgetJsonData.categoryAxisTitle field.
        /// </summary>
        internal const string CategoryAxis = "categoryAxisTitle";

        /// <summary>
        /// Control's WidgetJsonData.categoryAxisTitlePosition field.
        /// </summary>
        internal const string CategoryAxisTitlePosition = "categoryAxisTitlePosition";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisTitleRotation field.
        /// </summary>
        internal const string CategoryAxisTitleRotation = "categoryAxisTitleRotation";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisTitleVisible field.
        /// </summary>
        internal const string CategoryAxisTitleVisible = "categoryAxisTitleVisible";


        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisType field.
        /// </summary>
        internal const string CategoryAxisType = "categoryAxisType";


        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisWeekStartDay field.
        /// </summary>
        internal const string CategoryAxisWeekStartDay = "categoryAxisWeekStartDay";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisMin field.
        /// </summary>
        internal const string CategoryAxisMin = "categoryAxisMin";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisMax field.
        /// </summary>
        internal const string CategoryAxisMax = "categoryAxisMax";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisTitleColor field.
        /// </summary>
        internal const string CategoryAxisTitleColor = "categoryAxisTitleColor";

        /// <summary>
        /// Control's WidgetJsonData.CategoryAxisLabelsColor field.
        /// </summary>
        internal const string CategoryAxisLabelsColor = "categoryAxisLabelsColor";

        /// <summary>
        /// Control's WidgetJsonData.ChartType field.
        /// </summary>
        internal const string ChartType = "chartType";

        /// <summary>
        /// Control's WidgetJsonData.ChartStack field.
        /// </summary>
        internal const string ChartStack = "chartStack";

        /// <summary>
        /// Control's WidgetJsonData.ChartStackType field.
        /// </summary>
        internal const string ChartStackType = "chartStackType";

        /// <summary>
        /// Control's WidgetJsonData.ChartZoomable field.
        /// </summary>
        internal const string ChartZoomable = "chartZoomable";

        /// <summary>
        /// Control's WidgetJsonData.ChartPannable field.
        /// </summary>
        internal const string ChartPannable = "chartPannable";

        /// <summary>
        /// Control's WidgetJsonData.LegendHorizontalAlignment field.
        /// </summary>
        internal const string LegendHorizontalAlignment = "legendHorizontalAlignment";

        /// <summary>
        /// Control's WidgetJsonData.LegendOrientation field.
        /// </summary>
        internal const string LegendOrientation = "legendOrientation";

        /// <summary>
        /// Control's WidgetJsonData.legendPosition field.
        /// </summary>
        internal const string LegendPosition = "legendPosition";

        /// <summary>
        /// Control's WidgetJsonData.legendReverse field.
        /// </summary>
        internal const string LegendReverse = "legendReverse";

        /// <summary>
        /// Control's WidgetJsonData.legendVisible field.
        /// </summary>
        internal const string LegendVisible = "legendVisible";

        /// <summary>
        /// Control's WidgetJsonData.LegendTitleColor field.
        /// </summary>
        internal const string LegendTitleColor = "legendTitleColor";

        /// <summary>
        /// Control's WidgetJsonData.SeriesAggregate field.
        /// </summary>
        internal const string SeriesAggregate = "seriesAggregate";

        /// <summary>
        /// Control's WidgetJsonData.SeriesDisplayName field.
        /// </summary>
        internal const string SeriesDisplayName = "seriesDisplayName";

        /// <summary>
        /// Control's WidgetJsonData.SeriesGap field.
        /// </summary>
        internal const string SeriesGap = "seriesGap";

        /// <summary>
        /// Control's WidgetJsonData.SeriesProperty field.
        /// </summary>
        internal const string SeriesProperty = "seriesProperty";

        /// <summary>
        /// Control's WidgetJsonData.SeriesSpacing field.
        /// </summary>
        internal const string SeriesSpacing = "seriesSpacing";

        /// <summary>
        /// Control's WidgetJsonData.SeriesMarkersVisible field.
        /// </summary>
        internal const string SeriesMarkersVisible = "seriesMarkersVisible";

        /// <summary>
        /// Control's WidgetJsonData.SeriesMarkerSize field.
        /// </summary>
        internal const string SeriesMarkerSize = "seriesMarkerSize";

        /// <summary>
        /// Control's WidgetJsonData.SeriesAreaLineVisible field.
        /// </summary>
        internal const string SeriesAreaLineVisible = "seriesAreaLineVisible";

		/// <summary>
		/// Control's WidgetJsonData.SeriesAreaLineSize field.
		/// </summary>
		internal const string SeriesAreaLineSize = "seriesAreaLineSize";

		/// <summary>
		/// Control's WidgetJsonData.SeriesLabelsColor field.
		/// </summary>
		internal const string SeriesLabelsColor = "seriesLabelsColor";
	

        /// <summary>
        /// String value of the backgroundstyle property.
        /// </summary>
        internal const string BackgroundStyle = "backgroundstyle";

        /// <summary>
        /// Control's WidgetJsonData.title field.
        /// </summary>
        internal const string Title = "title";

        /// <summary>
        /// Control's WidgetJsonData.titleHorizontalAlignment field.
        /// </summary>
        internal const string TitleHorizontalAlignment = "titleHorizontalAlignment";

        /// <summary>
        /// Control's WidgetJsonData.titleVerticalAlignment field.
        /// </summary>
        internal const string TitleVerticalAlignment = "titleVerticalAlignment";

        /// <summary>
        /// Control's WidgetJsonData.titleVisible field.
        /// </summary>
        internal const string TitleVisible = "titleVisible";

        /// <summary>
        /// Control's WidgetJsonData.TitleColor field.
        /// </summary>
        internal const string TitleColor = "titleColor";

        /// <summary>
        /// Control's WidgetJsonData.width field.
        /// </summary>
        internal const string Width = "width";

        /// <summary>
        /// Control's WidgetJsonData.height field.
        /// </summary>
        internal const string Height = "height";

        /// <summary>
        /// Control's WidgetJsonData.tooltipVisible field.
        /// </summary>
        internal const string TooltipVisible = "tooltipVisible";

        /// <summary>
        /// Control's WidgetJsonData.transitions field.
        /// </summary>
        internal const string Transitions = "transitions";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisDisplayName field.
        /// </summary>
        internal const string ValueAxisDisplayName = "valueAxisDisplayName";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisLabelFormat field.
        /// </summary>
        internal const string ValueAxisLabelFormat = "valueAxisLabelFormat";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisLabelRotation field.
        /// </summary>
        internal const string ValueAxisLabelRotation = "valueAxisLabelRotation";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisLabelStep field.
        /// </summary>
        internal const string ValueAxisLabelStep = "valueAxisLabelStep";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisLabelVisible field.
        /// </summary>
        internal const string ValueAxisLabelVisible = "valueAxisLabelVisible";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisMajorGridLinesVisible field.
        /// </summary>
        internal const string ValueAxisMajorGridLinesVisible = "valueAxisMajorGridLinesVisible";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisMinorGridLinesVisible field.
        /// </summary>
        internal const string ValueAxisMinorGridLinesVisible = "valueAxisMinorGridLinesVisible";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisReverse field.
        /// </summary>
        internal const string ValueAxisReverse = "valueAxisReverse";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisTitle field.
        /// </summary>
        internal const string ValueAxisTitle = "valueAxisTitle";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisTitlePosition field.
        /// </summary>
        internal const string ValueAxisTitlePosition = "valueAxisTitlePosition";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisTitleRotation field.
        /// </summary>
        internal const string ValueAxisTitleRotation = "valueAxisTitleRotation";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisTitleVisible field.
        /// </summary>
        internal const string ValueAxisTitleVisible = "valueAxisTitleVisible";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisProperty field.
        /// </summary>
        internal const string ValueAxisProperty = "valueAxisProperty";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisType field.
        /// </summary>
        internal const string ValueAxisType = "valueAxisType";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisMin field.
        /// </summary>
        internal const string ValueAxisMin = "valueAxisMin";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisMax field.
        /// </summary>
        internal const string ValueAxisMax = "valueAxisMax";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisForceConsistentUnits field.
        /// </summary>
        internal const string ValueAxisForceConsistentUnits = "valueAxisForceConsistentUnits";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisTitleColor field.
        /// </summary>
        internal const string ValueAxisTitleColor = "valueAxisTitleColor";

        /// <summary>
        /// Control's WidgetJsonData.ValueAxisLabelsColor field.
        /// </summary>
        internal const string ValueAxisLabelsColor = "valueAxisLabelsColor";

        /// <summary>
        /// Control's WidgetJsonData.ValueLabelsVisible field.
        /// </summary>
        internal const string ValueLabelsVisible = "valueLabelsVisible";

        /// <summary>
        /// Control's WidgetJsonData.ValueLabelPosition field.
        /// </summary>
        internal const string ValueLabelPosition = "valueLabelPosition";

        /// <summary>
        /// Control's WidgetJsonData.ValueFriendlyDurations field.
        /// </summary>
        internal const string ValueFriendlyDurations = "valueFriendlyDurations";

        /// <summary>
        /// Control's WidgetJsonData.ValuePointFriendlyDurations field.
        /// </summary>
        internal const string ValuePointFriendlyDurations = "valuePointFriendlyDurations";

        /// <summary>
        /// Control's WidgetJsonData.ValueInputUnit field.
        /// </summary>
        internal const string ValueInputUnit = "valueInputUnit";

        /// <summary>
        /// Control's WidgetJsonData.ValueDisplayUnit field.
        /// </summary>
        internal const string ValueDisplayUnit = "valueDisplayUnit";

        /// <summary>
        /// Control's WidgetJsonData.ValuePointInputUnit field.
        /// </summary>
        internal const string ValuePointInputUnit = "valuePointInputUnit";

        /// <summary>
        /// Control's WidgetJsonData.ValuePointDisplayUnit field.
        /// </summary>
        internal const string ValuePointDisplayUnit = "valuePointDisplayUnit";
        /// <summary>
        /// Control's WidgetJsonData.ValueLabelFormat field.
        /// </summary>
        internal const string ValueLabelFormat = "valueLabelFormat";

        #endregion

        #region Render Control Attributes

        /// <summary>
        ///The App Setting key for disabling animations.
        /// </summary>
        internal const string DisableAnimationAppSetting = "Forms.Controls.Web.ControlPack.AnimationsDisabled";

        /// <summary>
        ///CSS class for disabling animations.
        /// </summary>
        internal const string DisableAnimationCssClass = "disableAnimations";

		/// <summary>
		/// Css class to wrap up style
		/// </summary>
		internal const string StyleWrapperCssClass = "stylewrapper";

        /// <summary>
        /// The root WrapperControl template name.
        /// </summary>
        internal const string TemplateName = "ControlWrapper";

        /// <summary>
        /// The wrapping outer div html tag css class.
        /// </summary>
        internal const string OuterContainerDivClass = "DynamicChartControlContainer";

        /// <summary>
        /// The wrapping inner div html tag css class.
        /// </summary>
        internal const string InnerContainerDivClass = "DynamicChartContainer";

        /// <summary>
        /// The css class that wraps up the theme specific css classes of a control.
        /// </summary>
        internal const string ThemeWrapperCssClass = "dynamicChartThemeWrapper";

        /// <summary>
        /// The css class for a control label.
        /// </summary>
        internal const string ThemeWrapperLabelCssClass = "dynamicChartControlLabel";

        /// <summary>
        /// The css class for a control tooltip.
        /// </summary>
        internal const string ThemeWrapperTooltipCssClass = "dynamicChartControlTooltip";
        
        /// <summary>
        /// The css class for a control color.
        /// </summary>
        internal const string ThemeWrapperControlColorCssClass = "dynamicChartControlColor";

        /// <summary>
        /// The css class for the hidden label.
        /// </summary>
        internal const string HiddenCssClass = "hidden";

        /// <summary>
        /// Gets the css class for disabled overlay.
        /// </summary>
        internal const string DisableOverlayCssClass = "disable-overlay";

        /// <summary>
        /// Gets the css class for disabled state.
        /// </summary>
        internal const string DisabledCssClass = "disabled";

        /// <summary>
        /// The css class for design time wrapper.
        /// </summary>
        internal const string DesignTimeCssClass = "designtime";

        /// <summary>
        /// The css class for runtime wrapper.
        /// </summary>
        internal const string RunTimeCssClass = "runtime";

        /// <summary>
        /// The token to be replaced by the control html
        /// </summary>
        internal const string WrapperBodyToken = "WrapperBody";

        /// <summary>
        /// The token to be replaced by css classes used for making the control header visible.
        /// </summary>
        internal const string HeaderTitleToken = "HeaderTitle";

        /// <summary>
        /// The preview html tag for control's design time rendering.
        /// </summary>
        internal const string PreviewDesigntimeTag = "iframe";

        /// <summary>
        /// The Class attribute for any html tag
        /// </summary>
        internal const string Class = "class";

        /// <summary>
        /// onLoad attribute
        /// </summary>
        internal const string OnLoad = "onLoad";

        /// <summary>
        /// The js function to instantiate the widget on the control
        /// </summary>
        internal const string OnLoadFunction = @"$('.SFC.SourceCode-Forms-Controls-Web-ControlPack-DynamicChart').SFCDynamicChart()";
        #endregion
    }
}
