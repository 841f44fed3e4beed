/*
 * Renders a password field as raw HTML: an outer div framed by top, middle and bottom rows of divs
 * around a single input of type password. All properties are plain backed fields that only Render
 * reads, so they can be set in any order before rendering. The outer div carries the state
 * classes, visibility, width and a tooltip from Description. The input carries the id, name,
 * value, length limit, read-only and disabled flags, plus font and colour entries copied from the
 * control's Style collection. When Watermark is set it appears twice: as JSON in a data-options
 * attribute and as a watermark div after the input.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls.Input
{
    [DefaultProperty("Label")]
    [ToolboxData("<{0}:Password runat=\"server\"></{0}:Password>")]
    public class Password : System.Web.UI.WebControls.WebControl
    {
        /// <summary>
        /// String fields start empty, and Render tests Icon, Description, Name, Value and Watermark
        /// with != "", so leaving one unset simply omits its attribute or element.
        /// </summary>
        private string _label = "";
        private string _labelID = "";
        private bool _required = false;
        /// <summary>
        /// Zero means no maxLength attribute is written; any other value, negative ones included,
        /// is written as is.
        /// </summary>
        private int _maxLength = 0;
        private bool _readOnly = false;
        private string _defaultValue = "";
        private string _name = "";
        private string _description = "";
        private bool _disabled = false;
        private string _icon = "";
        private string _watermark = "";
        private string _value = "";

        /// <summary>
        /// Only this constructor chains to the base constructor explicitly; the others call it
        /// implicitly before setting ID and any further values they take.
        /// </summary>
        public Password() : base()
        {
        }
        
        public Password(string id)
        {
            this.ID = id;
        }

        public Password(string id, string label)
        {
            this.ID = id;
            this.Label = label;
        }

        public Password(string id, string label, bool required)
        {
            this.ID = id;
            this.Label = label;
            this.Required = required;
        }


        public Password(string id, string label, bool required, bool disabled)
        {
            this.ID = id;
            this.Label = label;
            this.Required = required;
            this.Disabled = disabled;
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string LabelID
        {
            get { return _labelID; }
            set { _labelID = value; }
        }


        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public bool Required
        {
            get { return _required; }
            set { _required = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public int MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public bool Disabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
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
            get { return _value; }
            set { _value = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // CONTAINER
            writer.Write("<div class=\"input-control text-input");

                // Icon is appended as an extra class after icon-control, so Icon "lock" gives
                // class="input-control text-input icon-control lock".
                if (this.Icon != "")
                {
                    writer.Write(" icon-control " + HttpUtility.HtmlAttributeEncode(this.Icon));
                }
                // Disabled is marked on both elements: here as a class on the outer div, and
                // further down as the input's disabled attribute.
                if (this.Disabled)
                {
                    writer.Write(" disabled");
                }
            writer.Write("\""); // Close class
            
            // Inline Styles
            StringBuilder styleBlock = new StringBuilder();

            // Only display and width go on the outer div. Width is written through Unit's string
            // form, so a 200-pixel width renders as width:200px.
            if (!this.Visible)
            {
                styleBlock.Append("display:none;");
            }
            if (this.Width != Unit.Empty)
            {
                styleBlock.Append("width:" + this.Width);
            }

            if (styleBlock.Length > 0)
            {
                writer.Write(" style=\"" + styleBlock.ToString() + "\"");
            }

            // Description becomes the outer div's title tooltip, attribute-encoded.
            if (this.Description != "")
            {
                writer.Write(" title=\"" + HttpUtility.HtmlAttributeEncode(this.Description) + "\"");
            }

            writer.Write(">");

                // CONTROL T
                writer.Write("<div class=\"input-control-t\"><div class=\"input-control-t-l\"></div><div class=\"input-control-t-c\"></div><div class=\"input-control-t-r\"></div></div>");

                // CONTROL WRAPPER
                writer.Write("<div class=\"input-control-m\"><div class=\"input-control-m-l\"></div><div class=\"input-control-m-c\"><div class=\"input-control-wrapper\">");

                    // Required appears as a required class on the input, not as an HTML required
                    // attribute.
                    writer.Write("<input type=\"password\" id=\"" + HttpUtility.HtmlAttributeEncode(this.ID) + "\" class=\"input-control");
                    if (this.Required)
                    {
                        writer.Write(" required");
                    }
                    writer.Write("\"");

                    // WATERMARK
                    if (this.Watermark != "")
                    {
                        // With Watermark "Enter password" the serializer yields
                        // {"watermark":"Enter password"}, and Server.HtmlEncode turns the quotes
                        // into &quot; so the JSON fits inside the double-quoted data-options
                        // attribute.
                        Dictionary<string, object> options = new Dictionary<string, object>();
                        options["watermark"] = this.Watermark;

                        JavaScriptSerializer oJavaScriptSerializer = new JavaScriptSerializer();
                        
                        writer.Write(" data-options=\"" + this.Context.Server.HtmlEncode(oJavaScriptSerializer.Serialize(options)) + "\"");
                    }
                    
                    if (this.MaxLength != 0)
                    {
                        writer.Write(" maxLength=\"" + this.MaxLength + "\"");
                    }
                    if (this.Name != "")
                    {
                        writer.Write(" name=\"" + HttpUtility.HtmlAttributeEncode(this.Name) + "\"");
                    }
                    if (this.Disabled)
                    {
                        writer.Write(" disabled=\"disabled\"");
                    }
                    // ReadOnly and Disabled are independent, so both, either or neither attribute
                    // may be written.
                    if (this.ReadOnly)
                    {
                        writer.Write(" readOnly=\"readOnly\"");
                    }

                    // Value sets the input's initial content and also decides further down whether
                    // the watermark div starts hidden.
                    if (this.Value != "")
                    {
                        writer.Write(" value=\"" + HttpUtility.HtmlAttributeEncode(this.Value) + "\"");
                    }

                    // Inline Styles
                    StringBuilder inlineStyles = new StringBuilder();
                    // FONT
                    if (!string.IsNullOrEmpty(this.Style["font-family"]))
                    {
                        // Only these six entries are copied from the control's Style collection to
                        // the input, each written as name:value;. For example, font-size 12px and
                        // color red give style="font-size:12px;color:red;". Other Style entries
                        // never reach the output, because this Render writes all of the markup
                        // itself.
                        inlineStyles.Append("font-family:" + this.Style["font-family"] + ";");
                    }
                    if (!string.IsNullOrEmpty(this.Style["font-size"]))
                    {
                        inlineStyles.Append("font-size:" + this.Style["font-size"] + ";");
                    }
                    if (!string.IsNullOrEmpty(this.Style["font-weight"]))
                    {
                        inlineStyles.Append("font-weight:" + this.Style["font-weight"] + ";");
                    }
                    if (!string.IsNullOrEmpty(this.Style["color"]))
                    {
                        inlineStyles.Append("color:" + this.Style["color"] + ";");
                    }
                    if (!string.IsNullOrEmpty(this.Style["font-style"]))
                    {
                        inlineStyles.Append("font-style:" + this.Style["font-style"] + ";");
                    }
                    if (!string.IsNullOrEmpty(this.Style["text-decoration"]))
                    {
                        inlineStyles.Append("text-decoration:" + this.Style["text-decoration"] + ";");
                    }



                    // The style attribute is left out entirely when none of the six entries was
                    // set.
                    if (inlineStyles.Length > 0)
                    {
                        writer.Write(" style=\"" + inlineStyles.ToString() + "\"");
                    }
                    writer.Write(" />");

                    if (this.Watermark != "")
                    {
                        writer.Write("<div class=\"input-control-watermark\"");

                        // The watermark div starts hidden with display:none when Value is
                        // non-empty; otherwise it is shown.
                        if (this.Value != "")
                        {
                            writer.Write(" style=\"display:none;\"");
                        }

                        // The watermark text is HTML-encoded here as element content, while the
                        // data-options copy above went through JSON serialization and then
                        // Server.HtmlEncode.
                        writer.Write(">" + HttpUtility.HtmlEncode(this.Watermark) + "</div>");
                    }

                // Closes the wrapper and the middle-centre cell, adds the middle-right cell, then
                // closes the middle row.
                writer.Write("</div></div><div class=\"input-control-m-r\"></div></div>");

                // CONTROL B
                writer.Write("<div class=\"input-control-b\"><div class=\"input-control-b-l\"></div><div class=\"input-control-b-c\"></div><div class=\"input-control-b-r\"></div></div>");
            // Closes the outer container div opened at the start of Render.
            writer.Write("</div>");
            // CONTAINER

        }
    }
}
