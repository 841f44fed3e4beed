/*
 * Request body for starting a workflow instance: folio, expected duration, priority, data fields,
 * XML fields and item references. The class-level attribute points the Flow designer at the
 * GetWorkflowSchema operation to load a dynamic schema for this body. The raw workflow definition
 * travels in the internal WorkflowContent property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Web.Api.Workflow.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using TRex.Metadata;

namespace SourceCode.Web.Api.Workflow.Models
{
    /// <summary>
    /// ValuePath "workflow" is the same JSON name given to WorkflowContent below. The id parameter
    /// of the lookup operation is filled from the id parameter.
    /// </summary>
    [MsFlowDynamicSchemaLookup(Operation = "GetWorkflowSchema", ValuePath = "workflow", Parameters = "id=id")]
    public class UserDefinedWorkflowInstance : SchemaProvider, IUserDefinedWorkflowInstance, IXmlFieldsItemReferencesDataFields
    {
        [JsonProperty("folio")]
        [Metadata("Folio")]
        [Description("Friendly name to identify the workflow instance")]
        public string Folio { get; set; }

        /// <summary>
        /// ExpectedDuration is a plain int, so an omitted value binds as 0, while an omitted
        /// Priority stays null.
        /// </summary>
        [JsonProperty("expectedDuration")]
        [Metadata("Expected Duration")]
        [Description("How long the workflow is expected to run, in seconds")]
        public int ExpectedDuration { get; set; }

        [JsonProperty("priority")]
        [Metadata("Priority")]
        public int? Priority { get; set; }

        /// <summary>
        /// The data fields arrive as an untyped JObject, so their names and values are not checked
        /// against the workflow here.
        /// </summary>
        [JsonProperty("dataFields")]
        [Metadata("Data Fields")]
        public JObject DataFields { get; set; }

        [JsonProperty("xmlFields")]
        [Metadata("XML Fields")]
        public List<UserDefinedXmlField> XmlFields { get; set; }

        [JsonProperty("itemReferences")]
        [Metadata("Item References")]
        public JObject ItemReferences { get; set; }

        /// <summary>
        /// This holds the Raw Workflow Definition content
        /// </summary>
        [JsonProperty("workflow")]
        [Metadata(Visibility = VisibilityType.Important)]
        internal JObject WorkflowContent { get; set; }

        public override object CreateExample() => GetSwaggerExample<UserDefinedWorkflowInstance>();
    }
}
