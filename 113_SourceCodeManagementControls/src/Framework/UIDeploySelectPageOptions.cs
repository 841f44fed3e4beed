/*
 * Bit flags for a deploy select page; bit 0 is the only flag defined.
 */
using System;

namespace SourceCode.Management.Controls.Framework
{
    [Flags]
    public enum UIDeploySelectPageOptions
    {
        None = 0,
        EnableSignStatusDisplay = (1 << 0),
    }
}
