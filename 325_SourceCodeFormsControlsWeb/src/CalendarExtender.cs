/*
 * Declares the server-side settings for a calendar behaviour that attaches to a LookupBox and
 * whose client logic lives in an embedded script. Each property stores its value through the base
 * class's GetPropertyValue and SetPropertyValue under a key equal to the property name. Each
 * getter passes the same fallback that its DefaultValue attribute declares. ClientPropertyName
 * gives the name the value is published under for the client, so changing that attribute changes
 * what the script must read, while renaming the property changes only the server-side key. The
 * class holds no other state and needs no particular call order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;

namespace SourceCode.Forms.Controls.Web
{
	/// <summary>
	/// The first argument names the client component type and the second names the embedded script
	/// resource that implements it. TargetControlType limits attachment to LookupBox controls, and
	/// Designer ties in a designer type that is loaded by name.
	/// </summary>
	[ClientScriptResource("SourceCode.Forms.Controls.Web.CalendarBehavior", "SourceCode.Forms.Controls.Web.Calendar.JS.CalendarBehavior.js")]
	[System.Drawing.ToolboxBitmap(typeof(CalendarExtender), "Calendar.Calendar.ico")]
	[TargetControlType(typeof(LookupBox))]
	[Designer("SourceCode.Forms.Controls.Web.CalendarDesigner, SourceCode.Forms.Controls.Web")] 
	public class CalendarExtender : ExtenderControlBase
	{
		/// <summary>
		/// Format is stored and sent as raw text; nothing here checks it against a pattern, so any
		/// string reaches the client unchanged.
		/// </summary>
		[ClientPropertyName("_format")]
		[DefaultValue((string)"d")]
		[ExtenderControlProperty]
        public string Format
        {
			get { return GetPropertyValue("Format", "d"); }
            set { SetPropertyValue("Format", value); }
		}

        [ClientPropertyName("_animated")]
		[DefaultValue(true)]
        [ExtenderControlProperty]
        public bool Animated
        {
			get { return GetPropertyValue("Animated", true); }
            set { SetPropertyValue("Animated", value); }
		}

        /// <summary>
        /// Unlike PickerFirstDayOfWeek, which is a string, this uses the FirstDayOfWeek enum from
        /// System.Web.UI.WebControls, and its fallback FirstDayOfWeek.Default must stay identical
        /// in the getter and in DefaultValue.
        /// </summary>
        [ClientPropertyName("_firstDayOfWeek")]
		[DefaultValue(FirstDayOfWeek.Default)]
        [ExtenderControlProperty]
		public FirstDayOfWeek FirstDayOfWeek
        {
			get { return GetPropertyValue("FirstDayOfWeek", FirstDayOfWeek.Default); }
            set { SetPropertyValue("FirstDayOfWeek", value); }
		}

        /// <summary>
        /// Holds the ID of the control that opens the popup, and IDReferenceProperty marks it as
        /// naming another control rather than carrying data. Its client name is button, with no
        /// leading underscore unlike the other properties, so the script must read it under exactly
        /// that name.
        /// </summary>
        [ClientPropertyName("button")]
		[IDReferenceProperty]
		[DefaultValue("")]
		[ElementReference]
        [ExtenderControlProperty]
        public string PopupButtonID
        {
			get { return GetPropertyValue("PopupButtonID", String.Empty); }
            set { SetPropertyValue("PopupButtonID", value); }
		}

        /// <summary>
        /// The four visibility and enabled flags fall back to true and the two read-only flags to
        /// false, so an untouched extender reports an interactive control. Each parent flag is
        /// stored and sent separately from the control's own flag and is not combined with it here.
        /// </summary>
        [ClientPropertyName("_isVisible")]
        [DefaultValue(true)]
        [ExtenderControlProperty]
        public bool IsVisible
        {
            get { return GetPropertyValue("IsVisible", true); }
            set { SetPropertyValue("IsVisible", value); }
        }

        [ClientPropertyName("_isParentVisible")]
        [DefaultValue(true)]
        [Description("Indicates whether the control's parent is visible or not")]
        [ExtenderControlProperty]
        public bool IsParentVisible
        {
            get { return GetPropertyValue("IsParentVisible", true); }
            set { SetPropertyValue("IsParentVisible", value); }
        }

        [ClientPropertyName("_isEnabled")]
        [DefaultValue(true)]
        [ExtenderControlProperty]
        [Description("Indicates whether the control is visible or not")]
        public bool IsEnabled
        {
            get { return GetPropertyValue("IsEnabled", true); }
            set { SetPropertyValue("IsEnabled", value); }
        }

        [ClientPropertyName("_isParentEnabled")]
        [DefaultValue(true)]
        [ExtenderControlProperty]
        [Description("Indicates whether the control is visible or not")]
        public bool IsParentEnabled
        {
            get { return GetPropertyValue("IsParentEnabled", true); }
            set { SetPropertyValue("IsParentEnabled", value); }
        }

        [ClientPropertyName("_isReadOnly")]
        [DefaultValue(false)]
        [ExtenderControlProperty]
        [Description("Indicates whether the control is read-only or not")]
        public bool IsReadOnly
        {
            get { return GetPropertyValue("IsReadOnly", false); }
            set { SetPropertyValue("IsReadOnly", value); }
        }

        [ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        [ExtenderControlProperty]
        [Description("Indicates whether the control's parent is read-only or not")]
        public bool IsParentReadOnly
        {
            get { return GetPropertyValue("IsParentReadOnly", false); }
            set { SetPropertyValue("IsParentReadOnly", value); }
        }

        [ClientPropertyName("_width")]
        [DefaultValue("100%")]
        [ExtenderControlProperty]
        [Description("Indicates a control's width")]
        public string Width
        {
            get { return GetPropertyValue("Width", "100%"); }
            set { SetPropertyValue("Width", value); }
        }

        /// <summary>
        /// CalendarPicker, PickerTimeFormat and the interval and first-day settings below are plain
        /// strings with string fallbacks such as datePicker, shorttime and 1. Nothing here parses
        /// or range-checks them, so a non-numeric interval is passed to the client as given.
        /// </summary>
        [ClientPropertyName("_calendarPicker")]
        [DefaultValue("datePicker")]
        [ExtenderControlProperty]
        [Description("Indicates the calendar picker type (date, time, date and time) used by the control")]
        public string CalendarPicker
        {
            get { return GetPropertyValue("CalendarPicker", "datePicker"); }
            set { SetPropertyValue("CalendarPicker", value); }
        }

        [ClientPropertyName("_pickerTimeFormat")]
        [DefaultValue("shorttime")]
        [ExtenderControlProperty]
        [Description("Indicates the time format used by the calendar picker")]
        public string PickerTimeFormat
        {
            get { return GetPropertyValue("PickerTimeFormat", "shorttime"); }
            set { SetPropertyValue("PickerTimeFormat", value); }
        }

        [ClientPropertyName("_pickerMinInterval")]
        [DefaultValue("1")]
        [ExtenderControlProperty]
        [Description("Indicates the minute interval used by the calendar picker")]
        public string PickerMinInterval
        {
            get { return GetPropertyValue("PickerMinInterval", "1"); }
            set { SetPropertyValue("PickerMinInterval", value); }
        }

        [ClientPropertyName("_pickerSecInterval")]
        [DefaultValue("1")]
        [ExtenderControlProperty]
        [Description("Indicates the second interval used by the calendar picker")]
        public string PickerSecInterval
        {
            get { return GetPropertyValue("PickerSecInterval", "1"); }
            set { SetPropertyValue("PickerSecInterval", value); }
        }

        [ClientPropertyName("_pickerFirstDayOfWeek")]
        [DefaultValue("7")]
        [ExtenderControlProperty]
        [Description("Indicates the first day of the week used by the calendar picker")]
        public string PickerFirstDayOfWeek
        {
            get { return GetPropertyValue("PickerFirstDayOfWeek", "7"); }
            set { SetPropertyValue("PickerFirstDayOfWeek", value); }
        }

        /// <summary>
        /// The (short)0 cast makes the fallback passed to GetPropertyValue match the property's
        /// short type.
        /// </summary>
        [ClientPropertyName("_tabIndex")]
        [DefaultValue(0)]
        [ExtenderControlProperty]
        [Description("The tab index of the control.")]
        public short TabIndex
        {
            get { return GetPropertyValue("TabIndex", (short)0); }
            set { SetPropertyValue("TabIndex", value); }
        }

        /// <summary>
        /// TimeZone, DataType and DefaultValue are likewise stored as text; DataType falls back to
        /// datetime and the other two fall back to String.Empty.
        /// </summary>
        [ClientPropertyName("_timeZone")]
        [DefaultValue("")]
        [ExtenderControlProperty]
        [Description("The TimeZone of the control.")]
        public string TimeZone
        {
            get { return GetPropertyValue("TimeZone", String.Empty); }
            set { SetPropertyValue("TimeZone", value); }
        }

        [ClientPropertyName("_dataType")]
        [DefaultValue("datetime")]
        [ExtenderControlProperty]
        [Description("The data type of the control.")]
        public string DataType
        {
            get { return GetPropertyValue("DataType", "datetime"); }
            set { SetPropertyValue("DataType", value); }
        }

        [ClientPropertyName("_defaultValue")]
        [DefaultValue("")]
        [ExtenderControlProperty]
        [Description("The initial default value of the control.")]
        public string DefaultValue
        {
            get { return GetPropertyValue("DefaultValue", String.Empty); }
            set { SetPropertyValue("DefaultValue", value); }
        }
	}
}
