/*
 * Wraps child controls in a "button-group" div whose second class is "left" or "right", taken from
 * ButtonAlignment, which defaults to right.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData(@"<{0}:ButtonGroup runar=""server""></{0}:ButtonGroup>"), DefaultProperty("ButtonAlignment")]
    public class ButtonGroup : Control
    {
        public enum ButtonAlignments
        {
            left,
            right
        }

        private ButtonAlignments _buttonAlignment = ButtonAlignments.right;

        public ButtonAlignments ButtonAlignment
        {
            get { return this._buttonAlignment; }
            set { this._buttonAlignment = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            //Open css class tag
            writer.Write("<div class=\"button-group");
            // Any value other than left yields " right"; either string also closes the class
            // attribute and the opening tag.
            writer.Write(this._buttonAlignment == ButtonAlignments.left ? " left\">" : " right\">");

            this.RenderChildren(writer);

            //Close css class tag
            writer.Write("</div>");
        }
    }
}
