/*
 * Builds the server-side markup for a date range property editor: a hidden property configuration
 * field followed by a panel with three radio-selected choices. The choices are a predefined range,
 * a custom "last N units" range and a specific start and end date. The constructor registers the
 * editor's client script path and sets its ID. RenderControl builds the control tree anew on every
 * call and writes it straight to the writer. The internal subclass clears isCustom, which removes
 * the custom-range section from the output.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
  using System.Web.UI;

  using SourceCode.Forms.Controls.Web.ControlPack.Common;
  using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
  using SourceCode.Forms.Controls.Web.Shared;
  using SourceCode.Forms.Web.Controls;
  using SourceCode.Forms.Web.Controls.Input;

  public class DateRangeConfig : ControlPackBasePropertyConfig
  {
    /// <summary>
    /// Decides whether the custom range radio and its section render. DateRangeConfigStandard sets
    /// it to false after the base constructor has set it to true.
    /// </summary>
    internal bool isCustom;
    /// <summary>
    /// Initializes a new instance of the <see cref="DateRangeConfig"/> class.
    /// </summary>
    public DateRangeConfig()
    {
      ((IPropertyConfiguration)this).CodePaths.Add("DateRangeConfig", "SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.DateRangeConfig.js");
      // The two lookup boxes build their IDs from this value, giving DateRangeConfig_TextBox and
      // DateRangeConfig_Image for the start date, and the same names ending in 2 for the end date.
      this.ID = "DateRangeConfig";
      this.isCustom = true;
    }

    /// <summary>
    /// Builds the date range configuration panel and renders it, preceded by the hidden property configuration field.
    /// </summary>
    /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the server control content.</param>
    public override void RenderControl(HtmlTextWriter writer)
    {
      // This outer panel is one of the two controls actually written. Its Panel child shows
      // contentArea through a custom template. contentArea is only filled near the end of the
      // method, which still shows up because the template holds the same instance.
      var propConfigSecPage = new PanelInternal { ControlID = "DateRangeConfig_secondPage", CssClass = "wrapper" };
      var contentArea = new PanelInternal { ControlID = "DateRangeConfig_secondPageInternal", CssClass = "wrapper" };

      var mainPanelsecond = new Panel { Behavior = Panel.Behaviors.CustomTemplate };

      var titleAll = new GenericTemplateImplementation();
      titleAll.InstantiateControls.Add(contentArea);

      mainPanelsecond.Content = titleAll;
      propConfigSecPage.Controls.Add(mainPanelsecond);

      var dateRangeItem = new PanelInternal { CssClass = "predefined-range-section" };

      var predefinedRadioWrapper = new PanelInternal { CssClass = "predefined-radio-wrapper" };
      // All three radios share the group RangeRadio, so only one can be chosen at a time. Their
      // values 0, 1 and 2 mark predefined, custom and specific, and this one starts checked.
      var predefinedRadio = new RadioButton("PredefinedRadio", ReportingCommon.PredefinedRange, "0", "RangeRadio", true);
      // No options are added here, so the server renders this list empty.
      var nextDropBox = new SelectBox("ListDropRange") { ShowIcons = true };

      predefinedRadioWrapper.Controls.Add(predefinedRadio);
      dateRangeItem.Controls.Add(predefinedRadioWrapper);

      var predefinedDropWrapper = new PanelInternal();
      predefinedDropWrapper.Controls.Add(nextDropBox);
      predefinedDropWrapper.CssClass = "predefined-drop-wrapper";

      dateRangeItem.Controls.Add(predefinedDropWrapper);

      var customDateRangeItem = new PanelInternal { CssClass = "custom-range-section" };
      var customRadioWrapper = new PanelInternal { CssClass = "custom-radio-wrapper" };
      // The radio and its whole section both follow isCustom, so false leaves no custom-range
      // markup at all.
      var buttonCustomRadio = new RadioButton("buttonCustomRadio", ReportingCommon.CustomRange, "1", "RangeRadio", false) { Visible = isCustom };
      customRadioWrapper.Controls.Add(buttonCustomRadio);
      customDateRangeItem.Controls.Add(customRadioWrapper);
      customDateRangeItem.Visible = isCustom;
      var nextDropBoxGroup = new SelectBox("ListDropBoxGroup");
      // Option IDs do not follow display order: the list reads Hours, Days, Weeks, Months,
      // Quarters, Years, but Hours is Group4 and Weeks is Group0.
      nextDropBoxGroup.Controls.Add(new Option("Group4", ReportingCommon.Hours, "Hours"));
      nextDropBoxGroup.Controls.Add(new Option("Group5", ReportingCommon.Days, "Days"));
      nextDropBoxGroup.Controls.Add(new Option("Group0", ReportingCommon.Weeks, "Weeks"));
      nextDropBoxGroup.Controls.Add(new Option("Group1", ReportingCommon.Months, "Months"));
      nextDropBoxGroup.Controls.Add(new Option("Group2", ReportingCommon.Quarters, "Quarters"));
      nextDropBoxGroup.Controls.Add(new Option("Group3", ReportingCommon.Years, "Years"));
      var rangeBox = new Textbox("RangeBox") { Disabled = true, Width = new System.Web.UI.WebControls.Unit("100px"), Watermark = ReportingCommon.EnterValue };
      
      // A single three-cell row lays the custom range out as label, count box and unit list, for
      // example "Last [3] [Months]".
      var rangeTable = new TableInternal();
      var rangeRow = new TableRowInternal();

      var leftCell = new TableCellInternal();
      leftCell.Attributes.Add("class", "custom-range-row-label");

      var rightCell = new TableCellInternal();
      rightCell.Attributes.Add("class", "custom-range-row-value");

      var lastCell = new TableCellInternal();
      
      leftCell.Controls.Add(new LiteralControl(string.Format("<div class='lastdivtext'>{0}</div>", ReportingCommon.Last)));
      rightCell.Controls.Add(rangeBox);
      lastCell.Controls.Add(nextDropBoxGroup);

      rangeRow.Cells.Add(leftCell);
      rangeRow.Cells.Add(rightCell);
      rangeRow.Cells.Add(lastCell);

      rangeTable.Rows.Add(rangeRow);

      var customDropWrapper = new PanelInternal { CssClass = "custom-drop-wrapper" };
      customDropWrapper.Controls.Add(rangeTable);
      customDateRangeItem.Controls.Add(customDropWrapper);

      var specificDateRangeItem = new PanelInternal { CssClass = "specific-range-section" };
 
      var specificRadioWrapper = new PanelInternal { CssClass = "specific-radio-wrapper" };
      var buttonSpecificRadio = new RadioButton("buttonSpecificRadio", ReportingCommon.SpecificRange, "2", "RangeRadio", false);
      specificRadioWrapper.Controls.Add(buttonSpecificRadio);

      specificDateRangeItem.Controls.Add(specificRadioWrapper);

      var specificDropWrapper = new PanelInternal { CssClass = "specific-drop-wrapper calendar-input-area-wrapper" };

      var dateWrapper = new PanelInternal { CssClass = "date-wrapper" };

      var startDateWrapperRow = new PanelInternal { CssClass = "start-date-wrapper-row date-wrapper-row" };
      var endDateWrapperRow = new PanelInternal { CssClass = "end-date-wrapper-row date-wrapper-row" };
      var startDateWrapperCellLabel = new PanelInternal { CssClass = "start-date-wrapper-cell-label date-wrapper-cell" };
      var startDateWrapperCellLookup = new PanelInternal { CssClass = "start-date-wrapper-cell-lookup date-wrapper-cell" };
      var endDateWrapperCellLabel = new PanelInternal { CssClass = "end-date-wrapper-cell-label date-wrapper-cell" };
      var endDateWrapperCellLookup = new PanelInternal { CssClass = "end-date-wrapper-cell-lookup date-wrapper-cell" };
      // View state is off for both date boxes. The calendar-start-date and calendar-end-date
      // classes tell this box apart from the end box.
      var startLookupBox = new LookupBox { ID = this.ID + "_TextBox", ButtonID = this.ID + "_Image", ButtonIcon = "date", Watermark = ReportingCommon.StartDate, Description = ReportingCommon.StartDate, EnableViewState = false, CssClass = "calendar-control datepicker-right calendar-start-date" };

      startDateWrapperCellLabel.Controls.Add(new LiteralControl("<div class='calendar-start-date-text'>" + ReportingCommon.StartDate + ": </div>"));
      startDateWrapperCellLookup.Controls.Add(startLookupBox);
      startDateWrapperRow.Controls.Add(startDateWrapperCellLabel);
      startDateWrapperRow.Controls.Add(startDateWrapperCellLookup);
      dateWrapper.Controls.Add(startDateWrapperRow);
      var endLookupBox = new LookupBox { ID = this.ID + "_TextBox2", ButtonID = this.ID + "_Image2", ButtonIcon = "date", Watermark = ReportingCommon.EndDate, Description = ReportingCommon.EndDate, EnableViewState = false, CssClass = "calendar-control datepicker-right calendar-end-date" };

      endDateWrapperCellLabel.Controls.Add(new LiteralControl("<div class='calendar-end-date-text'>" + ReportingCommon.EndDate + ": </div>"));
      endDateWrapperCellLookup.Controls.Add(endLookupBox);
      endDateWrapperRow.Controls.Add(endDateWrapperCellLabel);
      endDateWrapperRow.Controls.Add(endDateWrapperCellLookup);
      dateWrapper.Controls.Add(endDateWrapperRow);
      specificDropWrapper.Controls.Add(dateWrapper);
      specificDateRangeItem.Controls.Add(specificDropWrapper);
      // The sections are appended in display order: predefined, custom, specific.
      contentArea.Controls.Add(dateRangeItem); 
      contentArea.Controls.Add(customDateRangeItem);
      contentArea.Controls.Add(specificDateRangeItem);

      var propertyConfigHidden = new TextBoxInternal { ControlID = "propertyConfig_propertiesXml" };
      propertyConfigHidden.Style.Add(HtmlTextWriterStyle.Display, "none");

      // The hidden field is written before the panel. The tree is never added to this control's
      // own Controls collection.
      propertyConfigHidden.RenderControl(writer);
      propConfigSecPage.RenderControl(writer);
    }
  }

  /// <summary>
  /// Variant with the custom range turned off. The base constructor runs first and sets isCustom to
  /// true, then this constructor sets it back to false.
  /// </summary>
  internal class DateRangeConfigStandard : DateRangeConfig
  {
    public DateRangeConfigStandard()
    {
      this.isCustom = false;
    }
  }
}
