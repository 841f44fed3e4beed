/*
 * The data types a filtered attribute can have; IFilter.DataType holds one of these, or null.
 */
using System;

namespace SourceCode.Models.Scim.Enums
{
    /// <summary>
    /// Determines the type of the attribute.
    /// </summary>
    public enum AttributeDataType
    {
        String,
        Boolean,
        Decimal,
        Integer,
        DateTime,
        Binary,
        Reference,
        Complex,
        Unknown
    }
}
