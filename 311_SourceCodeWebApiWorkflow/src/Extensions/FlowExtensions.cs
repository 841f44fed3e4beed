/*
 * Extension methods that create NJsonSchema JsonProperty objects of a given JSON type for Flow
 * schemas, optionally tagged with the x-ms-visibility extension.
 */
using NJsonSchema;
using System.Collections.Generic;
using TRex.Metadata;

namespace SourceCode.Web.Api.Workflow.Extensions
{
    /// <summary>Holds Extension methods for Flow OpenAPI/Swagger Schemas and Properties, etc.</summary>
    internal static class FlowExtensions
    {
        internal static JsonProperty BuildProperty(this JsonObjectType type) => type.BuildProperty(default(VisibilityType));

        internal static JsonProperty BuildProperty(this JsonObjectType type, VisibilityType visibility)
        {
            var prop = new JsonProperty
            {
                Type = type
            };
            // The default VisibilityType adds no extension data, so the one-argument overload
            // yields a bare typed property. Any other value becomes the x-ms-visibility entry
            // through ToJsonValue.
            if (visibility != default(VisibilityType))
            {
                prop.ExtensionData = new Dictionary<string, object>
                {
                    { "x-ms-visibility", visibility.ToJsonValue() }
                };
            }
            return prop;
        }
    }
}
