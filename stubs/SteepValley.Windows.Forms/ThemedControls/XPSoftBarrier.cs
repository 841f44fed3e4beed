// Stand-in for SteepValley's XPSoftBarrier: a panel whose header band shows a text over a left-to-right colour blend.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SteepValley.Windows.Forms.ThemedControls
{
    public class XPSoftBarrier : Panel
    {
        private readonly XPSoftBarrierThemeFormat _themeFormat = new XPSoftBarrierThemeFormat();

        public XPSoftBarrier()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public string HeaderText { get; set; }

        public bool ShowHeader { get; set; }

        public XPSoftBarrierThemeFormat ThemeFormat { get { return _themeFormat; } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle body = ClientRectangle;
            if (body.Width <= 0 || body.Height <= 0)
                return;
            using (Brush bodyBrush = new LinearGradientBrush(body, _themeFormat.TopBodyColor, _themeFormat.BottomBodyColor, LinearGradientMode.Vertical))
                e.Graphics.FillRectangle(bodyBrush, body);
            if (!ShowHeader)
                return;
            Rectangle header = new Rectangle(0, 0, Width, _themeFormat.HeaderHeight);
            using (Brush headerBrush = new LinearGradientBrush(header, _themeFormat.LeftHeaderColor, _themeFormat.RightHeaderColor, LinearGradientMode.Horizontal))
                e.Graphics.FillRectangle(headerBrush, header);
            TextRenderer.DrawText(e.Graphics, HeaderText, _themeFormat.HeaderTextFont ?? Font, header, _themeFormat.HeaderTextColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }
    }
}
