/*
 * Events a command can bind to; they match the seven ITreeViewEventsProvider events one for one.
 */
namespace SourceCode.Management.Controls.Framework
{
    public enum CommandEventBinding
    {
        MouseClick,
        MouseDoubleClick,
        NodeMouseClick,
        NodeMouseDoubleClick,
        KeyDown,
        KeyPress,
        KeyUp
    }
}
