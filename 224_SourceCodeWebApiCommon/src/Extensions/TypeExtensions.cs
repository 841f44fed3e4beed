using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace SourceCode.Web.Api.Common.Extensions
{
    /// <summary>
    /// Utility extensions for <see cref="Type"/>.
    /// </summary>
    [SuppressMessage("Design", "CA1062", Justification = "Private use only.")]
    public static class TypeExtensions
    {
        /// <summary>
        /// Returns the name of <paramref name="type"/> minus the word "Controller".
        /// </summary>
        /// <param name="type">The instance of <see cref="Type"/> to get the name from.</param>
        /// <returns>The name of <paramref name="type"/> minus the word "Controller".</returns>
        public static string GetControllerName(this Type type)
        {
            Requires.NotNull(type, nameof(type));
            // Removes every occurrence of "Controller", not only the suffix:
            // "ControllerXController" becomes "X".
            return type.Name.Replace("Controller", string.Empty);
        }

        /// <summary>
        /// Gets the specified attribute from a class.
        /// </summary>
        /// <typeparam name="T">An attribute of the class to get.</typeparam>
        /// <param name="type">The class to inspect attributes against.</param>
        /// <returns>The retrieved attribute, or default(<typeparamref name="T"/>) if no attribute of specified type was found.</returns>
        public static T GetAttribute<T>(this Type type)
            where T : Attribute
        {
            if (type == default(Type))
            {
                throw new ArgumentNullException(nameof(type));
            }

            object[] attributes;
            try
            {
                // Inherited attributes are included.
                attributes = type.GetCustomAttributes(typeof(T), true);
            }
            catch (TypeLoadException e)
            {
                System.Diagnostics.Trace.WriteLine($"Failed to retrieve custom attribute '{typeof(T).Name}' from '{type.Name}'\n{e}");
                return default(T);
            }

            if (!attributes.OfType<T>().Any())
            {
                return default(T);
            }

            // Returns the first attribute found, which is of type T because of the type filter
            // passed to GetCustomAttributes.
            return attributes.FirstOrDefault() as T;
        }
    }
}
