/*
 * Renders a lookup field as HTML: a text input framed by nested divs, with hidden accessibility
 * spans, an optional watermark and a trigger link drawn as an ellipsis or an icon. The properties
 * only store values in private fields, and Render reads them all in one pass and writes the markup
 * with HtmlTextWriter. Each AddAttribute and AddStyleAttribute call queues a value that the next
 * RenderBeginTag applies. Because of that queue, the order of the add calls relative to the begin
 * tags decides which element gets each attribute, and every RenderBeginTag must be matched by a
 * RenderEndTag so the nesting closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;

namespace SourceCode.Forms.Web.Controls
{
    #region LookupBox

    [DefaultProperty("Text"),
    ToolboxData("<{0}:LookupBox runat=server></{0}:LookupBox>")]

    public class LookupBox : WebControl
    {

        private string _name = string.Empty;
        private string _icon = string.Empty;
        private bool _readOnly = false;
        private string _watermark = string.Empty;
        private string _value = string.Empty;
        private string _buttonID = string.Empty;
        private string _buttonIcon = string.Empty;
        private string _buttonTooltip = string.Empty;
        private bool _isVisible = true;
        private bool _display = false;
        private bool _disabled = false;
        private bool _required = false;
        private string _description = string.Empty;
        private string _svg = string.Empty;

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public bool Required
        {
            get
            {
                return _required;
            }
            set
            {
                _required = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(false)]
        [Localizable(true)]
        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
            set
            {
                _readOnly = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(false)]
        [Localizable(true)]
        public bool Display
        {
            get
            {
                return _display;
            }
            set
            {
                _display = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public bool Disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                _disabled = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Watermark
        {
            get { return _watermark; }
            set { _watermark = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string ButtonID
        {
            get
            {
                return _buttonID;
            }
            set
            {
                _buttonID = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string ButtonIcon
        {
            get
            {
                return _buttonIcon;
            }
            set
            {
                _buttonIcon = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string ButtonTooltip
        {
            get
            {
                return _buttonTooltip;
            }
            set
            {
                _buttonTooltip = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string SVG
        {
            get
            {
                return _svg;
            }
            set
            {
                _svg = value;
            }
        }

        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(true)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
            }
        }

        private string _accessibilityText = "";
        public string AccessibilityText
        {
            get
            {
                // An empty or null override falls back to Name: with no text set and Name
                // "Customer", both the label span and data-accessibilitytext get "Customer".
                if (!string.IsNullOrEmpty(_accessibilityText))
                {
                    return _accessibilityText;
                }
                return Name;
            }
            set
            {
                _accessibilityText = value;
            }
        }

        /// <summary>
        /// Gets the client ID
        /// </summary>
        public override string ClientID
        {
            get
            {
                // ClientID returns the server ID unchanged, with no naming-container prefix, so
                // the id written on the input matches the ID set on the control.
                return this.ID;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // One list supplies the class attribute for three elements in turn: the outer div, the
            // input and the trigger link. It is cleared before each reuse.
            List<string> styleClasses = new List<string>();

            styleClasses.Add("input-control");
            styleClasses.Add("select-box");
            styleClasses.Add("lookup-box");
            if (!string.IsNullOrEmpty(Icon))
            {
                styleClasses.Add("icon-control");
                styleClasses.Add(Icon);
            }
            if (Disabled)
            {
                styleClasses.Add("disabled");
            }
            if (ReadOnly)
            {
                styleClasses.Add("read-only");
            }
            // The page-supplied CssClass goes last: Icon "search", Disabled true and CssClass
            // "wide" give "input-control select-box lookup-box icon-control search disabled wide".
            if (!string.IsNullOrEmpty(CssClass))
            {
                styleClasses.Add(CssClass);
            }

            writer.AddAttribute("class", string.Join(" ", styleClasses.ToArray()));
            writer.AddAttribute("role", "presentation");

            if (!string.IsNullOrEmpty(Description))
            {
                writer.AddAttribute("title", Description);
            }

            if (!string.IsNullOrEmpty(Name))
            {
                writer.AddAttribute("name", HttpUtility.HtmlAttributeEncode(Name));
            }

            // A control that is not visible still writes all its markup but gets display:none on
            // the outer div.
            if (!IsVisible)
            {
                writer.AddStyleAttribute("display", "none");
            }

            // Width is written only when it has been set; Unit.ToString gives text such as
            // "150px".
            if (this.Width != Unit.Empty)
                writer.AddStyleAttribute("width", this.Width.ToString());

            // Opens the outer div, which takes every attribute queued above. The writer keeps a
            // stack of open tags, so the RenderEndTag calls further down close these divs
            // innermost first.
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute("class", "styling-outer-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute("class", "input-control-body styling-left");
            // The frame is a three by three grid of divs: a top row t-l, t-c, t-r; a middle row
            // m-l, m-c, m-r with the input in m-c; and a bottom row b-l, b-c, b-r. The edge and
            // corner divs are written empty and carry only a class.
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute("class", "input-control-t");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute("class", "input-control-t-l");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute("class", "input-control-t-c");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute("class", "input-control-t-r");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.AddAttribute("class", "input-control-m");
            writer.AddAttribute("role", "presentation");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute("class", "input-control-m-l");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute("class", "input-control-m-c styling-inner-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // This class is not consumed by the raw Write calls below, which bypass the attribute
            // queue. It stays queued and lands on the div opened after the two spans.
            writer.AddAttribute("class", "input-control-wrapper");
            string accessibilityId = string.Empty;
            string accessibilityDescriptionId = string.Empty;
            // Accessibility ids come from the ID by swapping its "_TextBox" part: the ID
            // "Lookup1_TextBox" gives "Lookup1_AccessibilityLabel" and
            // "Lookup1_AccessibilityDescription". Without "_TextBox" in the ID both ids stay
            // empty, the spans are written with id="", and the aria attributes below are skipped.
            if (!string.IsNullOrEmpty(this.ID) && this.ID.Contains("_TextBox"))
            {
                accessibilityId = this.ID.Replace("_TextBox", "_AccessibilityLabel");
                accessibilityDescriptionId = this.ID.Replace("_TextBox", "_AccessibilityDescription");
            }
            // The label span is written as raw text and hidden, and it holds the HTML-encoded
            // accessibility text that aria-labelledby on the input points to.
            writer.Write("<span class=\"accessibility-label\" id=\"" + accessibilityId + "\" hidden >");
            if (!string.IsNullOrEmpty(AccessibilityText))
            {
                writer.Write(HttpUtility.HtmlEncode(AccessibilityText));
            }
            writer.Write("</span>");
            // The description span is always written empty here; the input's aria-describedby
            // refers to it by id.
            writer.Write("<span class=\"accessibility-description\" id=\"" + accessibilityDescriptionId + "\" hidden ></span>");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute("type", "text");
            writer.AddAttribute("id", HttpUtility.HtmlAttributeEncode(this.ID));
            if (!string.IsNullOrEmpty(accessibilityId))
            {
                writer.AddAttribute("aria-labelledby", accessibilityId);
            }
            if (!string.IsNullOrEmpty(accessibilityDescriptionId))
            {
                writer.AddAttribute("aria-describedby", accessibilityDescriptionId);
            }
            if (!string.IsNullOrEmpty(AccessibilityText))
            {
                writer.AddAttribute("data-accessibilitytext", AccessibilityText);
            }

            // The input's classes start over from two base classes, with "required" added when
            // Required is set.
            styleClasses.Clear();
            styleClasses.Add("input-control");
            styleClasses.Add("styling-font");
            if (Required)
            {
                styleClasses.Add("required");
            }

            writer.AddAttribute("class", string.Join(" ", styleClasses.ToArray()));
            // The watermark travels as JSON in data-options: Watermark "Search" gives
            // {"watermark":"Search"}, and the serializer escapes any quotes in the text.
            if (!string.IsNullOrEmpty(Watermark))
            {
                Dictionary<string, object> watermarkData = new Dictionary<string, object>();
                watermarkData["watermark"] = this.Watermark;
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                writer.AddAttribute("data-options", serializer.Serialize(watermarkData));
            }

            if (Disabled)
            {
                writer.AddAttribute("disabled", "disabled");
            }
            // Display and ReadOnly both make the input readonly, but only ReadOnly adds the
            // read-only class to the outer div.
            if (ReadOnly || Display)
            {
                writer.AddAttribute("readonly", "readonly");
            }
            if (!string.IsNullOrEmpty(Value))
            {
                writer.AddAttribute("value", Value);
            }
            // support modern skin property style
            if (!string.IsNullOrEmpty(Style["font-family"]))
            {
                // Only these six entries of the control's Style collection are copied, and they go
                // onto the input rather than the outer div; this method writes no other Style
                // entries.
                writer.AddStyleAttribute("font-family", Style["font-family"]);
            }
            if (!string.IsNullOrEmpty(Style["font-size"]))
            {
                writer.AddStyleAttribute("font-size", Style["font-size"]);
            }
            if (!string.IsNullOrEmpty(Style["font-weight"]))
            {
                writer.AddStyleAttribute("font-weight", Style["font-weight"]);
            }
            if (!string.IsNullOrEmpty(Style["color"]))
            {
                writer.AddStyleAttribute("color", Style["color"]);
            }
            if (!string.IsNullOrEmpty(Style["font-style"]))
            {
                writer.AddStyleAttribute("font-style", Style["font-style"]);
            }
            if (!string.IsNullOrEmpty(Style["text-decoration"]))
            {
                writer.AddStyleAttribute("text-decoration", Style["text-decoration"]);
            }
            // TabIndex defaults to 0, which gives tabindex="0"; the same value is also written on
            // the trigger link.
            writer.AddAttribute("tabindex", TabIndex.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            // The watermark div sits after the input inside the wrapper. It is hidden from the
            // start when Value is non-empty, so the text and the watermark are never shown
            // together.
            if (!string.IsNullOrEmpty(Watermark))
            {
                writer.AddAttribute("class", "input-control-watermark");
                if (!string.IsNullOrEmpty(Value))
                {
                    writer.AddStyleAttribute("display", "none");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(Watermark);
                writer.RenderEndTag();
            }
            // Closes the input wrapper and then the m-c cell; the middle row itself closes after
            // its right-hand m-r cell.
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.AddAttribute("class", "input-control-m-r");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.AddAttribute("class", "input-control-b");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute("class", "input-control-b-l");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute("class", "input-control-b-c");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute("class", "input-control-b-r");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.RenderEndTag();
            // Closes the frame body, so the button container becomes its sibling inside
            // styling-outer-wrapper.
            writer.RenderEndTag();
            writer.AddAttribute("class", "input-control-buttons styling-right styling-inner-wrapper style-aware");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // The trigger link takes its id from ButtonID, and the id attribute is written even
            // when ButtonID is empty.
            writer.AddAttribute("id", HttpUtility.HtmlAttributeEncode(this.ButtonID));
            styleClasses.Clear();
            // With no ButtonIcon the link gets the "ellipsis" class; border-left-only is added in
            // either case.
            if (!string.IsNullOrEmpty(this.ButtonIcon))
            {
                styleClasses.Add(ButtonIcon);
            }
            else
            {
                styleClasses.Add("ellipsis");
            }

            styleClasses.Add("border-left-only");
            writer.AddAttribute("class", string.Join(" ", styleClasses.ToArray()));
            // The href "javascript:;" makes the link focusable and clickable without navigating
            // anywhere.
            writer.AddAttribute("href", "javascript:;");
            writer.AddAttribute("tabindex", TabIndex.ToString());
            if (!string.IsNullOrEmpty(ButtonTooltip))
            {
                writer.AddAttribute("title", ButtonTooltip);
            }
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            // SVG markup is written as it is, without encoding, ahead of the two nested spans that
            // hold the "..." text.
            if (!string.IsNullOrEmpty(SVG))
            {
                writer.Write(this.SVG);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.WriteEncodedText("...");
            writer.RenderEndTag();
            writer.RenderEndTag();
            // The last four end tags close the link, the button container, styling-outer-wrapper
            // and the outer div, which balances every begin tag opened above.
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();

        }
    }
    #endregion
}
