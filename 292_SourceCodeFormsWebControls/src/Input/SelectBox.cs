/*
 * Renders a labelled drop-down as a wrapper div holding a label element and a select. The select's
 * child controls, such as Option and OptionGroup, are written inside it through RenderChildren.
 * Required is marked on the wrapper, the label and the select, while ShowIcons is marked on the
 * wrapper and the select. All settings are private fields read only in Render, and each
 * constructor sets ID plus a growing set of Label, Name, Required, Disabled and TabIndex.
 */
#region "Using Directives"

using System.ComponentModel;
using System.Web;
using System.Web.UI;

#endregion

namespace SourceCode.Forms.Web.Controls.Input
{

    /// <remarks />
    [DefaultProperty("Text"), ToolboxData("<{0}:SelectBox runat=server></{0}:SelectBox>")]
    public class SelectBox : Control
    {
        #region "Fields"

        /// <summary>
        /// Zero, the default, means no tabindex attribute; any other value is written as the
        /// number.
        /// </summary>
        short _tabIndex;
        bool _multiple;
        bool _required;
        bool _disabled;
        string _label = string.Empty;
        string _name = string.Empty;
        /// <summary>
        /// Appended, without encoding, to the wrapper div's classes only; the select itself never
        /// receives it.
        /// </summary>
        string _cssClass = string.Empty;
        bool _showIcons;

        #endregion

        #region "Constructors"

        /// <remarks />
        public SelectBox() { }
        /// <remarks />
        public SelectBox(string id)
        {
            ID = id;
        }
        /// <remarks />
        public SelectBox(string id, string label)
        {
            ID = id;
            Label = label;
        }
        /// <remarks />
        public SelectBox(string id, string label, bool required)
        {
            ID = id;
            Label = label;
            Required = required;
        }
        /// <remarks />
        public SelectBox(string id, string label, bool required, bool disabled)
        {
            ID = id;
            Label = label;
            Required = required;
            Disabled = disabled;
        }
        /// <remarks />
        public SelectBox(string id, string label, string name, bool required, bool disabled)
        {
            ID = id;
            Label = label;
            Name = name;
            Required = required;
            Disabled = disabled;
        }
        /// <remarks />
        public SelectBox(string id, string label, string name, bool required, bool disabled, short tabIndex)
        {
            ID = id;
            Label = label;
            Name = name;
            Required = required;
            Disabled = disabled;
            TabIndex = tabIndex;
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
        public bool ShowIcons
        {
            get { return _showIcons; }
            set { _showIcons = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string CssClass
        {
            get { return _cssClass; }
            set { _cssClass = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public short TabIndex
        {
            get { return _tabIndex; }
            set { _tabIndex = value; }
        }

        /// <remarks />
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Multiple
        {
            get { return _multiple; }
            set { _multiple = value; }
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
        public bool Disabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }
        #endregion

        #region "Render"

        /// <summary>
        /// The label gets id label_{ID} and a for attribute tying it to the select, both only when
        /// ID is not empty, whereas the select's id attribute is always written. Example: ID
        /// "country" gives &lt;label id="label_country" for="country"&gt; and &lt;select
        /// id="country" ...&gt;.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"form-element selectbox");
            if (Required)
                writer.Write(" required");
            if (!string.IsNullOrEmpty(CssClass))
                writer.Write(" " + CssClass);
            if (ShowIcons)
                writer.Write(" icon-control");
            writer.Write("\">");

            writer.Write("<label");
            if (ID != "")
            {
                writer.Write(" id=\"label_" + ID + "\"");
                writer.Write(" for=\"" + ID + "\"");
            }
            if (Required)
                writer.Write(" class=\"required\"");
            writer.Write(">" + HttpUtility.HtmlEncode(Label) + "</label>");

            writer.Write("<div class=\"outer\"><select id=\"" + ID + "\"");
            // cls starts empty and each flag adds a leading space, so the class attribute appears
            // only when at least one flag is set. Example: Required and ShowIcons together give
            // class=" required icon-control".
            var cls = "";
            if (Required)
                cls += " required";
            if (ShowIcons)
                cls += " icon-control";
            if (!string.IsNullOrEmpty(cls))
                writer.Write(" class=\"" + cls + "\"");
            if (Multiple)
                writer.Write(" multiple=\"multiple\"");
            if (Disabled)
                writer.Write(" disabled=\"disabled\"");
            if (TabIndex != 0)
                writer.Write(" tabindex=\"" + TabIndex + "\"");
            // Without a name, the browser does not submit the selection with the form.
            if (Name != "")
                writer.Write(" name=\"" + HttpUtility.HtmlAttributeEncode(Name) + "\"");
            writer.Write(">");

            // Children are written inside the select in collection order, so the controls added to
            // Controls become its entries in that order.
            RenderChildren(writer);

            writer.Write("</select></div>");
            writer.Write("</div>");
        }

        #endregion
    }
}
