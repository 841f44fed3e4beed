/*
 * Vertical placement choice: top, bottom, or center.
 */
namespace SourceCode.Management.Controls.Tree
{
    public enum VerticalAlignment
    {
        Top,
        Bottom,
        Center,
    }
}
