using System;

namespace SourceCode.ComponentModel
{
    [Flags]
    public enum AssignableModifiers
    {
        /// <summary>
        /// There is no zero member; ReadWrite is 3, both flags set.
        /// </summary>
        ReadOnly = 1,
        WriteOnly = 2,
        ReadWrite = ReadOnly | WriteOnly,
        Immutable = 4,
        Static = 8
    }
}
