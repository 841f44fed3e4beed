/*
 * Wraps a change query so it serializes under the JSON key query.
 */
using Newtonsoft.Json;
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    public class ChangeQueryRequest
    {
        [JsonProperty(PropertyName = "query")]
        public ChangeQuery Query { get; set; }

    }
}
