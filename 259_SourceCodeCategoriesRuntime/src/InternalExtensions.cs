/*
 * Wraps one value as a sequence that is empty when the value is null, a SqlTypes value whose
 * IsNull is true, or DBNull, and otherwise has one element.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

namespace SourceCode.Categories.Runtime
{
    static class InternalExtensions
    {
        public static IEnumerable<T> Unit<T>(this T value)
        {
            return value == null ||
                (value is INullable && ((INullable)value).IsNull) ||
                (System.DBNull.Value.Equals(value)) ?
                Enumerable.Empty<T>() :
                new[] { value };
        }
    }
}
