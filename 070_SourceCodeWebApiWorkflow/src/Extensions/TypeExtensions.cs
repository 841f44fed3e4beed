using System;
using System.Linq;
using System.Web.Http;

namespace SourceCode.Web.Api.Workflow.Extensions
{
    /// <summary>
    /// Type Extensions
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Get Custom Attribute
        /// </summary>
        /// <typeparam name="T">Attribute Type</typeparam>
        /// <param name="type">Type</param>
        /// <returns>T</returns>
        public static T GetCustomAttribute<T>(
            this Type type) where T : Attribute
        {
            // Inherited attributes count; when several are present, the first one returned by
            // reflection is used.
            return type.GetCustomAttributes(typeof(T), true).FirstOrDefault() as T;
        }

        /// <summary>
        /// Get Controller name according to Route attribute, if it doesn't exist then use type.name.
        /// </summary>
        /// <param name="type">Type of instance.</param>
        /// <returns>Controller name used in Route attributed.</returns>
        public static string GetControllerName(Type type)
        {
            // The route's Name is returned, not its template, and it may be null.
            var routeAttribute = type.GetCustomAttribute<RouteAttribute>();
            if (routeAttribute != null)
                return routeAttribute.Name;
            // Every occurrence of "Controller" is removed, not just a suffix.
            return type.Name.Replace("Controller", string.Empty);
        }
    }
}
