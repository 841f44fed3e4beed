using SourceCode.Management.SnapIns.Controls;

namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
    /// <summary>
    /// The Advanced tab of the farm's properties dialog. No file names a setting of it, so it holds none and has
    /// nothing to load, validate or save.
    /// </summary>
    public class AdvancedTab : ValidationContainer
    {
    }
}
