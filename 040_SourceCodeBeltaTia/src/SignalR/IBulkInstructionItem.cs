/*
 * Pairs an integer type code with an instruction under the JSON names "type" and "instruction".
 */
using Newtonsoft.Json;

namespace SourceCode.BeltaTia.SignalR
{
    public interface IBulkInstructionItem
    {
        [JsonProperty("type")]
        int Type { get; set; }

        [JsonProperty("instruction")]
        IInstruction Instruction { get; set; }

    }
}
