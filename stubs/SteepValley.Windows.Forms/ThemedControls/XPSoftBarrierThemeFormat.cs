// Stand-in for the colours and fonts of SteepValley's XPSoftBarrier.
using System.Drawing;

namespace SteepValley.Windows.Forms.ThemedControls
{
    public class XPSoftBarrierThemeFormat
    {
        public XPSoftBarrierThemeFormat()
        {
            HeaderHeight = 48;
            TopBodyColor = BottomBodyColor = LeftHeaderColor = RightHeaderColor = Color.White;
            HeaderTextColor = Color.Black;
        }

        public int HeaderHeight { get; set; }
        public Color TopBodyColor { get; set; }
        public Color BottomBodyColor { get; set; }
        public Color LeftHeaderColor { get; set; }
        public Color RightHeaderColor { get; set; }
        public Color HeaderTextColor { get; set; }
        public Font HeaderTextFont { get; set; }
    }
}
