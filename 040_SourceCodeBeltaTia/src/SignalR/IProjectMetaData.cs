/*
 * Carries deleted processes as strings in a "deletedProcesses" JSON array.
 */
using Newtonsoft.Json;
using SourceCode.WebDesigner.Logging;

namespace SourceCode.BeltaTia.SignalR
{
    public interface IProjectMetaData
    {
        [JsonProperty("deletedProcesses")]
        string[] DeletedProcesses { get; set; }
    }
}
