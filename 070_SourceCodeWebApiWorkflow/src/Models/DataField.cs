/*
 * Describes one workflow data field and turns it into a JSON schema property. AppendSchema is
 * called once per field by WorkflowDefinition.BuildDataFieldsProperty. The property's type comes
 * from the runtime type of DefaultValue, and the category, hidden flag and a formatted display
 * name are added as extension data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using NJsonSchema.Generation;
using SourceCode.Web.Api.Workflow.Extensions;
using SourceCode.Web.Api.Workflow.Resources;
using System.Collections.Generic;
using System.Globalization;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class DataField
    {
        internal DataField()
        {
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; internal set; }

        [JsonProperty(PropertyName = "category")]
        public string Category { get; internal set; }

        [JsonProperty(PropertyName = "dataType")]
        public string DataType { get; internal set; }

        [JsonProperty(PropertyName = "defaultValue")]
        public object DefaultValue { get; internal set; }

        [JsonProperty(PropertyName = "hidden")]
        public bool Hidden { get; internal set; }

        internal void AppendSchema(JsonSchema4 datafieldsSchema)
        {
            var jField = new JsonProperty();

            // A field with no default value has no type to inspect, so its schema type falls back
            // to null.
            if (DefaultValue == null)
            {
                jField.Type = JsonObjectType.Null;
            }
            else
            {
                // NJsonSchema's async generator runs on a thread-pool task and is waited on
                // synchronously. Only Type and Format are copied, so a DateTime default gives type
                // string with format date-time, and any nested properties of a complex type are
                // dropped.
                var schema = System.Threading.Tasks.Task.Run(() => new JsonSchemaGenerator(new JsonSchemaGeneratorSettings { GenerateKnownTypes = true }).GenerateAsync(DefaultValue.GetType())).GetAwaiter().GetResult();
                jField.Type = schema.Type;
                jField.Format = schema.Format;
            }

            // The summary text is the resource format string with Name as its {0} argument,
            // formatted with the invariant culture.
            jField.ExtensionData = new Dictionary<string, object>
            {
                {
                    "x-k2-metadata", new JObject
                    {
                        {"category", Category},
                        {"hidden", Hidden}
                    }
                },
                {"x-ms-summary", string.Format(CultureInfo.InvariantCulture, Swagger.MicrosoftFlow_DataFieldNameFormat, Name)}
            };

            // The field's Name becomes its key in the parent schema's Properties.
            datafieldsSchema.Properties.Add(Name, jField);
        }
    }
}
