/*
 * Parses a string into a value of the given CLR type by switching on its TypeCode, with each parse
 * passed through SafeConversion. Nullable types report TypeCode.Object, so they, along with Guid,
 * are matched one by one in that branch. Any type not handled returns null; this includes a null
 * type, which reports TypeCode.Empty.
 */
using System;
using SourceCode.Web.Api.Common.Extensions;

namespace SmartObjectService.Web.Extensions
{
    public static class TypeExtensions
    {
        public static object GetValueOf(this Type type, string value)
        {
            switch (Type.GetTypeCode(type))
            {
                // long? is matched here, while plain long, as returned by TypeKind, goes through
                // the Int64 case below.
                case TypeCode.Object:
                    if (type == typeof (Guid) || type == typeof (Guid?))
                    {
                        return value.SafeConversion(Guid.Parse);
                    }
                    if (type == typeof (decimal?))
                    {
                        return value.SafeConversion(decimal.Parse);
                    }
                    if (type == typeof (long?))
                    {
                        return value.SafeConversion(long.Parse);
                    }
                    if (type == typeof (bool?))
                    {
                        return value.SafeConversion(bool.Parse);
                    }
                    if (type == typeof (DateTime?))
                    {
                        return value.SafeConversion(DateTime.Parse);
                    }
                    if (type == typeof (TimeSpan?))
                    {
                        return value.SafeConversion(TimeSpan.Parse);
                    }
                    // Other object types, such as byte arrays, get no conversion.
                    return null;
                case TypeCode.String:
                    // Strings are returned as given, null included.
                    return value;
                case TypeCode.Int64:
                    return value.SafeConversion(long.Parse);
                case TypeCode.Boolean:
                    return value.SafeConversion(bool.Parse);
                case TypeCode.DateTime:
                    return value.SafeConversion(DateTime.Parse);
                case TypeCode.Decimal:
                    return value.SafeConversion(decimal.Parse);
                // Types such as Int32 or Double are not supported and return null.
                default:
                    return null;
            }
        }
    }
}
