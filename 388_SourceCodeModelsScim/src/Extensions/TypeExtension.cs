/*
 * Returns a type's default value: a new boxed instance for value types (e.g. 0 for int), otherwise
 * null.
 */
using System;

namespace SourceCode.Models.Scim.Extensions
{
    internal static class TypeExtension
    {
        public static object GetDefault(this Type type)
        {
            if (type != null && type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
