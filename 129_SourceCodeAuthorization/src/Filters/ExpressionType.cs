/*
 * Bit flags for the value kinds a filter expression can hold, combinable.
 */
using System;

namespace SourceCode.Authorization.Filters
{
    [Flags()]
    public enum ExpressionType: int
    {
        Boolean = 1,
        Text = 2,
        Number = 4,
        DateTime = 8,
        Guid = 16
    }
}
