namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="object"/> type extensions.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <param name="sourceObject">The source object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The value of the property.</returns>
        internal static object GetPropertyValue(this object sourceObject, string propertyName)
        {
            Requires.NotNullOrWhiteSpace(propertyName, "propertyName");
            Requires.NotNull(sourceObject, "sourceObject");

            // Searches the type and each base type, including non-public instance properties.
            var property = sourceObject.GetType().GetPropertyInfo(propertyName);
            // A property that cannot be found throws, so callers never receive null for an unknown
            // name.
            Requires.NotNull(property, "propertyValue");

            return property.GetValue(sourceObject);
        }
    }
}
