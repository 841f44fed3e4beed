/*
 * Renders a multi-line text input inside a skinned frame. The frame is an outer div carrying state
 * classes and width, a three-by-three grid of divs for the top, middle and bottom borders, the
 * textarea in the middle cell, and a watermark div. Unlike the other input controls here, it
 * derives from WebControl and reuses that base class's CssClass, Width, Height, TabIndex and
 * Style, copying selected font and colour entries from Style onto the textarea. ClientID is
 * overridden to return the plain ID, matching the id attribute Render writes. The watermark goes
 * out twice: JSON-encoded in a data-options attribute and as text in the watermark div.
 */
#region "Using Directives"

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion

namespace SourceCode.Forms.Web.Controls.Input
{

    /// <remarks />
    [DefaultProperty("Label"), ToolboxData("<{0}:TextArea runat=\"server\"></{0}:TextArea>")]
    public class TextArea : WebControl
    {
        #region "Fields"

        bool _required;
        /// <summary>
        /// Zero, the default, leaves out the cols attribute.
        /// </summary>
        int _cols;
        bool _readOnly;
        bool _disabled;
        /// <summary>
        /// Zero, the default, leaves out the maxLength attribute.
        /// </summary>
        long _maxLength;
        bool _isBorderless;
        bool _isHorizontal;
        String _label = String.Empty;
        /// <summary>
        /// Defaults to 4 rows; setting zero writes an empty rows attribute.
        /// </summary>
        int _rows = 4;
        /// <summary>
        /// Written as data-defaultValue on the outer div when non-empty; it does not fill the
        /// textarea, which shows only Value.
        /// </summary>
        string _defaultValue = String.Empty;
        string _name = String.Empty;
        string _description = String.Empty;
        string _watermark = String.Empty;
        string _value = String.Empty;
        /// <summary>
        /// This is separate from the base Visible: false still writes all the markup but adds
        /// display:none to the outer div.
        /// </summary>
        bool _isVisible = true; //default value is true

        #endregion

        #region "Constructors"

        /// <remarks />
        public TextArea()
        { }

        /// <summary>
        /// Constructor for the textarea control
        /// </summary>
        /// <param name="id">ID of the control</param>
        public TextArea(string id)
        {
            this.ID = id;
        }

        /// <summary>
        /// Construtor for the textarea control
        /// </summary>
        /// <param name="id">ID of the control</param>
        /// <param name="label">The control label</param>
        public TextArea(string id, string label)
        {
            this.ID = id;
            this.Label = label;
        }

        /// <summary>
        /// Constructor for the textarea control
        /// </summary>
        /// <param name="id">ID of the control</param>
        /// <param name="label">The control label</param>
        /// <param name="rows">The height of the control in rows</param>
        /// <param name="cols">The width of the control in columns</param>
        public TextArea(string id, string label, int rows, int cols)
        {
            this.ID = id;
            this.Label = label;
            this.Rows = rows;
            this.Columns = cols;
        }

        /// <summary>
        /// Constructor for the textarea control
        /// </summary>
        /// <param name="id">ID of the control</param>
        /// <param name="label">The control label</param>
        /// <param name="rows">The height of the control in rows</param>
        /// <param name="cols">The width of the control in columns</param>
        public TextArea(string id, string label, int rows, int cols, bool required)
        {
            this.ID = id;
            this.Label = label;
            this.Rows = rows;
            this.Columns = cols;
            this.Required = required;
        }

        /// <summary>
        /// Constructor for the textarea control
        /// </summary>
        /// <param name="id">ID of the control</param>
        /// <param name="label">The control label</param>
        /// <param name="rows">The height of the control in rows</param>
        /// <param name="cols">The width of the control in columns</param>
        public TextArea(string id, string label, int rows, int cols, bool required, bool disabled)
        {
            this.ID = id;
            this.Label = label;
            this.Rows = rows;
            this.Columns = cols;
            this.Required = required;
            this.Disabled = disabled;
        }

        #endregion

