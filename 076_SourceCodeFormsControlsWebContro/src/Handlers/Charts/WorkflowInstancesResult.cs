/*
 * Describes one workflow's chart row of duration and instance count; two of its properties are
 * fixed values written into the JSON.
 */
using Newtonsoft.Json;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Charts
{
    public class WorkflowInstancesResult
    {
        public string ProcName { get; set; }

        public string FullProcName { get; set; }

        public string ProcessVersion { get; set; }

        public int Duration { get; set; }

        public int InstanceCount { get; set; }

        public string FormattedDuration { get; set; }

        /// <summary>
        /// Always true and written under the key spelled "ExplodeFeild", the same spelling
        /// WorkflowTimeHandlerResult uses in its dictionary.
        /// </summary>
        [JsonProperty("ExplodeFeild")]
        public bool ExplodeField => true;

        public int FormattedInstances { get; set; }

        public int MaxInstanceCount { get; set; }

        public int MaxDuration { get; set; }

        /// <summary>
        /// Unlike the other chart results, this returns false wrapped in single quotes, quotes
        /// included.
        /// </summary>
        public string NoRecords => "'false'";
    }
}
