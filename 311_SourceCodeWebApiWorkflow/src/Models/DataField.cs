/*
 * Turns one workflow data field into a property of a JSON schema that describes data fields.
 * AppendSchema takes the property type from the runtime type of DefaultValue. It attaches the
 * category and hidden flag under x-k2-metadata and a label built from a resource format under
 * x-ms-summary. It then adds the property to the caller's schema, keyed by Name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NJsonSchema;
using NJsonSchema.Generation;

using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.Resources;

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

            // With no default value there is no runtime type to inspect, so the property is typed
            // as JSON null.
            if (this.DefaultValue == null)
            {
                jField.Type = JsonObjectType.Null;
            }
            else
            {
                var defaultType = this.DefaultValue.GetType();
                // Task is written out in full because this namespace declares its own Task model,
                // which the bare name would resolve to. The async generator runs on the thread
                // pool and this call blocks until it returns.
                var schema = System.Threading.Tasks.Task.Run(() => new JsonSchemaGenerator(new JsonSchemaGeneratorSettings() { GenerateKnownTypes = true })
                    .GenerateAsync(defaultType)).GetAwaiter().GetResult();

                // Only the type and format of the generated schema are copied. For example, an int
                // default makes the property an integer.
                jField.Type = schema.Type;
                jField.Format = schema.Format;
            }

            jField.ExtensionData = new Dictionary<string, object>
            {
                {
                    "x-k2-metadata",
                    new JObject
                    {
                        { "category", this.Category },
                        { "hidden", this.Hidden }
                    }
                },
                {
                    "x-ms-summary",
                    string.Format(CultureInfo.InvariantCulture, Swagger.MicrosoftFlow_DataFieldNameFormat, this.Name)
                }
            };

            // Properties is a dictionary keyed by Name, so appending two fields with the same name
            // throws.
            datafieldsSchema.Properties.Add(this.Name, jField);
        }
    }
}
