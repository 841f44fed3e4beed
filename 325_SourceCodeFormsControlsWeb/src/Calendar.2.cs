/*
 * Builds a date, time or date-time picker. CreateChildControls adds a lookup text box with a date
 * button and a CalendarExtender that receives the picker type, time format, intervals, first day
 * of week, time zone, data type, default value and a format XML. In Design and View states
 * RenderControl also renders a separate lookup box after the base output, previewing the default
 * value formatted as the picker would show it. GetFormatPickerDefaults supplies the fallback
 * format type and pattern for both the extender's format XML and that preview. The watermark is
 * swapped for the picker-specific resource text only when it still holds one of the three resource
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Properties;

namespace SourceCode.Forms.Controls.Web
{
    public class Calendar : BaseControl
    {
        #region Default Values
        /// <summary>
        /// Sentinel meaning "no default value"; it is the initial DefaultValue, and both child
        /// creation and preview skip default handling when DefaultValue is null, empty or this
        /// text.
        /// </summary>
        private const string _emptyValue = "empty";
        /// <summary>
        /// Per-instance builder set to apply only fonts and background from Styles.
        /// </summary>
        private WebStyleBuilder _webStyleBuilder;
        #endregion

        #region Member Variables
        private System.Web.UI.WebControls.Unit _width;
        private string _dataType;
        private bool _isVisible = true;
        /// <summary>
        /// Width used for an empty Width in Design state; the runtime default below is used in
        /// child creation and View state, and both are 100 percent.
        /// </summary>
        private System.Web.UI.WebControls.Unit _defaultWidth = System.Web.UI.WebControls.Unit.Percentage(100);
        private System.Web.UI.WebControls.Unit _defaultRuntimeWidth = new System.Web.UI.WebControls.Unit(100, System.Web.UI.WebControls.UnitType.Percentage);
        #endregion
        #region Constructors
        
        private string _waterMarkText = string.Empty;
        private string _toolTip = string.Empty;
        private string _defaultValue = _emptyValue;
        /// <summary>
        /// Picker settings are kept as strings and handed to the extender unchanged.
        /// </summary>
        private string _calendarPicker = "datePicker";
        private string _pickerTimeFormat = "shorttime";
        private string _pickerMinInterval = "1";
        private string _pickerSecInterval = "1";
        private string _pickerFirstDayOfWeek = "7";

        public Calendar()
        {
            // Registers the client behaviour script under the "CalendarBehaviour" key.
            ControlHelper.HandleExtraPaths(this, null, new List<string>() { "CalendarBehaviour:SourceCode.Forms.Controls.Web.Calendar.JS.CalendarBehavior.js" });

            Name = "Calendar";
            FriendlyName = "Calendar";
            _webStyleBuilder = new WebStyleBuilder();
            _webStyleBuilder.DoBorders = false;
            _webStyleBuilder.DoColumnSpacing = false;
            _webStyleBuilder.DoFonts = true;
            _webStyleBuilder.DoMargins = false;
            _webStyleBuilder.DoPadding = false;
            _webStyleBuilder.DoTextAlign = false;
            _webStyleBuilder.DoVerticalAlign = false;
            _webStyleBuilder.DoBackground = true;
        }
        #endregion

        #region Public Properties
        
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }
        
        public System.Web.UI.WebControls.Unit Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public string WaterMarkText
        {
            get { return _waterMarkText; }
            set { _waterMarkText = value; }
        }

        public string Tooltip
        {
            get { return _toolTip; }
            set { _toolTip = value; }
        }

        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public string CalendarPicker
        {
            get { return _calendarPicker; }
            set { _calendarPicker = value; }
        }

        public string PickerTimeFormat
        {
            get { return _pickerTimeFormat; }
            set { _pickerTimeFormat = value; }
        }

        public string PickerMinInterval
        {
            get { return _pickerMinInterval; }
            set { _pickerMinInterval = value; }
        }

        public string PickerSecInterval
        {
            get { return _pickerSecInterval; }
            set { _pickerSecInterval = value; }
        }

        public string PickerFirstDayOfWeek
        {
            get { return _pickerFirstDayOfWeek; }
            set { _pickerFirstDayOfWeek = value; }
        }

        public short TabIndex
        {
            get;
            set;
        }
        public string TimeZone { get; set; }
        #endregion

        /// <summary>
        /// Returns a two-element array: [0] is the format type and [1] the pattern. Example:
        /// timePicker with "HH:mm" gives {"Custom","HH:mm"}, timePicker with "shorttime" gives
        /// {"Date","t"}, and any picker other than dateTimePicker or timePicker gives {"Date","d"}.
        /// </summary>
        private string[] GetFormatPickerDefaults()
        {
            string[] formatCustomPicker =  new string[2];

            formatCustomPicker[0] = "Date";
            switch (_calendarPicker)
            {
                case "dateTimePicker":
                    formatCustomPicker[1] = "F";
                    break;
                case "timePicker":
                    switch (_pickerTimeFormat)
                    {
                        case "shorttime":
                            formatCustomPicker[1] = "t";
                            break;
                        case "longtime":
                            formatCustomPicker[1] = "T";
                            break;
                        // These patterns are passed through as custom formats instead of mapping
                        // to a standard format letter.
                        case "hh:mm:ss tt":
                        case "hh:mm tt":
                        case "hh tt":
                        case "HH:mm:ss":
                        case "HH:mm":
                        case "HH":
                            formatCustomPicker[0] = "Custom";
                            formatCustomPicker[1] = _pickerTimeFormat;
                            break;
                        // Unrecognised time formats fall back to the long time pattern "T".
                        default:
                            formatCustomPicker[1] = "T";
                            break;
                    }

                    break;
                default:
                    formatCustomPicker[1] = "d";
                    break;
            }

            return formatCustomPicker;
        }

        #region Protected Methods
        protected override void CreateChildControls()
        { 
            SourceCode.Forms.Web.Controls.LookupBox textBox = new SourceCode.Forms.Web.Controls.LookupBox();
            // Child IDs are ControlID plus fixed suffixes; the extender's TargetControlID and
            // PopupButtonID below use the same suffixes, so both must change together.
            textBox.ID = this.ControlID + "_TextBox";
            textBox.Name = this.ControlName;
            textBox.ButtonID = this.ControlID + "_Image";
            textBox.ButtonIcon = "date";
            // The box is disabled if either this control or its parent is disabled.
            textBox.Disabled = !this.IsParentEnabled || !this.IsEnabled;
            textBox.Width = _width.IsEmpty ? _defaultRuntimeWidth : _width;
            textBox.IsVisible = _isVisible;
            textBox.ReadOnly = this.IsReadOnly || this.IsParentReadOnly;
            textBox.Watermark = _waterMarkText;
            textBox.Description = _toolTip;
            textBox.EnableViewState = false;
            textBox.TabIndex = TabIndex;
            // Appends the lower-cased picker name as a class, for example "datepicker" for the
            // default picker.
            textBox.CssClass += " calendar-control " + _calendarPicker.ToLower();

            _webStyleBuilder.SetStyles(Styles, textBox);
            this.Controls.Add(textBox);

            CalendarExtender calendarextender = new CalendarExtender();
            calendarextender.ControlID = this.ControlID;
            calendarextender.TargetControlID = this.ControlID + "_TextBox";
            calendarextender.PopupButtonID = this.ControlID + "_Image";
            calendarextender.IsVisible = this.IsVisible;
            calendarextender.IsParentVisible = this.IsParentVisible;
            calendarextender.CalendarPicker = _calendarPicker;
            calendarextender.PickerTimeFormat = _pickerTimeFormat;
            calendarextender.PickerMinInterval = _pickerMinInterval;
            calendarextender.PickerSecInterval = _pickerSecInterval;
            calendarextender.PickerFirstDayOfWeek = _pickerFirstDayOfWeek;
            calendarextender.TabIndex = this.TabIndex;
            calendarextender.TimeZone = TimeZone;
            calendarextender.DataType = DataType.ToLowerInvariant();

            // A null, empty or "empty" default leaves the extender's DefaultValue unset.
            if (!string.IsNullOrEmpty(DefaultValue) && DefaultValue != _emptyValue)
                calendarextender.DefaultValue = DefaultValue;

            // An explicit format in the default style is sent as its own XML; otherwise a format
            // element is built from the picker defaults.
            if (Styles != null && Styles.DefaultStyle != null && Styles.DefaultStyle.Format != null)
            {
                calendarextender.Format = Styles.DefaultStyle.Format.ToXml();
            }
            else
            {
                // The string[] fills the params object[] argument, so its two items become {0} and
                // {1}; the default datePicker yields <Format Type="Date">d</Format>.
                calendarextender.Format = string.Format("<Format Type=\"{0}\">{1}</Format>",GetFormatPickerDefaults());
            }


            calendarextender.IsEnabled = this.IsEnabled;
            calendarextender.IsParentEnabled = this.IsParentEnabled;
            calendarextender.IsParentReadOnly = this.IsParentReadOnly;
            calendarextender.IsReadOnly = this.IsReadOnly;
            // An empty Width is sent to the extender as "100%".
            calendarextender.Width = !Width.IsEmpty ? Width.ToString() : "100%";
            this.Controls.Add(calendarextender);

            base.CreateChildControls();
        }


        /// <summary>
        /// The base output is written first; the preview box is added only in Design or View state.
        /// </summary>
        public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
        {
            base.RenderControl(writer);

            if (State == ControlState.Design || State == ControlState.View)
            {
                // The preview box is created per render and disposed by the using block once
                // written.
                using (var textBox = new SourceCode.Forms.Web.Controls.LookupBox())
                {
                    textBox.ButtonIcon = "date";
                    textBox.ID = this.UniqueID;
                    textBox.Name = this.ControlName;
                    textBox.ButtonID = this.ControlID + "_Image";
                    // Empty width uses the design default in Design state and the runtime default
                    // in View state, both 100 percent.
                    textBox.Width = _width.IsEmpty ? (this.State == ControlState.Design ? _defaultWidth : _defaultRuntimeWidth) : _width;
                    // View state always shows the preview disabled, whatever the enabled flags
                    // say.
                    if (this.State == ControlState.View)
                        textBox.Disabled = true;
                    else
                        textBox.Disabled = !this.IsEnabled || !this.IsParentEnabled;
                    textBox.ReadOnly = this.IsReadOnly || this.IsParentReadOnly;

                    if (!string.IsNullOrEmpty(DefaultValue) && !DefaultValue.Equals(_emptyValue))
                    {
                        // Any default other than "today" or "now" previews the current date and
                        // time; "today" gives midnight of the current day.
                        DateTime defaultValue = DateTime.Now;
                        if (DefaultValue == "today")
                        {
                            defaultValue = DateTime.Today;
                        }
                        else if (DefaultValue == "now")
                        {
                            defaultValue = DateTime.Now;
                        }
                        var value = string.Empty;
                        // The style's own format is used only if the builder accepts it as a date
                        // format and returns text; otherwise the picker default pattern is applied
                        // with a null culture, for example "T" for a timePicker with "longtime".
                        if (Styles != null && Styles.DefaultStyle != null && Styles.DefaultStyle.Format != null)
                        {
                            if (_webStyleBuilder.IsValidDateFormat(Styles.DefaultStyle.Format))
                            {
                                value = _webStyleBuilder.ApplyDateFormat(Styles, DataType, defaultValue);
                            }
                        }
                        if(string.IsNullOrEmpty(value))
                        {
                            var defaults = GetFormatPickerDefaults();
                            value = _webStyleBuilder.ApplyDateFormat((System.Globalization.CultureInfo)null, defaults[1], DataType, defaultValue);
                        }

                        textBox.Value = value;
                    }

                    if (!textBox.CssClass.Contains("calendar-control"))
                        textBox.CssClass = textBox.CssClass + textBox.CssClass + " calendar-control";

                    if (this.State == ControlState.Design)
                    {
                        textBox.CssClass += " designtime";
                    }

                    textBox.CssClass += " " + _calendarPicker.ToLower();

                    // Writes the result back into the field, so WaterMarkText itself returns the
                    // picker-specific text afterwards.
                    _waterMarkText = GetWaterMarkTextForPickerType();
                    textBox.Watermark = _waterMarkText;

                    // Style settings are not applied to the preview in View state.
                    if (this.State != ControlState.View)
                    {
                        _webStyleBuilder.SetStyles(Styles, textBox);
                    }

                    textBox.RenderControl(writer);
                }
            }
        }

        /// <summary>
        /// Custom watermark text is kept; only a resource default is replaced. Example:
        /// WaterMarkText equal to CalendarDateText with a timePicker returns CalendarTimeText, and
        /// an unknown picker name keeps the current text.
        /// </summary>
        private string GetWaterMarkTextForPickerType()
        {
            var watermark = this.WaterMarkText;
            if (IsDefaultWaterMark())
            {
                switch (_calendarPicker)
                {
                    case "dateTimePicker":
                        watermark = CalendarPickerConfigResources.CalendarDateTimeText;
                        break;
                    case "datePicker":
                        watermark = CalendarPickerConfigResources.CalendarDateText;
                        break;
                    case "timePicker":
                        watermark = CalendarPickerConfigResources.CalendarTimeText;
                        break;
                }
            }
            return watermark;
        }

        /// <summary>
        /// True when the current watermark exactly matches any of the three picker resource
        /// strings.
        /// </summary>
        private bool IsDefaultWaterMark()
        {
            return (WaterMarkText.Equals(CalendarPickerConfigResources.CalendarDateTimeText) ||
                   WaterMarkText.Equals(CalendarPickerConfigResources.CalendarDateText) ||
                    WaterMarkText.Equals(CalendarPickerConfigResources.CalendarTimeText));
        }
        #endregion

    }
}
