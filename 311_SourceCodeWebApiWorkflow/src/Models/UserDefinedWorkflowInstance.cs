/*
 * Request body for starting a workflow instance, described to Microsoft Flow through TRex metadata
 * attributes. The class-level lookup points the designer at the GetWorkflowSchema operation,
 * passes the id parameter and reads the schema from the workflow value. Each public property pairs
 * a display name with the camelCase JSON name that WorkflowDefinition.GetSchema also emits.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Workflow.Discovery;
using TRex.Metadata;

namespace SourceCode.Web.Api.Workflow.Models
{
    [MsFlowDynamicSchemaLookup(Operation = "GetWorkflowSchema", ValuePath = "workflow", Parameters = "id=id")]
    public class UserDefinedWorkflowInstance : SchemaProvider, IUserDefinedWorkflowInstance, Interfaces.IXmlFieldsItemReferencesDataFields
    {
        [TRex.Metadata.Metadata("Folio"), JsonProperty("folio"), Description("Friendly name to identify the workflow instance")]
        public string Folio { get; set; }

        [TRex.Metadata.Metadata("Expected Duration"), JsonProperty("expectedDuration"), Description("How long the workflow is expected to run, in seconds")]
        public int ExpectedDuration { get; set; }

        /// <summary>
        /// Nullable, so an omitted priority can be told apart from zero; ExpectedDuration is not
        /// nullable, so omitting it gives 0.
        /// </summary>
        [TRex.Metadata.Metadata("Priority"), JsonProperty("priority")]
        public int? Priority { get; set; }

        [TRex.Metadata.Metadata("Data Fields"), JsonProperty("dataFields")]
        public JObject DataFields { get; set; }

        [TRex.Metadata.Metadata("XML Fields"), JsonProperty("xmlFields")]
        public List<UserDefinedXmlField> XmlFields { get; set; }

        [TRex.Metadata.Metadata("Item References"), JsonProperty("itemReferences")]
        public JObject ItemReferences { get; set; }

        /// <summary>
        /// Internal visibility keeps this out of the designer, and the JsonProperty attribute still
        /// binds it from the "workflow" key.
        /// </summary>
        [TRex.Metadata.Metadata(Visibility = VisibilityType.Internal), JsonProperty("workflow")]
        internal JObject WorkflowContent { get; set; }


        public override object CreateExample()
            => GetSwaggerExample<UserDefinedWorkflowInstance>();
    }
}
