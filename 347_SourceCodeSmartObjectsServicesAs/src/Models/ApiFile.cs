/*
 * Wraps a file in one of two nested forms: a reference to an already saved file, or a Base64
 * payload to upload. Either property stays null when it is not set.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class ApiFile
    {
        [JsonProperty("saved")]
        public SavedFile Saved {get;set;}
        [JsonProperty("fileToUpload")]
        public Base64File FileToUpload {get;set;}
    }
}
