/*
 * Supplies a display name that is looked up by resource name each time DisplayName is read, so the
 * text follows the current UI culture that ResourceManager uses.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace SourceCode.Workflow.Authoring.Environment
{
    /// <summary>
    /// A display name read from the resources of a strongly-typed resource class; the resource
    /// name itself is shown when the resources do not hold it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly Type _resourceType;
        private readonly string _resourceName;

        /// <summary>
        /// The resource name is also passed to the base, so DisplayNameValue holds the raw name.
        /// </summary>
        public LocalizedDisplayNameAttribute(Type resourceType, string resourceName)
            : base(resourceName)
        {
            _resourceType = resourceType;
            _resourceName = resourceName;
        }

        public override string DisplayName
        {
            get { return GetString(_resourceType, _resourceName); }
        }

        internal static string GetString(Type resourceType, string resourceName)
        {
            // Finds the static ResourceManager property, public or not, by reflection. If the
            // property is missing, its value is null, the resources are missing, or the name has
            // no entry, the resource name itself is returned. A null resourceType throws
            // NullReferenceException.
            PropertyInfo property = resourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            ResourceManager manager = property == null ? null : property.GetValue(null, null) as ResourceManager;
            string value = null;
            try
            {
                value = manager == null ? null : manager.GetString(resourceName);
            }
            catch (MissingManifestResourceException)
            {
            }
            return value ?? resourceName;
        }
    }
}
