/*
 * Renders a date, time or date-time picker field as a lookup text box with an icon button, and
 * pairs it with a CalendarExtender that carries the picker settings to the client.
 * CreateChildControls builds both children for the live form. It links them through IDs built from
 * ControlID with the "_TextBox" and "_Image" suffixes. RenderControl instead draws a standalone
 * preview box in the DesignBrowser and RuntimeBrowser states, filling it with a formatted default
 * date and a watermark chosen for the picker type, and then always emits a hidden SVG sprite
 * sheet. The icon markup from getSvg refers to symbols inside that sheet by id.
 */
namespace SourceCode.Forms.Controls.Web
{
  using System;
  using System.Globalization;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using System.Xml;
  using SourceCode.Forms.Controls.Web.Properties;
  using SourceCode.Forms.Controls.Web.Shared;
  using SourceCode.Forms.Controls.Web.Shared.Base.Common;
  using SourceCode.Forms.Controls.Web.Utilities;
  using SourceCode.Forms.Web.Controls;

  /// <summary>
  /// Server side Calendar Control
  /// </summary>
  public class Calendar : BaseControl
  {
    /// <summary>
    /// Copied to both the lookup box and the extender; false hides the field, but the children are
    /// still created.
    /// </summary>
    private bool _isVisible = true;
    private WebStyleBuilder _webStyleBuilder;
    /// <summary>
    /// Width for the design-time preview when Width is empty; like the runtime default it is 100
    /// percent.
    /// </summary>
    private Unit _defaultWidth = Unit.Percentage(100);
    /// <summary>
    /// Fallback width for the live lookup box and the RuntimeBrowser preview when Width is empty.
    /// </summary>
    private Unit _defaultRuntimeWidth = new Unit(100, UnitType.Percentage);
    private string _waterMarkText = string.Empty;
    private string _toolTip = string.Empty;
    private Unit _width;
    /// <summary>
    /// Both start as "empty", and a DefaultValue equal to _emptyValue counts as no default, so by
    /// default the extender gets no DefaultValue and the preview box shows no value.
    /// </summary>
    private string _defaultValue = "empty";
    private string _emptyValue = "empty";
    /// <summary>
    /// Starts null, but CreateChildControls lower-cases DataType, so it must be set before child
    /// controls are built.
    /// </summary>
    private string _dataType = null;
    /// <summary>
    /// Compared against "datePicker", "timePicker" and "dateTimePicker" to choose format, watermark
    /// and icon; any other value gets the date format and icon, keeps the current watermark, and is
    /// still added lower-cased as a CSS class.
    /// </summary>
    private string _calendarPicker = "datePicker";
    /// <summary>
    /// Only read when the picker is "timePicker"; GetFormatPickerDefaults lists the values it maps.
    /// </summary>
    private string _pickerTimeFormat = "shorttime";
    /// <summary>
    /// The interval and first-day strings are passed to the extender unchanged and are never parsed
    /// here.
    /// </summary>
    private string _pickerMinInterval = "1";
    private string _pickerSecInterval = "1";
    private string _pickerFirstDayOfWeek = "7";
    /// <summary>
    /// Empty by default; the public getter substitutes ControlName, but CreateChildControls hands
    /// the raw field to the lookup box.
    /// </summary>
    private string _accessibilityText = "";

