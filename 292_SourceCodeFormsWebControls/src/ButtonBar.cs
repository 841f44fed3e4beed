/*
 * Wraps its child controls in an outer "button-bar" div and an inner "button-bar-wrapper" div,
 * adding an id to the outer div when BarID is not empty.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData(@"<{0}:ButtonBar runar=""server""></{0}:ButtonBar>")]
    public class ButtonBar : Control
    {
        public string BarID
        {
            get { return this._buttonBarId; }
            set { this._buttonBarId = value; }
        }
        private string _buttonBarId = "";
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            // BarID starts as an empty string, so by default no id is written.
            writer.Write("<div class=\"button-bar\"" + (this.BarID != "" ? " id=\"" + this.BarID + "\"" : "") + "><div class=\"button-bar-wrapper\">");

            this.RenderChildren(writer);

            writer.Write("</div></div>");
        }
    }
}
