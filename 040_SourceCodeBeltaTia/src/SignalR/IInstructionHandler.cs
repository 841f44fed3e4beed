/*
 * Declares handlers that apply instructions to target objects: they set simple or complex
 * properties, or add or remove objects, and each returns a result. It also declares a target cache
 * that can be read and then applied.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using SourceCode.BeltaTia.Helpers.Constants;
using SourceCode.WebDesigner.Logging;
using System.Collections.Generic;

namespace SourceCode.BeltaTia.SignalR
{
    interface IInstructionHandler
    {
        IInstructionResult SetSimpleProperty(SimpleInstructionObject instructionObject);
        IInstructionResult SetComplexProperty(SimpleInstructionObject instructionObject);
        IInstructionResult AddObjects(ArrayInstructionObject instruction);
        IInstructionResult RemoveObjects(ArrayInstructionObject instruction);

        /// <summary>
        /// Each cache entry maps a string key to the JSON objects held under it.
        /// </summary>
        IEnumerable<KeyValuePair<string, IEnumerable<JObject>>> GetInstructionTargetCache();
        void ApplyInstructionTargetCache();
    }
}
