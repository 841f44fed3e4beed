/*
 * Reply to a recipient update: one result per recipient, pairing its RecipientId with any error
 * details, both bound to fixed JSON names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class RecipientUpdateResponse
    {
        public List<RecipientUpdateResult> RecipientUpdateResults
        {
            get;
            set;
        }
    }

    public class RecipientUpdateResult
    {
        [JsonProperty("errorDetails")]
        public ErrorDetail ErrorDetail { get; set; }
        [JsonProperty("RecipientId")]
        public string RecipientId
        {
            get;
            set;
        }
    }
}
