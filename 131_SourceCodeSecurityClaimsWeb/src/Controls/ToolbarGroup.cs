/*
 * Renders its Toolbar children inside a div whose class is "toolbars" plus "single", "double" or
 * "triple" by the number of visible toolbars. When three or more are visible, the last visible one
 * is set bottom-aligned. Render makes two passes over Controls: it counts first, then draws.
 */
using System.ComponentModel;
using System.Web.UI;

namespace SourceCode.Security.Claims.Web.Controls
{
    [ToolboxData("<{0}:ToolbarGroup runat=server></{0}:ToolbarGroup>")]
    public class ToolbarGroup : Control
    {
        private int _toolbarsCnt = 0;

        [Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)]
        public int ToolbarsCount
        {
            // Set only during Render, so this reads 0 before the first render.
            get { return _toolbarsCnt; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // First find out how many toolbars we have
            int toolbarsCount = 0;
            foreach (Control control in this.Controls)
            {
                if (control is Toolbar)
                    if (!((Toolbar)control).Hidden)
                        toolbarsCount++;
            }

            writer.Write("<div");
            if (this.ID != "")
                writer.Write(" id=\"" + this.ID + "\"");

            _toolbarsCnt = toolbarsCount;
            writer.Write(" class=\"toolbars");
            // Zero, or four and more visible toolbars, add no size word, leaving the class as just
            // "toolbars".
            switch (toolbarsCount)
            {
                case 1:
                    writer.Write(" single");
                    break;
                case 2:
                    writer.Write(" double");
                    break;
                case 3:
                    writer.Write(" triple");
                    break;
            }
            writer.Write("\">");

            // Now do the actual drawing
            int cnt = 1;
            foreach (Control control in this.Controls)
            {
                if (control is Toolbar)
                {
                    Toolbar toolbar = (Toolbar)control;
                    // With three or more visible toolbars, the last visible one is bottom-aligned;
                    // cnt counts only visible toolbars.
                    if (toolbarsCount > 2 && toolbarsCount == cnt && !toolbar.Hidden)
                        toolbar.Alignment = Toolbar.Alignments.BottomAligned;
                    // Hidden toolbars are still passed to RenderControl but don't advance cnt. For
                    // example, with toolbars visible, hidden, visible, visible, cnt is 3 at the
                    // fourth control, which gets BottomAligned.
                    toolbar.RenderControl(writer);
                    if (!toolbar.Hidden)
                        cnt++;
                }
            }
            writer.Write("</div>");
        }
    }
}
