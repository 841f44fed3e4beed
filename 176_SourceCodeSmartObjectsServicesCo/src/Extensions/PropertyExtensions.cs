using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="Property"/> extensions.
    /// </summary>
    public static class PropertyExtensions
    {
        /// <summary>
        /// Sets the <see cref="System.Type"/> of <see cref="Property"/> based on its <see cref="Property.SoType"/>.
        /// </summary>
        /// <param name="property">The property.</param>
        public static void AddType(this Property property)
        {
            Requires.NotNull(property, "property");
            // SoType must already be set, because Type is computed from it here.
            property.Type = SoFactory.GetValueType(property.SoType);
        }
    }
}
