using SourceCode.MelneLin.Common;

namespace SourceCode.MelneLin
{
    /// <summary>
    /// The status bar as the studio's IStatusStrip service: its wait and message texts are the status bar control's.
    /// </summary>
    public class K2StatusStrip : ctlStatusBar, IStatusStrip
    {
    }
}
