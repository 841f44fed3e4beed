using System.Collections.Generic;
using System.Linq;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Extensions;
using Swashbuckle.Swagger;

namespace SourceCode.Web.Api.Workflow.Discovery
{
    /// <summary>
    /// Attributes a <see cref="System.Type"/> that represents message data, as specified in https://docs.microsoft.com/en-us/azure/logic-apps/logic-apps-custom-api-authentication (Section "How to add a dynamic response schema").
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class MsFlowDynamicSchemaLookupAttribute : System.Attribute
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name => "x-ms-dynamic-schema";

        /// <summary>
        /// ValuePath; an empty string is written when it is not set.
        /// </summary>
        public string ValuePath { get; set; }

        /// <summary>
        /// Parameters
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Operation
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// Add the vendor implementation of an <see cref="ISchemaFilter"/>.
        /// </summary>
        /// <param name="vendorExtensions">The argument provided by the <see cref="ISchemaFilter"/> implementation.</param>
        public void AddVendorExtensions(Dictionary<string, object> vendorExtensions)
        {
            Requires.NotNull(vendorExtensions, nameof(vendorExtensions));
            // Add throws if the dictionary already holds this key.
            vendorExtensions.Add(this.Name,
                new Dictionary<string, object>
                {
                    {
                        "operationId", Operation
                    },
                    {
                        "parameters", ParseParameters(Parameters)
                    },
                    {
                        "value-path", ValuePath ?? string.Empty
                    }
                });
        }

        /// <summary>
        /// Builds the parameters object.
        /// </summary>
        /// <param name="parameters">The parameters in the form key=value&amp;key=value.</param>
        /// <returns>The parameters object.</returns>
        private object ParseParameters(string parameters)
        {

            // Parameters must be set, or Split throws. A pair without "=" maps the text to itself,
            // for example "id" gives id: id; "a=b=c" gives a: c; repeated keys make ToDictionary
            // throw.
            var splatParams = parameters.Split('&').ToDictionary(k => k.Split('=').First(), v => v.Split('=').Last());

            Newtonsoft.Json.Linq.JObject jParams = new Newtonsoft.Json.Linq.JObject();
            foreach (var splatParam in splatParams)
            {
                // Each value is wrapped as {"parameter": value}, for example "id=Id" gives {"id":
                // {"parameter": "Id"}}.
                Newtonsoft.Json.Linq.JObject jParam = new Newtonsoft.Json.Linq.JObject
                {
                    {"parameter", Newtonsoft.Json.Linq.JValue.CreateString(splatParam.Value)}
                };
                jParams.Add(splatParam.Key,jParam);
            }
            return jParams;
        }
    }

    /// <summary>
    /// Implementation of <see cref="ISchemaFilter"/> to apply custom actions to the Swagger-based REST API endpoints.
    /// <seealso href="https://github.com/domaindrivendev/Swashbuckle">Swashbuckle Framework</seealso>
    /// </summary>
    public class MsFlowDynamicSchemaLookupFilter : ISchemaFilter
    {
        /// <summary>
        /// Apply the <see cref="MsFlowDynamicSchemaLookupAttribute"/> to the <see cref="Schema"/>.
        /// </summary>
        public void Apply(Schema schema, SchemaRegistry schemaRegistry, System.Type type)
        {
            if (!(type?.GetAttribute<MsFlowDynamicSchemaLookupAttribute>() is MsFlowDynamicSchemaLookupAttribute
                flowDynamicAttr))
                return;

            // Swashbuckle may leave vendorExtensions null.
            if (schema.vendorExtensions == null)
                schema.vendorExtensions = new Dictionary<string, object>();
            flowDynamicAttr.AddVendorExtensions(schema.vendorExtensions);
        }
    }
}
