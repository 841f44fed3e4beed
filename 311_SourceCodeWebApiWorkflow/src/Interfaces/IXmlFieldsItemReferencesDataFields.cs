using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Workflow.Models;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
    /// <summary>
    /// Groups a list of user defined XML fields with item references and data fields held as raw
    /// JSON objects.
    /// </summary>
    public interface IXmlFieldsItemReferencesDataFields
    {
        List<UserDefinedXmlField> XmlFields { get; set; }
        JObject ItemReferences { get; set; }
        JObject DataFields { get; set; }
    }
}
