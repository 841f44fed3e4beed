/*
 * Keeps each subscription from the JSON value array as a raw JObject and leaves its properties to
 * be read by name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    public class QuerySubscriptionsResult
    {
        [JsonProperty(PropertyName = "value")]
        public List<JObject> Subscriptions { get; set; }
    }
}