        #region "Properties"

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Required
        {
            get { return _required; }
            set { _required = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public int Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public int Columns
        {
            get { return _cols; }
            set { _cols = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Disabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool IsBorderless
        {
            get { return _isBorderless; }
            set { _isBorderless = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool IsHorizontal
        {
            get { return _isHorizontal; }
            set { _isHorizontal = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <remarks />
        [Bindable(true), DefaultValue(""), Localizable(true)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// The text a screen reader gives for the text area (the form text area, 325), written as data-accessibilitytext.
        /// </summary>
        public string AccessibilityText { get; set; }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Watermark
        {
            get { return _watermark; }
            set { _watermark = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public long MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; }
        }
        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        /// <remarks />
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }
        /// <remarks />
        public override string ClientID
        {
            get { return this.ID; }
        }

        #endregion

        #region "Render"

        /// <summary>
        /// The markup order builds the frame: outer div, top row, the middle row opened down to the
        /// wrapper div, then the textarea and watermark, then the rest of the middle row and the
        /// bottom row. The wrapper div's height style is always written from Height.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {

            writer.Write("<div class=\"input-control text-input");
            if (Disabled)
                writer.Write(" disabled");
            if (ReadOnly)
                writer.Write(" read-only");
            if (!string.IsNullOrEmpty(CssClass))
            {
                writer.Write(" ");
                writer.Write(CssClass);
            }
            writer.Write("\"");
            // The outer div's style comes only from Width and IsVisible, and the attribute is
            // skipped when neither applies. Example: Width 200px with IsVisible false gives
            // style="width:200px;display:none;".
            var style = new StringBuilder();
            if (Width != Unit.Empty)
                style.Append("width:" + Width + ";");
            if (!IsVisible)
                style.Append("display:none;");
            if (style.Length > 0)
                writer.Write(" style=\"" + style.ToString() + "\"");
            if (Description != "")
                writer.Write(" title=\"" + HttpUtility.HtmlAttributeEncode(Description) + "\"");
            if (DefaultValue != "")
                writer.Write(" data-defaultValue=\"" + HttpUtility.HtmlAttributeEncode(DefaultValue) + "\"");
            writer.Write(">");
            writer.Write("<div class=\"input-control-t\"><div class=\"input-control-t-l\"></div><div class=\"input-control-t-c\"></div><div class=\"input-control-t-r\"></div></div>");
            writer.Write("<div class=\"input-control-m\"><div class=\"input-control-m-l\"></div><div class=\"input-control-m-c\"><div class=\"input-control-wrapper\" style=\"height:" + Height + "\">");
            
            writer.Write("<textarea");
            if (this.ID != "") writer.Write(" id=\"" + this.ID + "\"");
            if (!String.IsNullOrEmpty(Name)) writer.Write(" name=\"" + HttpUtility.HtmlAttributeEncode(Name) + "\"");
            // tabindex is always written, as 0 when TabIndex was never set.
            writer.Write(" tabindex=\"" + TabIndex + "\"");
            // An explicit zero writes rows="" rather than leaving the attribute out.
            writer.Write(" rows=\"" + (Rows != 0 ? Rows.ToString() : "") + "\"");
            if (Columns != 0) writer.Write("cols=\"" + Columns.ToString() + "\"");
            // Disabled and ReadOnly map to separate attributes here: a read-only textarea can
            // still take focus and is submitted with the form, while a disabled one is not.
            if (Disabled) writer.Write(" disabled=\"disabled\"");
            if (ReadOnly) writer.Write(" readonly=\"readonly\"");
            // These data- attributes have no built-in browser effect and only mark options for
            // client script to read.
            if (IsBorderless) writer.Write(" data-isBorderless=\"isBorderless\"");
            if (IsHorizontal) writer.Write(" data-isHorizontal=\"isHorizontal\"");
            if (!string.IsNullOrEmpty(AccessibilityText)) writer.Write(" data-accessibilitytext=\"" + HttpUtility.HtmlAttributeEncode(AccessibilityText) + "\"");
            if (MaxLength != 0) writer.Write(" maxLength=\"" + MaxLength + "\"");
            if (Watermark != "")
            {
                // The watermark is serialised as JSON and then HTML-encoded to fit in a quoted
                // attribute. Example: "Type here" gives
                // data-options="{&quot;watermark&quot;:&quot;Type here&quot;}".
                var options = new Dictionary<string, object> { { "watermark", Watermark } };
                JavaScriptSerializer js = new JavaScriptSerializer();
                writer.Write(" data-options=\"" + this.Context.Server.HtmlEncode(js.Serialize(options)) + "\"");
            }
            // sb collects the textarea's own inline style, copying just six entries from the
            // control's Style collection: font-family, font-size, font-weight, color, font-style
            // and text-decoration. Each entry is written with a trailing semicolon when non-empty.
            var sb = new StringBuilder();
            if (Width != Unit.Empty)
                style.Append("width:" + Width);
            if (Height != Unit.Empty)
                style.Append("height:" + Height);
            if (!string.IsNullOrEmpty(this.Style["font-family"]))
            {

                sb.Append("font-family:" + this.Style["font-family"] + ";");
            }
            if (!string.IsNullOrEmpty(this.Style["font-size"]))
            {

                sb.Append("font-size:" + this.Style["font-size"] + ";");
            }
            if (!string.IsNullOrEmpty(this.Style["font-weight"]))
            {

                sb.Append("font-weight:" + this.Style["font-weight"] + ";");
            }
            if (!string.IsNullOrEmpty(this.Style["color"]))
            {

                sb.Append("color:" + this.Style["color"] + ";");
            }
            if (!string.IsNullOrEmpty(this.Style["font-style"]))
            {

                sb.Append("font-style:" + this.Style["font-style"] + ";");
            }
            if (!string.IsNullOrEmpty(this.Style["text-decoration"]))
            {

                sb.Append("text-decoration:" + this.Style["text-decoration"] + ";");
            }
            // The textarea's style attribute is omitted when none of the six entries is set.
            if (sb.Length > 0)
                writer.Write(" style=\"" + sb.ToString() + "\"");
            writer.Write(">");
            // WriteEncodedText HTML-encodes Value so any markup in it shows as literal text; a
            // null or empty Value leaves the textarea empty.
            if (!String.IsNullOrEmpty(Value)) writer.WriteEncodedText(Value);
            writer.Write("</textarea>");

            // The watermark div is written in both branches and stays empty when Watermark is "".
            // With a watermark, the div is hidden whenever Value is not "". Example: Value "abc"
            // gives style="display:none;".
            if (Watermark != "")
            {
                writer.Write("<div class=\"input-control-watermark\"");
                if (Value != "")
                    writer.Write(" style=\"display:none;\"");
                writer.Write(">" + HttpUtility.HtmlEncode(Watermark) + "</div>");
            }
            else
                writer.Write("<div class=\"input-control-watermark\"></div>");

            // Closes the wrapper and the middle cell, adds the right border cell, then closes the
            // middle row; the bottom row that follows mirrors the top row.
            writer.Write("</div></div><div class=\"input-control-m-r\"></div></div>");
            writer.Write("<div class=\"input-control-b\"><div class=\"input-control-b-l\"></div><div class=\"input-control-b-c\"></div><div class=\"input-control-b-r\"></div></div>");

            writer.Write("</div>");
        }

        #endregion
    }
}
