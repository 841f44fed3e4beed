/*
 * Bit flags for tree grid lines; HorizontalAndVertical is 1 | 2 = 3.
 */
using System;

namespace SourceCode.Management.Controls.Tree
{
    [Flags]
    public enum GridLineStyle
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        HorizontalAndVertical = Horizontal | Vertical
    }
}