    /// <summary>
    /// Initializes a new instance of the Calendar class.
    /// </summary>
    public Calendar()
    {
      // Registers the client behaviour script for this control under the CalendarBehaviour key.
      ControlHelper.HandleExtraPaths(this, null, new[] { @"CalendarBehaviour:SourceCode.Forms.Controls.Web.Calendar.JS.CalendarBehavior.js" });
      this.Name = "Calendar";
      this.FriendlyName = "Calendar";
      this._webStyleBuilder = new WebStyleBuilder();
      // Only fonts and background from Styles are applied; borders, column spacing, margins,
      // padding and alignment are left alone.
      this._webStyleBuilder.DoBorders = false;
      this._webStyleBuilder.DoColumnSpacing = false;
      this._webStyleBuilder.DoFonts = true;
      this._webStyleBuilder.DoMargins = false;
      this._webStyleBuilder.DoPadding = false;
      this._webStyleBuilder.DoTextAlign = false;
      this._webStyleBuilder.DoVerticalAlign = false;
      this._webStyleBuilder.DoBackground = true;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the control should be visile or hidden
    /// </summary>
    public bool IsVisible
    {
      get
      {
        return this._isVisible;
      }

      set
      {
        this._isVisible = value;
      }
    }

    /// <summary>
    ///  Gets or sets the width of a Calendar control.
    /// </summary>
    /// <value>The width.</value>
    public Unit Width
    {
      get
      {
        return this._width;
      }

      set
      {
        this._width = value;
      }
    }

    /// <summary>
    /// Gets or sets watermarking text
    /// </summary>
    public string WaterMarkText
    {
      get
      {
        return this._waterMarkText;
      }

      set
      {
        this._waterMarkText = value;
      }
    }

    /// <summary>
    /// Gets or sets tool tip text
    /// </summary>
    public string Tooltip
    {
      get
      {
        return this._toolTip;
      }

      set
      {
        this._toolTip = value;
      }
    }

    /// <summary>
    /// Gets or sets the data type
    /// </summary>
    public string DataType
    {
      get
      {
        return this._dataType;
      }

      set
      {
        this._dataType = value;
      }
    }

    /// <summary>
    /// Gets or sets the Default Value
    /// </summary>
    public string DefaultValue
    {
      get
      {
        return this._defaultValue;
      }

      set
      {
        this._defaultValue = value;
      }
    }

    /// <summary>
    /// Gets or sets the Calendar Picker Type
    /// </summary>
    public string CalendarPicker
    {
      get
      {
        return this._calendarPicker;
      }

      set
      {
        this._calendarPicker = value;
      }
    }

    /// <summary>
    /// Gets or sets the Time format (for timePicker)
    /// </summary>
    public string PickerTimeFormat
    {
      get
      {
        return this._pickerTimeFormat;
      }

      set
      {
        this._pickerTimeFormat = value;
      }
    }

    /// <summary>
    /// Gets or sets the Minute step interval (for time and datetime)
    /// </summary>
    public string PickerMinInterval
    {
      get
      {
        return this._pickerMinInterval;
      }

      set
      {
        this._pickerMinInterval = value;
      }
    }

    /// <summary>
    /// Gets or sets the Seconds step interval (for time and datetime)
    /// </summary>
    public string PickerSecInterval
    {
      get
      {
        return this._pickerSecInterval;
      }

      set
      {
        this._pickerSecInterval = value;
      }
    }

    /// <summary>
    /// Gets or sets the First day of the week (for datetimepicker)
    /// </summary>
    public string PickerFirstDayOfWeek
    {
      get
      {
        return this._pickerFirstDayOfWeek;
      }

      set
      {
        this._pickerFirstDayOfWeek = value;
      }
    }

    /// <summary>
    /// Gets or sets the TabIndex of the Calendar control
    /// </summary>
    public short TabIndex { get; set; }

    /// <summary>
    /// Gets or sets the time zone for the control
    /// </summary>
    public string TimeZone { get; set; }

    /// <summary>
    /// Falls back to ControlName when the stored text is null, empty or whitespace.
    /// </summary>
    public string AccessibilityText
    {
      get
      {
        return string.IsNullOrWhiteSpace(this._accessibilityText) ? ControlName : this._accessibilityText;
      }

      set
      {
        this._accessibilityText = value;
      }
    }

    /// <summary>
    /// Returns a two-item array, type then format, used for the extender's Format and for
    /// formatting the preview value. dateTimePicker gives Date and F; timePicker gives Date and t,
    /// Date and T, or Custom with the pattern itself. Every other picker value gives Date and d.
    /// </summary>
    private string[] GetFormatPickerDefaults()
    {
      // The format definition: type first, format second.
      string[] format = new string[2];
      format[0] = "Date";
      if (this._calendarPicker == "dateTimePicker")
      {
        format[1] = "F";
      }
      else if (this._calendarPicker == "timePicker")
      {
        // "shorttime" maps to t, "longtime" to T, and any unlisted time format falls to the
        // default case and also gets T.
        switch (this._pickerTimeFormat)
        {
          case "shorttime":
            format[1] = "t";
            break;
          case "longtime":
            format[1] = "T";
            break;
          // These six patterns pass through verbatim with type Custom, so "hh:mm tt" yields Custom
          // and "hh:mm tt".
          case "hh:mm:ss tt":
          case "hh:mm tt":
          case "hh tt":
          case "HH:mm:ss":
          case "HH:mm":
          case "HH":
            format[0] = "Custom";
            format[1] = this._pickerTimeFormat;
            break;
          default:
            format[1] = "T";
            break;
        }
      }
      else
      {
        format[1] = "d";
      }

      return format;
    }

    /// <summary>
    /// Creates and populates child controls on the web page.
    /// </summary>
    protected override void CreateChildControls()
    {
      // The ID and ButtonID built here must stay equal to the extender's TargetControlID and
      // PopupButtonID below, since those strings are the only link between the two.
      LookupBox lookupBox = new LookupBox();
      lookupBox.ID = this.ControlID + "_TextBox";
      lookupBox.Name = this.ControlName;
      lookupBox.ButtonID = this.ControlID + "_Image";
      lookupBox.ButtonIcon = "date";
      // Disabled when either this control or its parent is disabled.
      lookupBox.Disabled = !(this.IsParentEnabled && this.IsEnabled);
      lookupBox.Width = (!(this._width.IsEmpty)) ? this._width : this._defaultRuntimeWidth;
      lookupBox.IsVisible = this._isVisible;
      // Read-only when either this control or its parent is read-only.
      lookupBox.ReadOnly = this.IsReadOnly || this.IsParentReadOnly;
      lookupBox.Watermark = this._waterMarkText;
      lookupBox.Description = this._toolTip;
      lookupBox.EnableViewState = false;
      lookupBox.TabIndex = this.TabIndex;
      lookupBox.AccessibilityText = this._accessibilityText;
      // Appends the picker name lower-cased, so "dateTimePicker" adds the class "datetimepicker"
      // after "calendar-control".
      lookupBox.CssClass = lookupBox.CssClass + " calendar-control " + this._calendarPicker.ToLower();
      lookupBox.SVG = this.getSvg();
      // Applies the style builder after the properties above, so its fonts and background are set
      // last.
      this._webStyleBuilder.SetStyles(this.Styles, lookupBox);

      this.Controls.Add(lookupBox);

      CalendarExtender extender = new CalendarExtender();
      extender.ControlID = this.ControlID;
      extender.TargetControlID = this.ControlID + "_TextBox";

      extender.PopupButtonID = this.ControlID + "_Image";
      extender.IsVisible = this.IsVisible;
      extender.IsParentVisible = this.IsParentVisible;
      extender.CalendarPicker = this._calendarPicker;
      extender.PickerTimeFormat = this._pickerTimeFormat;
      extender.PickerMinInterval = this._pickerMinInterval;
      extender.PickerSecInterval = this._pickerSecInterval;
      extender.PickerFirstDayOfWeek = this._pickerFirstDayOfWeek;
      extender.TabIndex = this.TabIndex;
      extender.TimeZone = this.TimeZone;
      // Passed to the extender in lower case.
      extender.DataType = this.DataType.ToLowerInvariant();
      // Only a real default such as "today" or "now" is sent; null, empty or "empty" leave the
      // extender's DefaultValue unset.
      if (!string.IsNullOrEmpty(this.DefaultValue) && this.DefaultValue != this._emptyValue)
      {
        extender.DefaultValue = this.DefaultValue;
      }

      // A Format on the default style wins; otherwise the picker defaults are wrapped in a Format
      // element.
      if (this.Styles != null && this.Styles.DefaultStyle != null && this.Styles.DefaultStyle.Format != null)
      {
        extender.Format = this.Styles.DefaultStyle.Format.ToXml();
      }
      else
      {
        // The string array binds to string.Format's params object array, so its two items fill {0}
        // and {1}; a datePicker produces a Format element with Type Date and inner text d.
        extender.Format = string.Format(@"<Format Type=""{0}"">{1}</Format>", this.GetFormatPickerDefaults());
      }

      extender.IsEnabled = this.IsEnabled;
      extender.IsParentEnabled = this.IsParentEnabled;
      extender.IsParentReadOnly = this.IsParentReadOnly;
      extender.IsReadOnly = this.IsReadOnly;
      // Width in its string form, or "100%" when Width is empty.
      extender.Width = !this.Width.IsEmpty ? this.Width.ToString() : "100%";
      this.Controls.Add(extender);

      //// Invoke the base class implementation
      //// By default, this ensures that a control's children and label will be
      //// rendered into an HtmlGenericControl of type div.
      base.CreateChildControls();
    }

    /// <summary>
    /// This method generates markup based on the view type
    /// (design & run time).
    /// </summary>
    /// <param name="writer">The object that receives control content.</param>
    public override void RenderControl(HtmlTextWriter writer)
    {
      // First render base class implementation
      base.RenderControl(writer);

      // A preview box is rendered only in the DesignBrowser and RuntimeBrowser states; other
      // states rely on the children from CreateChildControls.
      if ((this.State == ControlState.DesignBrowser) || (this.State == ControlState.RuntimeBrowser))
      {
        // The preview box is never added to Controls and is disposed once it has been rendered.
        using (LookupBox lookupBox = new LookupBox())
        {
          lookupBox.ButtonIcon = "date";
          lookupBox.ID = this.UniqueID;
          lookupBox.Name = this.ControlName;
          lookupBox.ButtonID = this.ControlID + "_Image";
          // An explicit Width wins; otherwise the design or runtime default is used, both 100
          // percent.
          lookupBox.Width = (!(this._width.IsEmpty)) ? this._width : (this.State == ControlState.DesignBrowser) ? this._defaultWidth : this._defaultRuntimeWidth;

          // In the RuntimeBrowser preview the box is always disabled; at design time it follows
          // the enabled state of the control and its parent.
          if (this.State == ControlState.RuntimeBrowser)
          {
            lookupBox.Disabled = true;
          }
          else
          {
            lookupBox.Disabled = !(this.IsEnabled && this.IsParentEnabled);
          }

          lookupBox.ReadOnly = this.IsReadOnly || this.IsParentReadOnly;
          if (!string.IsNullOrEmpty(this.DefaultValue) && !this.DefaultValue.Equals(this._emptyValue))
          {
            // The date starts at DateTime.Now; "today" narrows it to midnight of today, while
            // "now" or any other value keeps the current time.
            DateTime date = DateTime.Now;

            if (this.DefaultValue == "today")
            {
              date = DateTime.Today;
            }
            else if (this.DefaultValue == "now")
            {
              date = DateTime.Now;
            }

            string format = string.Empty;
            // The style's Format is used only when the style builder accepts it as a date format;
            // an empty result falls through to the picker default below.
            if (this.Styles != null && this.Styles.DefaultStyle != null && this.Styles.DefaultStyle.Format != null)
            {
              if (this._webStyleBuilder.IsValidDateFormat(this.Styles.DefaultStyle.Format))
              {
                format = this._webStyleBuilder.ApplyDateFormat(this.Styles, this.DataType, date);
              }
            }

            if (string.IsNullOrEmpty(format))
            {
              var defaultFormat = this.GetFormatPickerDefaults();
              // Uses the second item of the picker defaults with a null culture, for example "d"
              // for a datePicker.
              format = this._webStyleBuilder.ApplyDateFormat((CultureInfo)null, defaultFormat[1], this.DataType, date);
            }

            lookupBox.Value = format;
          }

          // Adds "calendar-control" only if it is not already present, so it is not duplicated.
          if (lookupBox.CssClass.IndexOf("calendar-control") == -1) lookupBox.CssClass = lookupBox.CssClass + " calendar-control";
          if (this.State == ControlState.DesignBrowser)
          {
            lookupBox.CssClass += " designtime";
          }

          lookupBox.CssClass = lookupBox.CssClass + " " + this._calendarPicker.ToLower();

          // Overwrites the stored watermark with the picker-specific text, so WaterMarkText reads
          // differently after a render.
          this._waterMarkText = this.GetWaterMarkTextForPickerType();
          lookupBox.Watermark = this._waterMarkText;

          // Styles are applied to the preview only at design time, not in the RuntimeBrowser
          // state.
          if (!(this.State == ControlState.RuntimeBrowser))
          {
            this._webStyleBuilder.SetStyles(this.Styles, lookupBox);
          }

          lookupBox.SVG = this.getSvg();

          lookupBox.RenderControl(writer);
        }
      }

      // The sprite sheet is emitted in every state, after any preview box.
      HtmlGenericControl svgResource = this.getSvgResource();
      svgResource.RenderControl(writer);
    }

    /// <summary>
    /// Replaces the watermark only when it equals one of the three built-in resource texts, and
    /// custom text is kept. For example, the date text with picker "timePicker" becomes the time
    /// text; an unrecognised picker keeps the text unchanged.
    /// </summary>
    private string GetWaterMarkTextForPickerType()
    {
      string waterMarkText = this.WaterMarkText;
      if (this.IsDefaultWaterMark())
      {
        switch (this._calendarPicker)
        {
          case "dateTimePicker":
            waterMarkText = CalendarPickerConfigResources.CalendarDateTimeText;
            break;
          case "datePicker":
            waterMarkText = CalendarPickerConfigResources.CalendarDateText;
            break;
          case "timePicker":
            waterMarkText = CalendarPickerConfigResources.CalendarTimeText;
            break;
          default: break;
        }
      }

      return waterMarkText;
    }

    /// <summary>
    /// True when WaterMarkText equals any of the three built-in watermark resources; the comparison
    /// is ordinal and case-sensitive and needs a non-null WaterMarkText.
    /// </summary>
    private bool IsDefaultWaterMark()
    {
      return this.WaterMarkText.Equals(CalendarPickerConfigResources.CalendarDateTimeText) ||
              this.WaterMarkText.Equals(CalendarPickerConfigResources.CalendarDateText) ||
              this.WaterMarkText.Equals(CalendarPickerConfigResources.CalendarTimeText);
    }

    /// <summary>
    /// Loads the embedded SVG sprite sheet and parses it as XML. Its root element's markup goes
    /// into a div with the classes "svg-wrapper-calendar hidden". An absent root gives an empty
    /// div, and malformed XML makes LoadXml throw.
    /// </summary>
    private HtmlGenericControl getSvgResource()
    {
      var xmlDocument = new XmlDocument();
      var icons = ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.Calendar.Resources.CalendarIconSvgSpriteSheet.svg");
      xmlDocument.LoadXml(icons);

      var wrapper = new HtmlGenericControlInternal();
      wrapper.TagName = "div";
      wrapper.Attributes.Add("class", "svg-wrapper-calendar hidden");
      wrapper.InnerHtml = xmlDocument.DocumentElement?.OuterXml ?? string.Empty;
      return wrapper;
    }

    /// <summary>
    /// Builds an inline svg whose class and use reference share one symbol id chosen by picker
    /// type; a null or unrecognised picker gets the date symbol.
    /// </summary>
    private string getSvg()
    {
      // The SVG string replace with Sprite Sheet Symbol
      var output = "<svg viewBox=\"0 0 16 16\" class=\"{0}\"><use xlink:href=\"#{0}\" /></svg>";
      var symbolType = "svg-icon-calendar-date"; // By default, use the sprite symbol for date Symbol
      if (this._calendarPicker != null)
      {
        switch (this._calendarPicker)
        {
          case "timePicker":
            symbolType = "svg-icon-calendar-time";
            break;
          case "datePicker":
            symbolType = "svg-icon-calendar-date";
            break;
          case "dateTimePicker":
            symbolType = "svg-icon-calendar-date-time";
            break;
          default: break;
        }
      }

      return string.Format(output, symbolType).Trim();
    }
  }
}
