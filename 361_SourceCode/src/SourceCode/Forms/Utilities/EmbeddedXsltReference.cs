/*
 * Names an embedded XSLT by resource name plus the name of a marker type, and resolves that type
 * by name on demand.
 */
using System;

namespace SourceCode.Forms.Utilities
{
    internal sealed class EmbeddedXsltReference
    {
        public EmbeddedXsltReference(string resourceTypeName, string resourceName)
        {
            ResourceTypeName = resourceTypeName;
            ResourceName = resourceName;
        }

        public string ResourceTypeName { get; private set; }

        public string ResourceName { get; private set; }

        public Type ResolveResourceType()
        {
            Type resourceType;
            if (!TryResolveResourceType(out resourceType))
            {
                throw new InvalidOperationException("The resource marker type '" + ResourceTypeName + "' could not be loaded for embedded XSLT '" + ResourceName + "'.");
            }

            return resourceType;
        }

        public bool TryResolveResourceType(out Type resourceType)
        {
            // With throwOnError false, Type.GetType returns null for a name it cannot load, so
            // this method reports failure instead of throwing. ResolveResourceType turns that
            // failure into an InvalidOperationException naming both values.
            resourceType = Type.GetType(ResourceTypeName, false);
            return resourceType != null;
        }
    }
}
