/*
 * Declares an instruction that carries a context.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Serilog;
using Serilog.Events;
using SourceCode.WebDesigner.Logging;
using Newtonsoft.Json.Serialization;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// Because an interface can't be constructed, this attribute sends its JSON deserialization
    /// through InstructionConverter.
    /// </summary>
    [JsonConverter(typeof(InstructionConverter))]
    public interface IInstruction
    {
        [JsonProperty("context")]
        Context Context { get; set; }
    }
}
