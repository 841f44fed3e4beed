/*
 * Renders one HTML option element for a select list, writing it directly to the writer from four
 * properties kept in private fields. Each constructor sets ID plus a growing prefix of Label,
 * Value, Selected and Disabled. Nothing is computed until Render runs. SelectBox and OptionGroup
 * both call RenderChildren, so Option instances added to their Controls are written inside their
 * element in collection order.
 */
#region "Using Directives"

using System.ComponentModel;
using System.Web;
using System.Web.UI;

#endregion

namespace SourceCode.Forms.Web.Controls.Input
{

    /// <remarks />
    [DefaultProperty("Text"), ToolboxData("<{0}:Option runat=server></{0}:Option>")]
    public class Option : Control
    {
        #region "Fields"

        string _label;
        string _value;
        bool _disabled;
        bool _selected;

        #endregion

        #region "Constructors"

        /// <remarks />
        public Option() { }
        /// <remarks />
        public Option(string id)
        {
            ID = id;
        }
        /// <remarks />
        public Option(string id, string label)
        {
            ID = id;
            Label = label;
        }
        /// <remarks />
        public Option(string id, string label, string value)
        {
            ID = id;
            Label = label;
            Value = value;
        }
        /// <remarks />
        public Option(string id, string label, string value, bool selected)
        {
            ID = id;
            Label = label;
            Value = value;
            Selected = selected;
        }
        /// <remarks />
        public Option(string id, string label, string value, bool selected, bool disabled)
        {
            ID = id;
            Label = label;
            Value = value;
            Selected = selected;
            Disabled = disabled;
        }

        #endregion

        #region "Properties"

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Disabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion

        #region "Render"

        /// <summary>
        /// Disabled and Selected add their attributes only when true. The label attribute is
        /// written only for a non-empty Label, while value is always written, attribute-encoded.
        /// The visible text falls back to Value when Label is null or empty. Example: Label "" and
        /// Value "A&amp;B" give &lt;option value="A&amp;amp;B"&gt;A&amp;amp;B&lt;/option&gt;, while
        /// Label "Yes" and Value "1" give &lt;option label="Yes" value="1"&gt;Yes&lt;/option&gt;.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<option");
            if (Disabled)
                writer.Write(" disabled=\"disabled\"");
            if (Selected)
                writer.Write(" selected=\"selected\"");
            if (!string.IsNullOrEmpty(Label))
                writer.Write(" label=\"" + HttpUtility.HtmlAttributeEncode(Label) + "\"");
            writer.Write(" value=\"" + HttpUtility.HtmlAttributeEncode(Value) + "\"");
            writer.Write(">");
            writer.Write(HttpUtility.HtmlEncode(!string.IsNullOrEmpty(Label) ? Label : Value));
            writer.Write("</option>");
        }

        #endregion
    }
}
