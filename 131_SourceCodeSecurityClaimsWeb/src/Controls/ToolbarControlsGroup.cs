/*
 * Renders a div with the toolbar-controls-group class and an optional id, adds an HTML-encoded
 * label div when Label is not empty, then renders the child controls inside it.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;

namespace SourceCode.Security.Claims.Web.Controls
{
    [ToolboxData("<{0}:ToolbarControlsGroup runat=server></{0}:ToolbarControlsGroup>")]
    public class ToolbarControlsGroup : Control
    {
        private string _label = "";

        [Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"toolbar-controls-group\"");
            if (this.ID != "")
                writer.Write(" id=\"" + this.ID + "\"");
            writer.Write(">");

            // Add the label if not empty
            if (this.Label != "")
                writer.Write("<div class=\"toolbar-controls-group-label\">" + HttpUtility.HtmlEncode(this.Label) + "</div>");

            // Children go after the label and inside the outer div, so the closing tag must be
            // written after them.
            this.RenderChildren(writer);
            
            writer.Write("</div>");
        }
    }
}
