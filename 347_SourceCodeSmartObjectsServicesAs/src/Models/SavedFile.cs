/*
 * References a stored file by name and location, with an array of its rendered page sizes that is
 * null when not supplied.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class SavedFile
    {
        [JsonProperty("fileName")]
        public string FileName {get;set;}
        [JsonProperty("location")]
        public string Location {get;set;}
        [JsonProperty("pages")]
        public RenderedPage[] Pages {get;set;}
    }
}
