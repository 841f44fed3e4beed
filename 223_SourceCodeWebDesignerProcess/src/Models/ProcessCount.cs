/*
 * Turns a per-status dictionary of process instance counts into a fixed set of named int totals
 * for JSON output. Newtonsoft writes each total under a lowercase key.
 */
using Newtonsoft.Json;
using SourceCode.Workflow.Management;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Process.Models
{
    /// <summary>
    /// This is a struct, so a copy returned by Create is independent of any other copy.
    /// </summary>
    internal struct ProcessCount
    {
        [JsonProperty("error")]
        public int Error { get; set; }

        [JsonProperty("running")]
        public int Running { get; set; }

        [JsonProperty("active")]
        public int Active { get; set; }

        [JsonProperty("completed")]
        public int Completed { get; set; }

        [JsonProperty("stopped")]
        public int Stopped { get; set; }

        [JsonProperty("deleted")]
        public int Deleted { get; set; }

        [JsonProperty("unknown")]
        public int Unknown { get; set; }

        /// <summary>
        /// Starts from all zeros and adds each dictionary value to the field for its key. For
        /// example, {Running: 3, Error: 1} gives Running 3, Error 1 and 0 for the rest. An empty
        /// dictionary gives all zeros, and a null one throws when enumerated.
        /// </summary>
        public static ProcessCount Create(IDictionary<ProcessInstanceStatus, int> counts)
        {
            var processCount = new ProcessCount();

            foreach (var status in counts)
            {
                switch (status.Key)
                {
                    case ProcessInstanceStatus.Error:
                        processCount.Error += status.Value;
                        break;
                    case ProcessInstanceStatus.Running:
                        processCount.Running += status.Value;
                        break;
                    case ProcessInstanceStatus.Active:
                        processCount.Active += status.Value;
                        break;
                    case ProcessInstanceStatus.Completed:
                        processCount.Completed += status.Value;
                        break;
                    case ProcessInstanceStatus.Stopped:
                        processCount.Stopped += status.Value;
                        break;
                    case ProcessInstanceStatus.Deleted:
                        processCount.Deleted += status.Value;
                        break;
                    // Any status outside the six named cases falls here. Several such keys are
                    // summed into Unknown, which is why += is used rather than =.
                    default:
                        processCount.Unknown += status.Value;
                        break;
                }
            }

            return processCount;
        }
    }
}
