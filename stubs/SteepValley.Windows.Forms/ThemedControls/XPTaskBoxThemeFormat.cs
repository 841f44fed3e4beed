// Stand-in for the colours, fonts and chevron images of SteepValley's XPTaskBox.
using System.Drawing;

namespace SteepValley.Windows.Forms.ThemedControls
{
    public class XPTaskBoxThemeFormat
    {
        public XPTaskBoxThemeFormat()
        {
            BodyColor = BorderColor = Color.White;
            LeftHeaderColor = RightHeaderColor = Color.Black;
            HeaderTextColor = HeaderTextHighlightColor = Color.White;
            BodyTextColor = Color.Black;
        }

        public Color BodyColor { get; set; }
        public Font BodyFont { get; set; }
        public Color BodyTextColor { get; set; }
        public Color BorderColor { get; set; }
        public Font HeaderFont { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color HeaderTextHighlightColor { get; set; }
        public Color LeftHeaderColor { get; set; }
        public Color RightHeaderColor { get; set; }
        public Bitmap ChevronDown { get; set; }
        public Bitmap ChevronDownHighlight { get; set; }
        public Bitmap ChevronUp { get; set; }
        public Bitmap ChevronUpHighlight { get; set; }
    }
}
