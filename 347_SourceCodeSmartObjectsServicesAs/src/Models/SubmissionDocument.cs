/*
 * Describes one document in a submission: its file, the fields placed on it, the attachments
 * requested and an ordering string.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class SubmissionDocument
    {
        [JsonProperty("attachments")]
        public Attachment[] Attachments {get;set;}
        /// <summary>
        /// Each Field carries its own page index and position, so fields map to pages of this
        /// document's file.
        /// </summary>
        [JsonProperty("fields")]
        public Field[] Fields {get;set;}
        [JsonProperty("file")]
        public ApiFile File {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
        [JsonProperty("senderInputMapping")]
        public string SenderInputMapping {get;set;}
        [JsonProperty("orderID")]
        public string OrderID {get;set;}
    }
}
