// Stand-in for the Krypton Navigator, an outside Windows Forms UI library that no registry serves: called members only.
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Navigator
{
    /// <summary>A page of the navigator: a panel with its tab text and tool tip.</summary>
    public class KryptonPage : Panel
    {
        public string TextTitle { get; set; }
        public bool LastVisibleSet { get; set; }
        public string TextDescription { get; set; }
        public string UniqueName { get; set; }
        public string ToolTipTitle { get; set; }
        public string ToolTipBody { get; set; }
        public Image ImageSmall { get; set; }
        public Image ImageMedium { get; set; }
        public Image ImageLarge { get; set; }
        public PaletteMode PaletteMode { get; set; }
    }
}
