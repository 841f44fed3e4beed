/*
 * Converts workflow API events into this service's Event shape. It fills in the owning activity's
 * name and display name by matching ActID against a supplied activity list.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Event
    {
        public int ActID { get; set; }
        public string ActivityName { get; set; }
        public string ActivityDisplayName { get; set; }
        public Guid Code { get; set; }
        public string CredentialUser { get; set; }
        public string EventType { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public int ProcID { get; set; }

        /// <summary>
        /// The first activity whose ID equals ActID supplies the names; with no match, both stay
        /// null. EventType becomes the enum member name.
        /// </summary>
        internal static Event Convert(SourceCode.Workflow.Management.Event value, IEnumerable<SourceCode.Workflow.Management.Activity> activities)
        {
            var returnVal = new Event
            {
                ActID = value.ActID,
                ID = value.ID,
                Name = value.Name,
                ProcID = value.ProcID,
                CredentialUser = value.CredentialUser,
                Code = value.Code,
                EventType = value.EventType.ToString()
            };

            SourceCode.Workflow.Management.Activity tempActivity = activities.FirstOrDefault(i => i.ID == returnVal.ActID);
            if (tempActivity != null)
            {
                returnVal.ActivityName = tempActivity.Name;
                returnVal.ActivityDisplayName = tempActivity.DisplayName;
            }

            return returnVal;
        }

        /// <summary>
        /// Converts lazily. The activities sequence is searched once per event and re-enumerated
        /// each time if it is itself lazy, so passing a materialised list avoids repeated work.
        /// </summary>
        internal static IEnumerable<Event> GetEnumerable(IEnumerable<SourceCode.Workflow.Management.Event> events, IEnumerable<SourceCode.Workflow.Management.Activity> activities)
        {
            foreach (SourceCode.Workflow.Management.Event item in events)
            {
                yield return Convert(item, activities);
            }
        }
    }
}
