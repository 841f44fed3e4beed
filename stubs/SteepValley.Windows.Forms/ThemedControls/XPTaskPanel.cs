// Stand-in for SteepValley's XPTaskPanel: a panel filled with a top-to-bottom colour blend that holds task boxes.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SteepValley.Windows.Forms.ThemedControls
{
    public class XPTaskPanel : Panel
    {
        private readonly XPTaskPanelThemeFormat _themeFormat = new XPTaskPanelThemeFormat();

        public XPTaskPanelThemeFormat ThemeFormat { get { return _themeFormat; } }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (Width <= 0 || Height <= 0)
                return;
            using (Brush brush = new LinearGradientBrush(ClientRectangle, _themeFormat.TopColor, _themeFormat.BottomColor, LinearGradientMode.Vertical))
                e.Graphics.FillRectangle(brush, ClientRectangle);
        }
    }
}
