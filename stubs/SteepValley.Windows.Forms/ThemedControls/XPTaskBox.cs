// Stand-in for SteepValley's XPTaskBox: a bordered panel with a header band that shows a text.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SteepValley.Windows.Forms.ThemedControls
{
    public class XPTaskBox : Panel
    {
        private readonly XPTaskBoxThemeFormat _themeFormat = new XPTaskBoxThemeFormat();

        public XPTaskBox()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public string HeaderText { get; set; }

        public XPTaskBoxThemeFormat ThemeFormat { get { return _themeFormat; } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Width <= 0 || Height <= 0)
                return;
            int headerHeight = Padding.Top > 0 ? Padding.Top : 25;
            using (Brush bodyBrush = new SolidBrush(_themeFormat.BodyColor))
                e.Graphics.FillRectangle(bodyBrush, ClientRectangle);
            Rectangle header = new Rectangle(0, 0, Width, headerHeight);
            using (Brush headerBrush = new LinearGradientBrush(header, _themeFormat.LeftHeaderColor, _themeFormat.RightHeaderColor, LinearGradientMode.Horizontal))
                e.Graphics.FillRectangle(headerBrush, header);
            TextRenderer.DrawText(e.Graphics, HeaderText, _themeFormat.HeaderFont ?? Font, header, _themeFormat.HeaderTextColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            using (Pen border = new Pen(_themeFormat.BorderColor))
                e.Graphics.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
        }
    }
}
