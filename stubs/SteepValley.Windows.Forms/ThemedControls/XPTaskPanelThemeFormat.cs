// Stand-in for the colours of SteepValley's XPTaskPanel.
using System.Drawing;

namespace SteepValley.Windows.Forms.ThemedControls
{
    public class XPTaskPanelThemeFormat
    {
        public XPTaskPanelThemeFormat()
        {
            TopColor = BottomColor = Color.White;
        }

        public Color TopColor { get; set; }
        public Color BottomColor { get; set; }
    }
}
