/*
 * Renders a focusable "tab-box-tabs" list and wraps each Tab child in its own list item, skipping
 * children of any other type. An id is added when ID is not empty.
 */
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData(@"<{0}:Tabs runat=server></{0}:Tabs>")]
    public class Tabs : Control
    {
        public Tabs()
        {
        }
        public Tabs(string id)
        {
            this.ID = id;
        }
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            writer.Write("<ul class=\"tab-box-tabs\"" + (this.ID != string.Empty ? " id=\"" + this.ID + "\"" : string.Empty) + " tabindex=\"0\">");

            foreach(Control ctrl in this.Controls) {
                if (ctrl is Tab) {
                    writer.Write("<li>");
                    ctrl.RenderControl(writer);
                    writer.Write("</li>");
                }
            }

            writer.Write("</ul>");
        }
    }
}
