/*
 * Holds a workflow's metadata and builds the JSON schema for a request that starts an instance of
 * it. GetSchema adds fixed folio, priority and expectedDuration properties. It adds an xmlFields
 * array of name/value objects, a dataFields object with one entry per data field, and
 * itemReferences. The field lists are JsonIgnore, so they feed only the schema and never appear in
 * serialized output.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NJsonSchema;
using SourceCode.Web.Api.Workflow.Extensions;
using TRex.Metadata;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class WorkflowDefinition : IWorkflowDefinition
    {
        [JsonProperty(PropertyName = "name", Order = 1)]
        public string Name { get; internal set; }

        [JsonProperty(PropertyName = "description", Order = 2)]
        public string Description { get; internal set; }

        [JsonProperty(PropertyName = "folder", Order = 3)]
        public string Folder { get; internal set; }

        [JsonProperty(PropertyName = "systemName", Order = 4)]
        public string SystemName { get; internal set; }

        [JsonProperty(PropertyName = "expectedDuration", Order = 5)]
        public int ExpectedDuration { get; internal set; }

        /// <summary>
        /// DataFields is the only list with a public setter; the others can be set only within this
        /// assembly.
        /// </summary>
        [JsonIgnore]
        public List<DataField> DataFields { get; set; }

        [JsonIgnore]
        public List<XmlField> XmlFields { get; internal set; }

        [JsonIgnore]
        public IEnumerable<ItemReference> ItemReferences { get; internal set; }

        internal JsonSchema4 GetSchema()
        {
            var schema = new JsonSchema4
            {
                Type = JsonObjectType.Object
            };

            // user-defined properties
            schema.Properties.Add("folio", FlowExtensions.BuildProperty(JsonObjectType.String));
            // priority and expectedDuration get Advanced visibility, while folio uses the overload
            // without a visibility.
            schema.Properties.Add("priority", FlowExtensions.BuildProperty(JsonObjectType.Number, VisibilityType.Advanced));
            schema.Properties.Add("expectedDuration", FlowExtensions.BuildProperty(JsonObjectType.Number, VisibilityType.Advanced));
            // XML fields are described as a list of name/value objects, as the request model binds them.
            schema.Properties.Add("xmlFields", BuildXmlFieldsProperty());
            // When DataFields is null, dataFields is left out entirely; an empty list still adds
            // an object property with no members.
            if (DataFields != null)
            {
                schema.Properties.Add("dataFields", BuildDataFieldsProperty());
            }
            schema.Properties.Add("itemReferences", ItemReferences.BuildItemReferencesProperty());

            return schema;
        }

        /// <summary>
        /// Builds one Advanced array property whose items are name/value objects.
        /// </summary>
        private static JsonProperty BuildXmlFieldsProperty()
        {
            var itemSchema = new JsonSchema4
            {
                Type = JsonObjectType.Object
            };
            itemSchema.Properties.Add("name", FlowExtensions.BuildProperty(JsonObjectType.String));
            itemSchema.Properties.Add("value", FlowExtensions.BuildProperty(JsonObjectType.String));

            // The item schema set below makes every array element a name/value object, matching
            // UserDefinedXmlField.
            var xmlFieldsProp = FlowExtensions.BuildProperty(JsonObjectType.Array, VisibilityType.Advanced);
            xmlFieldsProp.Item = itemSchema;
            return xmlFieldsProp;
        }

        JsonProperty BuildDataFieldsProperty()
        {
            var dataFieldsProp = FlowExtensions.BuildProperty(JsonObjectType.Object, VisibilityType.Advanced);

            foreach (var field in DataFields)
            {
                // Each data field appends its own entry to the shared object property, so the list
                // decides the object's members.
                field.AppendSchema(dataFieldsProp);
            }

            return dataFieldsProp;
        }
    }
}
