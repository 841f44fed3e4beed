/*
 * Carries the result of a conversion request as JSON: request details such as host, save action
 * and category, plus one WorkflowConversionResult per workflow, from which the overall Success
 * status is derived whenever it is read.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.BeltaTia.Enums;

namespace SourceCode.BeltaTia.Models
{
    public class ConversionResponse
    {
        /// <summary>
        /// Value-type properties such as this one are never null, so Ignore never drops them and
        /// they are always written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ConversionStatus Success
        {
            // Computed on every read and has no setter; with one succeeded and one failed
            // workflow, All finds neither all-true nor all-false, so the result is PartialSuccess.
            get
            {
                // A null or empty list must count as Failure here, because All returns true on an
                // empty sequence and would otherwise report Success.
                if (Workflows == null || Workflows.Count == 0)
                {
                    return ConversionStatus.Failure;
                }

                var allSuccess = Workflows.All(w => w.Success);
                var allFailure = Workflows.All(w => !w.Success);

                if (allSuccess)
                {
                    return ConversionStatus.Success;
                }
                else if (allFailure)
                {
                    return ConversionStatus.Failure;
                }
                else
                {
                    return ConversionStatus.PartialSuccess;
                }
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Host { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public WorkflowSaveAction SaveAction { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int CategoryId { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CategoryPath { get; set; }

        /// <summary>
        /// Lists start empty so callers can add entries without null checks; Ignore only omits them
        /// if they are set to null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<System.Collections.Generic.KeyValuePair<string, long>> FilesUploaded { get; set; } = new List<System.Collections.Generic.KeyValuePair<string, long>>();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Selection { get; set; } = new List<string>();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<System.Collections.Generic.KeyValuePair<string, object>> ContextData { get; set; } = new List<System.Collections.Generic.KeyValuePair<string, object>>();

        /// <summary>
        /// Each entry's Success flag feeds the derived Success status above.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<WorkflowConversionResult> Workflows { get; set; } = new List<WorkflowConversionResult>();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<System.Collections.Generic.KeyValuePair<string, object>> OriginalRequestInputs { get; set; } = new List<System.Collections.Generic.KeyValuePair<string, object>>();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long TotalTimeElapsed { get; set; }
    }
}
