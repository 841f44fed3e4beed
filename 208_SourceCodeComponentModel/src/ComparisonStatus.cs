using System;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Comparison result.
    /// </summary>
    public enum ComparisonStatus
    {
        /// <summary>
        /// Values are powers of two, but there is no Flags attribute; None is zero.
        /// </summary>
        None         = 0,

        Equals       = 1,

        Compatible   = 2,

        Incompatible = 4,
        // The names the management controls (part 113) use, each with its own value.
        AddToTarget = 0x8,
        DifferentInTarget = 0x10,
        Equal = 0x20,
        Identical = 0x40,
        MissingInTarget = 0x80,
        Modified = 0x100,
        NotInTarget = 0x200,
        SourceModified = 0x400,
        SourceOnly = 0x800,
    }  
}
