/*
 * Pairs an uploaded or saved file with a name, so an extra document can be sent alongside the main
 * ones under the JSON keys "file" and "name".
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class Addendum
    {
        [JsonProperty("file")]
        public ApiFile File {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
    }
}
