/*
 * Metadata holding a deletedProcesses string array, which stays null until assigned.
 */
using Newtonsoft.Json;
using System;

namespace SourceCode.BeltaTia.SignalR
{
    public class ProjectMetaData : IProjectMetaData
    {
        [JsonProperty("deletedProcesses")]
        public String[] DeletedProcesses { get; set; }
    }
}
