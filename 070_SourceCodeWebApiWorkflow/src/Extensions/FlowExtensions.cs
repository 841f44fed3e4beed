/*
 * Builds NJsonSchema JsonProperty objects of a given JSON type, optionally tagged with an
 * x-ms-visibility extension entry; the one-argument overload passes the enum's default, so it
 * yields an untagged property.
 */
using NJsonSchema;
using TRex.Metadata;

namespace SourceCode.Web.Api.Workflow.Extensions
{
    internal static class FlowExtensions
    {
        internal static JsonProperty BuildProperty(this JsonObjectType type) => BuildProperty(type, default(VisibilityType));

        internal static JsonProperty BuildProperty(this JsonObjectType type, VisibilityType visibility)
        {
            var jsonProperty = new JsonProperty { Type = type };
            // At the default visibility no ExtensionData is assigned.
            if (visibility != default(VisibilityType))
                jsonProperty.ExtensionData = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "x-ms-visibility", visibility.ToJsonValue() }
                };
            return jsonProperty;
        }
    }
}
