/*
 * Request body for updating a workflow's XML fields, item references and data fields. Item
 * references and data fields arrive as free-form JSON objects. The class provides its Swagger
 * example without the justValidJson flag.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Models
{
  public class UpdateFieldsRequest : SchemaProvider, IXmlFieldsItemReferencesDataFields
  {
    public List<UserDefinedXmlField> XmlFields { get; set; }

    public JObject ItemReferences { get; set; }

    public JObject DataFields { get; set; }

    public override object CreateExample() { return GetSwaggerExample<UpdateFieldsRequest>(); }
  }
}
