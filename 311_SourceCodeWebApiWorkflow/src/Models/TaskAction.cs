/*
 * Describes an action request on a task. Its system actions are allocate, redirect, share, sleep,
 * unshare and wake, alongside named custom actions and updates to comments, attachments, data
 * fields, XML fields and item references. GetAvailableSystemActions works out which system action
 * names apply to a task in a given worklist status. TaskActionsResponse uses that list when
 * building the actions shown for a task.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class TaskAction
    {
        public TaskAction()
        {
            this.CustomActions = new Dictionary<string, TaskCustomAction>();
        }
        /// <summary>
        /// A new array is built on every read, so the list copied from it can be changed without
        /// affecting other callers.
        /// </summary>
        public static string[] CommonSystemActions
        {
            get
            {
                return new string[] { "Redirect", "Share", "Unshare" };
            }
        }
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
        /// Starts from Redirect, Share and Unshare, then adds actions by status. For example,
        /// Available gives Allocate, Redirect, Share, Sleep, Unshare, and Sleeping gives Redirect,
        /// Release, Share, Unshare, Wake.
        /// </summary>
        internal static string[] GetAvailableSystemActions(WorklistStatus taskStatus)
        {
            IList<string> systemActions = new List<string>(CommonSystemActions);

            switch (taskStatus)
            {
                case WorklistStatus.Available:
                    systemActions.Add("Allocate");
                    break;
                case WorklistStatus.Sleeping:
                    systemActions.Add("Wake");
                    systemActions.Add("Release");
                    break;
                case WorklistStatus.Open:
                    systemActions.Add("Release");
                    break;
                // Neither name is in the starting list, so Allocated ends as Redirect, Share,
                // Sleep, Unshare. Statuses without a case get the common three plus Sleep.
                case WorklistStatus.Allocated:
                    systemActions.Remove("Allocate");
                    systemActions.Remove("Release");
                    break;
            }

            // Every status except Sleeping can be put to sleep, and a sleeping task gets Wake
            // instead.
            if (taskStatus != WorklistStatus.Sleeping)
            {
                systemActions.Add("Sleep");
            }

            // Sorted alphabetically, so the order does not depend on the order in which names were
            // added.
            return systemActions.OrderBy(a => a).ToArray();
        }
    }
}
