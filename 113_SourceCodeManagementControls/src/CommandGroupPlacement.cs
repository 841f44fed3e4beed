/*
 * Bit flags for where a command group appears: toolbar, context menu, or Both (0x0003).
 */
using System;

namespace SourceCode.Management.Controls
{
    [Flags]
    public enum CommandGroupPlacement
    {
        Toolbar = 0x0001,
        ContextMenu = 0x0002,
        Both = Toolbar | ContextMenu
    }
}
