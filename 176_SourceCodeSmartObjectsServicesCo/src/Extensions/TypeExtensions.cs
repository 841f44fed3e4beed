using System;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="Type"/> extensions.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Gets the property information.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The <see cref="PropertyInfo"/> of the specified name.</returns>
        internal static PropertyInfo GetPropertyInfo(this Type type, string propertyName)
        {
            Requires.NotNull(type, "type");
            Requires.NotNullOrWhiteSpace(propertyName, "propertyName");

            PropertyInfo property;
            // Walks up the inheritance chain because non-public properties declared on a base type
            // are not returned by GetProperty on the derived type.
            do
            {
                property = type.GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                type = type.BaseType;
            }
            while (property == null && type != null);

            // Returns null when no type in the chain declares the property.
            return property;
        }
    }
}
