/*
 * Parses a string into a value of the given CLR type through SafeConversion with the matching
 * Parse method. It returns null for types it does not handle.
 */
using SourceCode.Web.Api.Common.Extensions;
using System;

namespace SmartObjectService.Web.Extensions
{
    public static class TypeExtensions
    {
        public static object GetValueOf(this Type type, string value)
        {
            // Strings are returned as they are. Type codes with no case below, such as Int32 or
            // Double, fall through and return null.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String:
                    return value;
                // Nullable types and Guid report TypeCode.Object, so they are matched one by one
                // here. Non-nullable long, DateTime, decimal and bool reach their own TypeCode
                // cases instead.
                case TypeCode.Object:
                    if (type == typeof(Guid) || type == typeof(Guid?))
                        return value.SafeConversion(Guid.Parse);
                    if (type == typeof(decimal?))
                        return value.SafeConversion(decimal.Parse);
                    if (type == typeof(long?))
                        return value.SafeConversion(long.Parse);
                    if (type == typeof(bool?))
                        return value.SafeConversion(bool.Parse);
                    if (type == typeof(DateTime?))
                        return value.SafeConversion(DateTime.Parse);
                    if (type == typeof(TimeSpan?))
                        return value.SafeConversion(TimeSpan.Parse);
                    return null;
                case TypeCode.Int64:
                    return value.SafeConversion(long.Parse);
                case TypeCode.DateTime:
                    return value.SafeConversion(DateTime.Parse);
                case TypeCode.Decimal:
                    return value.SafeConversion(decimal.Parse);
                case TypeCode.Boolean:
                    return value.SafeConversion(bool.Parse);
            }

            return null;
        }
    }
}
