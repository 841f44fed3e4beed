/*
 * Reads a REST response whose JSON value array holds list fields into a list of Field objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    public class QueryListFieldsResult
    {
        [JsonProperty(PropertyName = "value")]
        public IList<Field> Fields { get; set; }
    }
}
