using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// The user who owns a template.
    /// </summary>
    public class TemplateOwner
    {
        [JsonProperty("fullName")]
        public string FullName { get; set; }
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }
    }
}
