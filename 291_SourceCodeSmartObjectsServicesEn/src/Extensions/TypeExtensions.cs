namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
    using System;
    using Common.Extensions;
    using Generator;

    /// <summary>
    /// Defines various extensions for <see cref="Type"/> objects.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Determines whether a type is a simple type or a nullable simple type.
        /// </summary>
        /// <param name="type">The type to evaluate.</param>
        /// <returns>True if the type is a simple or nullable simple type; otherwise, false.</returns>
        /// <exception cref="ArgumentNullException">The type is null.</exception>
        /// <exception cref="InvalidOperationException">Nested nullable types are unsupported.</exception>
        public static bool IsNullableSimpleType(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // A non-generic type counts as simple only if it is string or a CLR primitive, so
            // decimal, DateTime and enums return false.
            if (!type.IsGenericType)
            {
                return type == typeof(string) || type.IsPrimitive;
            }

            // Generic types other than Nullable<T> are never simple.
            if (!type.IsNullable())
            {
                return false;
            }

            var underlyingType = type.GetGenericArguments()[0];
            // Nested nullables are rejected outright; otherwise the check recurses once on the
            // underlying type, so int? is true.
            if (underlyingType.IsNullable())
            {
                throw new InvalidOperationException(Resources.Error_NestedNullableTypes);
            }

            return IsNullableSimpleType(underlyingType);
        }

        /// <summary>
        /// Determines whether a type is a file type by checking if it implements the <see cref="RequestFile"/>.
        /// </summary>
        /// <param name="type">The type to determine.</param>
        /// <returns>True if <paramref name="type"/> is a file type.</returns>
        public static bool IsFileType(this Type type)
        {
            // Also true for any type derived from RequestFile; a null type gives false.
            return typeof(RequestFile).IsAssignableFrom(type);
        }
    }
}
