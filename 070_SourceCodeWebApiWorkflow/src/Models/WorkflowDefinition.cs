/*
 * Describes a deployed workflow and builds the JSON schema for the body that starts one of its
 * instances. GetSchema adds fixed folio, priority, expectedDuration and xmlFields properties. It
 * then adds one dataFields object built from each DataField and an itemReferences property from
 * the item reference list.
 */
using Newtonsoft.Json;
using NJsonSchema;
using SourceCode.Web.Api.Workflow.Extensions;
using System.Collections.Generic;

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

        [JsonIgnore]
        public List<DataField> DataFields { get; set; }

        [JsonIgnore]
        public List<XmlField> XmlFields { get; internal set; }

        [JsonIgnore]
        public IEnumerable<ItemReference> ItemReferences { get; internal set; }

        /// <summary>
        /// The property order here is the order they are added to the schema.
        /// </summary>
        internal JsonSchema4 GetSchema()
        {
            var schema = new JsonSchema4
            {
                Type = JsonObjectType.Object
            };
            schema.Properties.Add("folio", FlowExtensions.BuildProperty(JsonObjectType.String));                   
            // Priority and expected duration are marked Advanced so they are not shown as primary
            // inputs.
            schema.Properties.Add("priority", FlowExtensions.BuildProperty(JsonObjectType.Number, TRex.Metadata.VisibilityType.Advanced));                 
            schema.Properties.Add("expectedDuration", FlowExtensions.BuildProperty(JsonObjectType.Number, TRex.Metadata.VisibilityType.Advanced));                 
            // XML fields are a list of name/value objects, as the request model binds them.
            schema.Properties.Add("xmlFields", BuildXmlFieldsProperty());

            // The null check is what lets BuildDataFieldsProperty enumerate DataFields directly.
            // An empty list still adds an empty dataFields object.
            if (DataFields != null)
            {
                schema.Properties.Add("dataFields", BuildDataFieldsProperty());
            }

            // This call always runs, even when ItemReferences is null.
            schema.Properties.Add("itemReferences", ItemReferencesExtensions.BuildItemReferencesProperty(ItemReferences));

            return schema;
        }

        /// <summary>
        /// One Advanced array property whose items are name/value objects.
        /// </summary>
        private static JsonProperty BuildXmlFieldsProperty()
        {
            // The xmlFields item shape is fixed and does not depend on the XmlFields list.
            var item = new JsonSchema4 { Type = JsonObjectType.Object };
            item.Properties.Add("name", FlowExtensions.BuildProperty(JsonObjectType.String));
            item.Properties.Add("value", FlowExtensions.BuildProperty(JsonObjectType.String));
            var xmlFields = FlowExtensions.BuildProperty(JsonObjectType.Array, TRex.Metadata.VisibilityType.Advanced);
            xmlFields.Item = item;
            return xmlFields;
        }

        /// <summary>
        /// Each field writes its own keyed property into the shared Advanced object, so fields
        /// appear in list order.
        /// </summary>
        private JsonProperty BuildDataFieldsProperty()
        {
            var datafieldsSchema = FlowExtensions.BuildProperty(JsonObjectType.Object, TRex.Metadata.VisibilityType.Advanced);
            foreach (var field in DataFields)
            {
                field.AppendSchema(datafieldsSchema);
            }

            return datafieldsSchema;
        }
    }
}
