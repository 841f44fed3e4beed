/*
 * Request body describing what to do to a task: system operations, custom actions, a comment, an
 * attachment, and field or item-reference updates. GetAvailableSystemActions builds the sorted
 * list of system action names that a task in a given worklist status may offer.
 */
using Newtonsoft.Json;
using SourceCode.Workflow.Client;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class TaskAction
    {
        public TaskAction()
        {
            CustomActions = new Dictionary<string, TaskCustomAction>();
        }

        /// <summary>
        /// A new array is built on every read, so a caller that edits the result cannot change what
        /// later callers get.
        /// </summary>
        public static string[] CommonSystemActions
            => new[] { nameof(Redirect), nameof(Share), nameof(Unshare) };

        [JsonProperty(PropertyName = "allocate", Order = 1)]
        public bool? Allocate { get; set; }

        [JsonProperty(PropertyName = "redirect", Order = 2)]
        public Fqn Redirect { get; set; }

        [JsonProperty(PropertyName = "share", Order = 3)]
        public IEnumerable<Fqn> Share { get; set; }

        [JsonProperty(PropertyName = "sleep", Order = 4)]
        public SleepTask Sleep { get; set; }

        [JsonProperty(PropertyName = "unshare", Order = 5)]
        public IEnumerable<Fqn> Unshare { get; set; }

        [JsonProperty(PropertyName = "wake", Order = 6)]
        public bool? Wake { get; set; }

        /// <summary>
        /// The constructor starts this as an empty dictionary, keyed by custom action name.
        /// </summary>
        [JsonProperty(PropertyName = "customActions", Order = 7)]
        public IDictionary<string, TaskCustomAction> CustomActions { get; set; }

        [JsonProperty(PropertyName = "comment", Order = 8)]
        public string Comment { get; set; }

        [JsonProperty(PropertyName = "attachment", Order = 9)]
        public string Attachment { get; set; }

        [JsonProperty(PropertyName = "instanceDataFields", Order = 10)]
        public IEnumerable<UserDefinedDataField> InstanceDataFields { get; set; }

        [JsonProperty(PropertyName = "instanceXmlFields", Order = 11)]
        public IEnumerable<UserDefinedXmlField> InstanceXmlFields { get; set; }

        [JsonProperty(PropertyName = "activityDataFields", Order = 12)]
        public IEnumerable<UserDefinedDataField> ActivityDataFields { get; set; }

        [JsonProperty(PropertyName = "activityXmlFields", Order = 13)]
        public IEnumerable<UserDefinedXmlField> ActivityXmlFields { get; set; }

        [JsonProperty(PropertyName = "itemReferences", Order = 14)]
        public IEnumerable<ItemReference> ItemReferences { get; set; }

        /// <summary>
        /// The three common actions come first, then names are added per status. Sleep is added for
        /// every status except Sleep. For example, Available gives Allocate, Redirect, Share,
        /// Sleep, Unshare, and Sleep gives Redirect, Release, Share, Unshare, Wake.
        /// </summary>
        internal static string[] GetAvailableSystemActions(WorklistStatus taskStatus)
        {
            IList<string> all = new List<string>(CommonSystemActions);

            if (taskStatus == WorklistStatus.Available)
            {
                all.Add(nameof(Allocate));
            }
            else if (taskStatus == WorklistStatus.Sleep)
            {
                all.Add(nameof(Wake));
                // Release has no matching property here, so it is written as a string literal
                // rather than with nameof.
                all.Add("Release");
            }
            else if (taskStatus == WorklistStatus.Open)
            {
                all.Add("Release");
            }
            else if (taskStatus == WorklistStatus.Allocated)
            {
                all.Remove(nameof(Allocate));
                all.Remove("Release");
            }

            if (taskStatus != WorklistStatus.Sleep)
            {
                // cant sleep a sleeping task
                all.Add(nameof(Sleep));
            }

            // Ordering by name makes the output independent of insertion order. For Open this
            // gives Redirect, Release, Share, Sleep, Unshare.
            return all.OrderBy(a => a).ToArray();
        }
    }
}
