// Stand-in for SteepValley's XPLinkedLabelIcon: a link label.
using System.Windows.Forms;

namespace SteepValley.Windows.Forms
{
    public class XPLinkedLabelIcon : LinkLabel
    {
    }
}
