/*
 * Renders an HTML optgroup element that wraps whatever child controls it holds, so Option controls
 * placed inside it appear as a labelled group within a SelectBox. Label and Disabled live in
 * private fields and are applied only when Render runs.
 */
#region "Using Directives"

using System.ComponentModel;
using System.Web;
using System.Web.UI;

#endregion

namespace SourceCode.Forms.Web.Controls.Input
{

    /// <remarks />
    [DefaultProperty("Text"), ToolboxData("<{0}:OptionGroup runat=server></{0}:OptionGroup>")]
    public class OptionGroup : Control
    {
        #region "Fields"

        string _label;
        bool _disabled;

        #endregion

        #region "Constructors"

        /// <remarks />
        public OptionGroup() { }
        /// <remarks />
        public OptionGroup(string id)
        {
            ID = id;
        }
        /// <remarks />
        public OptionGroup(string id, string label)
        {
            ID = id;
            Label = label;
        }
        /// <remarks />
        public OptionGroup(string id, string label, bool disabled)
        {
            ID = id;
            Label = label;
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
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        #endregion

        #region "Render"

        /// <summary>
        /// Unlike Option, which omits an empty label, this writes the label attribute
        /// unconditionally. Disabled adds its attribute only when true. Children are written
        /// between the tags in collection order, so nested options appear in the order they were
        /// added.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<optgroup");
            writer.Write(" label=\"" + HttpUtility.HtmlAttributeEncode(Label) + "\"");
            if (Disabled)
                writer.Write(" disabled=\"disabled\"");
            writer.Write(">");
            RenderChildren(writer);
            writer.Write("</optgroup>");
        }

        #endregion
    }
}
