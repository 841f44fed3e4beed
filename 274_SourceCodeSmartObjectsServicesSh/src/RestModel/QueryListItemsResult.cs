/*
 * Keeps each list item from the JSON value array as a raw JObject, so columns are read by name
 * without a fixed type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    public class QueryListItemsResult
    {
        [JsonProperty(PropertyName = "value")]
        public List<JObject> ListItem { get; set; }
    }
}
