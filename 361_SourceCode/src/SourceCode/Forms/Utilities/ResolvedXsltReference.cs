/*
 * Records where an XSLT was found: either a physical file path, or an embedded resource type plus
 * name. The constructor is private, so instances come only from the two factory methods.
 */
using System;

namespace SourceCode.Forms.Utilities
{
    internal sealed class ResolvedXsltReference
    {
        private ResolvedXsltReference()
        {
        }

        /// <summary>
        /// True only for the embedded form, since only ForEmbeddedResource sets ResourceType. A
        /// null type passed there still reads as false.
        /// </summary>
        public bool IsEmbeddedResource
        {
            get { return ResourceType != null; }
        }

        public string PhysicalPath { get; private set; }

        public Type ResourceType { get; private set; }

        public string ResourceName { get; private set; }

        public static ResolvedXsltReference ForPhysicalPath(string physicalPath)
        {
            return new ResolvedXsltReference
            {
                PhysicalPath = physicalPath,
            };
        }

        public static ResolvedXsltReference ForEmbeddedResource(Type resourceType, string resourceName)
        {
            return new ResolvedXsltReference
            {
                ResourceType = resourceType,
                ResourceName = resourceName,
            };
        }
    }
}
