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
        Static = 8,
        /// <summary>
        /// Readable and settable by all: the name the persistable objects give ReadWrite.
        /// </summary>
        Public = ReadWrite
    }
}
