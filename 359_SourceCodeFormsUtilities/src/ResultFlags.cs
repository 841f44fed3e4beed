/*
 * Bit flags for a result, where None is zero and Client is one.
 */
using System;

namespace SourceCode.Forms.Utilities
{
    [Flags]
    public enum ResultFlags
    {
        None = 0,
        Client = 1
    }
}
