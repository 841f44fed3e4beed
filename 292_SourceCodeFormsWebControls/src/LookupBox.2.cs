/*
 * Renders a text input with a trailing button as a nested div skeleton, driven by plain properties
 * set on the control. Render holds all the logic. It builds the root div's classes and styles from
 * the flags, then opens wrapper and corner divs around the input. It writes the input with its
 * state attributes and optional watermark, then the button anchor, and closes every div in reverse
 * order. One classes list is reused in turn for the root, the input and the anchor. ClientID
 * returns ID unchanged, and the input's id comes from ID too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
    [
        DefaultProperty("Text"),
        ToolboxData("<{0}:LookupBox runat=server></{0}:LookupBox>")
    ]
    public class LookupBox : WebControl
    {
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Required { get; set; }

        [Bindable(true), Category("Appearance"), DefaultValue(false), Localizable(true)]
        public bool ReadOnly { get; set; }

        private string _name = string.Empty;
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _icon = string.Empty;
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        private string _watermark = string.Empty;
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Watermark
        {
            get { return _watermark; }
            set { _watermark = value; }
        }

        private string _value = string.Empty;
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private string _buttonID = string.Empty;
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string ButtonID
        {
            get { return _buttonID; }
            set { _buttonID = value; }
        }

        private string _buttonIcon = string.Empty;
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string ButtonIcon
        {
            get { return _buttonIcon; }
            set { _buttonIcon = value; }
        }

        private string _buttonTooltip = string.Empty;
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string ButtonTooltip
        {
            get { return _buttonTooltip; }
            set { _buttonTooltip = value; }
        }

        /// <summary>
        /// Backs IsVisible, not Display; it starts true, so the control shows unless IsVisible is
        /// set to false.
        /// </summary>
        private bool _isVisible = true;
        /// <summary>
        /// Display is separate from IsVisible; in Render it only makes the input readonly,
        /// alongside ReadOnly.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(false), Localizable(true)]
        public bool Display { get; set; }

        private string _description = string.Empty;
        [Bindable(true), DefaultValue(""), Localizable(true)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Disabled { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        /// <summary>
        /// Returns ID with no naming-container prefix, so ClientID matches the id written on the
        /// inner input; the root div gets no id.
        /// </summary>
        public override string ClientID
        {
            get
            {
                return ID;
            }
        }

        /// <summary>
        /// Render replaces the whole base render, so WebControl's own attributes and Style are not
        /// written for it; only what this method queues reaches the output.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Root classes are added in fixed order; for example, Icon "search", Disabled and
            // CssClass "wide" give "input-control select-box lookup-box icon-control search
            // disabled wide".
            List<string> classes = new List<string>();
            classes.Add("input-control");
            classes.Add("select-box");
            classes.Add("lookup-box");
            if (!string.IsNullOrEmpty(Icon))
            {
                classes.Add("icon-control");
                classes.Add(Icon);
            }

            if (Disabled)
            {
                classes.Add("disabled");
            }

            if (ReadOnly)
            {
                classes.Add("read-only");
            }

            if (!string.IsNullOrEmpty(CssClass))
            {
                classes.Add(CssClass);
            }

            // AddAttribute and AddStyleAttribute only queue values until the next RenderBeginTag,
            // so everything queued before the root div begins lands on that div.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.Join(" ", classes.ToArray()));

            if (!string.IsNullOrEmpty(Description))
            {
                writer.AddAttribute("title", Description);
            }

            if (!string.IsNullOrEmpty(Name))
            {
                writer.AddAttribute("name", HttpUtility.HtmlAttributeEncode(Name));
            }

            // Hides the control with display:none rather than skipping output, so the full markup
            // is still rendered.
            if (!IsVisible)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }

            // Width.ToString gives the unit form; for example, 200 pixels becomes "200px".
            if (Width != Unit.Empty)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // The outer wrapper holds the body on the left; the body has three rows, t, m and b,
            // each with l, c and r cells, and only the middle cell of the m row holds content.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "styling-outer-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-body styling-left");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // The top row has three empty cells, each closed right after it opens.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t-l");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t-c");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-t-r");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m-l");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m-c styling-inner-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // This wrapper holds the input and, when Watermark is set, the watermark div.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, HttpUtility.HtmlAttributeEncode(ID));

            // The list still holds the root's classes, so it must be cleared before it is rebuilt
            // for the input.
            classes.Clear();
            classes.Add("input-control");
            classes.Add("styling-font");
            // Required is expressed only as a "required" class on the input; no required attribute
            // is written.
            if (Required)
            {
                classes.Add("required");
            }

            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.Join(" ", classes.ToArray()));

            // The watermark also goes to client script as JSON; for example, Watermark "Search"
            // serializes to {"watermark":"Search"} in data-options.
            if (!string.IsNullOrEmpty(Watermark))
            {
                Dictionary<string, object> options = new Dictionary<string, object>();
                options["watermark"] = Watermark;

                JavaScriptSerializer jss = new JavaScriptSerializer();
                writer.AddAttribute("data-options", jss.Serialize(options));
            }

            if (Disabled)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            }

            // Both ReadOnly and Display make the input readonly; only ReadOnly also added the
            // read-only class to the root.
            if (ReadOnly || Display)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
            }

            // The value attribute is written only when Value is non-empty, so an empty Value
            // renders an input with no value attribute.
            if (!string.IsNullOrEmpty(Value))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Value);
            }

            //Was there a font style specified? if so.
            if (!string.IsNullOrEmpty(Style["font-family"]))
            {
                // Only these six Style keys are copied, and they go onto the input rather than the
                // root; no other Style entry is rendered.
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, Style["font-family"]);
            }
            if (!string.IsNullOrEmpty(Style["font-size"]))
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, Style["font-size"]);
            }
            if (!string.IsNullOrEmpty(Style["font-weight"]))
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, Style["font-weight"]);
            }
            if (!string.IsNullOrEmpty(Style["color"]))
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, Style["color"]);
            }
            if (!string.IsNullOrEmpty(Style["font-style"]))
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontStyle, Style["font-style"]);
            }
            if (!string.IsNullOrEmpty(Style["text-decoration"]))
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, Style["text-decoration"]);
            }

            // TabIndex is a short that defaults to 0, so tabindex="0" is written when it is unset;
            // the button anchor gets the same value.
            writer.AddAttribute(HtmlTextWriterAttribute.Tabindex, TabIndex.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            // The visible watermark div gets display:none when Value is present, for example Value
            // "abc", and its text is written encoded.
            if (!string.IsNullOrEmpty(Watermark))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-watermark");
                if (!string.IsNullOrEmpty(Value))
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(Watermark);
                writer.RenderEndTag();
            }

            // Closes the input wrapper and then the m-c cell.
            writer.RenderEndTag();
            writer.RenderEndTag();

            // Adds the right cell of the middle row, after which the m row closes.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-m-r");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.RenderEndTag();

            // The bottom row mirrors the top row with three empty cells.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b-l");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b-c");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-b-r");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.RenderEndTag();

            // Closes the input-control-body; the buttons div that follows is its sibling inside
            // the outer wrapper.
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "input-control-buttons styling-right styling-inner-wrapper");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // The buttons div has already begun, so this id lands on the anchor, along with the
            // classes, href, tabindex and title queued below.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, HttpUtility.HtmlAttributeEncode(ButtonID));


            classes.Clear();
            // ButtonIcon replaces the default "ellipsis" class, and border-left-only is added
            // either way; for example, ButtonIcon "search" gives "search border-left-only".
            if (!string.IsNullOrEmpty(ButtonIcon))
            {
                classes.Add(ButtonIcon);
            }
            else
            {
                classes.Add("ellipsis");
            }
            classes.Add("border-left-only");

            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.Join(" ", classes.ToArray()));
            // An href of "javascript:;" keeps the anchor focusable and clickable without
            // navigating.
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:;");
            writer.AddAttribute(HtmlTextWriterAttribute.Tabindex, TabIndex.ToString());

            if (!string.IsNullOrEmpty(ButtonTooltip))
                writer.AddAttribute(HtmlTextWriterAttribute.Title, ButtonTooltip);

            // The anchor wraps two nested spans around the literal "..." text.
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.WriteEncodedText("...");
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();

            // Closes the buttons div, then the outer wrapper and finally the root div; every begin
            // call above must stay matched by one end call.
            writer.RenderEndTag();

            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }


}
