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

        Incompatible = 4

    }  
}
