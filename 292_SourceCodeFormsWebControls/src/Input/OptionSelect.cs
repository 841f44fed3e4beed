/*
 * Renders one radio option as raw HTML: a list item holding a label that wraps a radio input, a
 * title and a description. The constructors and properties only store values in private fields,
 * and nothing is read until Render runs, so properties can be set in any order before rendering.
 * The markup expects a surrounding list element, which OptionSelectBox supplies by rendering each
 * OptionSelect child in turn. Several options that share one Name form a single radio group in the
 * browser.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls.Input
{
    [DefaultProperty("Label")]
    [ToolboxData("<{0}:OptionSelect runat=server></{0}:OptionSelect>")]
    public class OptionSelect : System.Web.UI.Control
    {
        /// <summary>
        /// String fields start empty, not null, so an option built with the parameterless
        /// constructor renders no OptionClass or value attribute, and renders an empty name, title
        /// and description.
        /// </summary>
        private string _name = "";
        private string _value = "";
        private string _label = "";
        private string _description = "";
        private bool _disabled = false;
        private bool _checked = false;
        private string _optionClass = "";

        public OptionSelect()
        {
        }

        /// <summary>
        /// Each longer constructor repeats the assignments of the shorter ones and sets one more
        /// property; any property left out keeps its field default.
        /// </summary>
        public OptionSelect(string id)
        {
            this.ID = id;
        }

        public OptionSelect(string id, string label)
        {
            this.ID = id;
            this.Label = label;
        }

        public OptionSelect(string id, string label, string description)
        {
            this.ID = id;
            this.Label = label;
            this.Description = description;
        }

        public OptionSelect(string id, string label, string description, string value)
        {
            this.ID = id;
            this.Label = label;
            this.Description = description;
            this.Value = value;
        }

        public OptionSelect(string id, string label, string description, string value, string name)
        {
            this.ID = id;
            this.Label = label;
            this.Description = description;
            this.Value = value;
            this.Name = name;
        }

        public OptionSelect(string id, string label, string description, string value, string name, bool isChecked)
        {
            this.ID = id;
            this.Label = label;
            this.Description = description;
            this.Value = value;
            this.Name = name;
            this.Checked = isChecked;
        }

        public OptionSelect(string id, string label, string description, string value, string name, bool isChecked, bool disabled)
        {
            this.ID = id;
            this.Label = label;
            this.Description = description;
            this.Value = value;
            this.Name = name;
            this.Checked = isChecked;
            this.Disabled = disabled;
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
        public string Value
        {
            get { return _value; }
            set { _value = value; }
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
        public string Description
        {
            get { return _description; }
            set { _description = value; }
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
        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string OptionClass
        {
            get { return _optionClass; }
            set { _optionClass = value; }
        }

        /// <summary>
        /// Writes raw HTML directly rather than building child controls; Disabled is rendered
        /// as the input's disabled attribute.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // OPTION
            writer.Write("<li>"); //start li


                // Stays empty when ID is null or empty. In that case neither the label nor the
                // input gets an id and the label has no for attribute, but the input is still
                // labelled because it is nested inside the label.
                string controlId = string.Empty;
                writer.Write("<label");
                // Encode potentially user-provided input
                if (!string.IsNullOrEmpty(this.ID))
                {
                    // The encoded ID is computed once and reused for the label's id (prefixed
                    // label_), the label's for attribute and the input's id, which keeps the label
                    // and input linked; with ID "opt1" the output is id="label_opt1" for="opt1"
                    // and the input gets id="opt1".
                    controlId = HttpUtility.HtmlAttributeEncode(this.ID);

                    writer.Write(" id=\"label_" + controlId + "\"");
                    writer.Write(" for=\"" + controlId + "\"");
                }                
                // The class attribute is always written, even when it ends up empty; OptionClass
                // "wide" with Checked true gives class=" wide selected".
                writer.Write(" class=\"");
                if (this.OptionClass != "")
                {
                    writer.Write(" " + HttpUtility.HtmlAttributeEncode(this.OptionClass));
                }
                if (this.Checked)
                {
                    // Checked marks the option twice: a selected class on the label and the
                    // checked attribute on the input below. Disabled affects only the input.
                    writer.Write(" selected");
                }
                writer.Write("\">");

                writer.Write("<span class=\"option-l\"></span>");
                writer.Write("<span class=\"option-c lyt-option-content\">");

                    writer.Write("<input type=\"radio\"");
                    // Encode potentially user-provided input
                    if (!string.IsNullOrEmpty(this.ID))
                    {
                        writer.Write(" id=\"" + controlId + "\"");
                    }
                    // Name is written even when empty. Value is different: it is omitted when null
                    // or empty, so the browser falls back to its default value for a radio.
                    writer.Write(" name=\"" + HttpUtility.HtmlAttributeEncode(this.Name) + "\"");
                    if (this.Checked)
                    {
                        writer.Write(" checked=\"checked\"");
                    }
                    if (this.Disabled)
                    {
                        writer.Write(" disabled=\"disabled\"");
                    }
                    // Encode potentially user-provided input
                    if (!string.IsNullOrEmpty(this.Value))
                    {
                        writer.Write(" value=\"" + HttpUtility.HtmlAttributeEncode(this.Value) + "\"");
                    }
                    writer.Write(" />");

                    writer.Write("<span class=\"icon\"></span>");

                    // The title and description spans inside this span are always emitted, and
                    // each value is HTML-encoded as element text; an empty Description still
                    // yields an empty desc span.
                    writer.Write("<span class=\"lyt-option-text\">");

                        //LABEL
                        writer.Write("<span class=\"title\">" + System.Web.HttpUtility.HtmlEncode(this.Label) + "</span>");

                        //DESCRIPTION
                        // Encode potentially user-provided input
                        writer.Write("<span class=\"desc\">" + System.Web.HttpUtility.HtmlEncode(this.Description) + "</span>");

                    writer.Write("</span>");

                writer.Write("</span>");
                // The empty option-l and option-r spans sit on either side of the content span and
                // carry only their classes.
                writer.Write("<span class=\"option-r\"></span>");

            writer.Write("</label>");

            // Each option closes its own li, so a container has to provide the enclosing list
            // element.
            writer.Write("</li>"); //end li

        }
    }
}
