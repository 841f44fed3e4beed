/*
 * Bit flags for SmartObject kinds that combine with OR; for example, User | System gives 5.
 */
using System;

namespace SourceCode.Forms.Utilities
{
    [Flags]
    public enum SmartObjectTypes
    {
        None = 0,
        User = 1,
        LookUp = 2,
        System = 4,
        Composite = 8
    }
}
