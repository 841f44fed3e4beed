using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SourceCode.Web.Api.Workflow.Models
{
    /// <summary>
    /// Request body for updating XML fields, item references and data fields of a task.
    /// </summary>
    public class UpdateFieldsRequest : Discovery.SchemaProvider, Interfaces.IXmlFieldsItemReferencesDataFields
    {
        /// <summary>
        /// Gets/sets XML fields of the request body to update fields of a task
        /// </summary>
        public List<UserDefinedXmlField> XmlFields { get; set; }

        /// <summary>
        /// Free-form JSON, so item reference names and shapes are not checked here.
        /// </summary>
        public JObject ItemReferences { get; set; }

        public JObject DataFields { get; set; }

        /// <summary>
        /// Supplies the example object used in the generated API documentation.
        /// </summary>
        public override object CreateExample() => Discovery.SchemaProvider.GetSwaggerExample<UpdateFieldsRequest>();
    }
}
