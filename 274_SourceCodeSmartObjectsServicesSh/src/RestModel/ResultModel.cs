/*
 * Generic wrapper that reads the JSON value property into a value of type T.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    public class ResultModel<T>
    {
        [JsonProperty(PropertyName = "value")]
        public T Value { get; set; }
    }
}
