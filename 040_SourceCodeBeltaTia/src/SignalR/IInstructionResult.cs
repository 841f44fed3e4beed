/*
 * Reports which object ids an instruction targeted, added or removed, plus a single complex object
 * id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.BeltaTia.SignalR
{
    public interface IInstructionResult
    {
        [JsonProperty("targettedObjectIds")]
        List<string> TargettedObjectIds { get; set; }

        /// <summary>
        /// The JSON name is spelled "complextObjectId", and serialized data has to use that exact
        /// spelling.
        /// </summary>
        [JsonProperty("complextObjectId")]
        string ComplextObjectId { get; set; }

        [JsonProperty("addedObjectIds")]
        List<string> AddedObjectIds { get; set; }

        [JsonProperty("removedObjectIds")]
        List<string> RemovedObjectIds { get; set; }
    }
}
