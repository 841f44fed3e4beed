using SourceCode.Web.Api.Common.Extensions;
using Swashbuckle.Swagger;
using System;
using System.Collections.Generic;

namespace SourceCode.Web.Api.Scim.Discovery
{
    /// <summary>
    /// Provides a filter for application Model schemas for custom attributes.
    /// </summary>
    public class MsFlowDynamicSchemaLookupFilter : ISchemaFilter
    {
        /// <summary>
        /// Only types that carry the attribute are changed; a missing extensions dictionary is
        /// created first so existing entries are kept.
        /// </summary>
        public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
        {
            // We only want to add extensions and not replace existing ones
            var descriptor = type?.GetAttribute<MsFlowDynamicSchemaLookupAttribute>();
            if (descriptor == null)
                return;

            if (schema.vendorExtensions == null)
            {
                schema.vendorExtensions = new Dictionary<string, object>();
            }

            // Add the MS Flow specific extensions
            descriptor.AddVendorExtensions(schema.vendorExtensions);
        }
    }
}
