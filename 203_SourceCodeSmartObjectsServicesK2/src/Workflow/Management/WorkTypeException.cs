/*
 * Converts work-type exceptions between this flat type and the management and client SDK types. On
 * the way in, the exception's worklist criteria are reduced to two strings, ProcessFullName and
 * ActivityName, read from the ProcSetFullName and ActivityDisplayName fields. On the way out, a
 * WorklistCriteria is rebuilt with one Equal filter on each of those fields. Destinations are
 * converted through WorkTypeDestination.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Model.Cache;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using Management = SourceCode.Workflow.Management;
    using Client = SourceCode.Workflow.Client;

    public class WorkTypeException
    {
        #region Property Setter(s) and Getter(s)

        public string ActivityName { get; set; }
        public WorkTypeDestination[] Destinations { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ProcessFullName { get; set; }

        #endregion

        #region Internal member(s)

        /// <summary>
        /// A new criteria object is built on every call, so the SDK object never shares filters
        /// with another conversion.
        /// </summary>
        internal static Management.WorkTypeException Convert(WorkTypeException value)
        {
            var worklistCriteria = new Management.WorklistCriteria();
            // Two Equal filters are added, first on the process full name and then on the activity
            // display name. ActivityName is matched against the display-name field, not the
            // activity's internal name.
            worklistCriteria.AddFilterField(Management.WCField.ProcSetFullName, Management.WCCompare.Equal, value.ProcessFullName);
            worklistCriteria.AddFilterField(Management.WCField.ActivityDisplayName, Management.WCCompare.Equal, value.ActivityName);
            // DisplayName has no counterpart here and is dropped.
            var result = new Management.WorkTypeException()
            {
                ID = value.ID,
                Name = value.Name,
                WorklistCriteria = worklistCriteria
            };
            // Destinations are appended to the collection the new object already holds.
            result.Destinations.AddRange(WorkTypeDestination.GetEnumarable(value.Destinations));
            return result;
        }

        /// <summary>
        /// The client overload leaves ID at 0 because it does not copy it. It also sets DisplayName
        /// from the exception Name through the cache.
        /// </summary>
        internal static WorkTypeException Convert(Client.WorkTypeException value, UserRoleManagerCache userRoleManagerCache)
        {
            var result = new WorkTypeException()
            {
                Name = value.Name,
                Destinations = WorkTypeDestination.GetEnumarable(value.Destinations.Cast<Client.Destination>(), userRoleManagerCache).ToArray(),
                ProcessFullName = value.GetWCFieldValue(Client.WCField.ProcSetFullName),
                ActivityName = value.GetWCFieldValue(Client.WCField.ActivityDisplayName)
            };
            result.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(result.Name);
            return result;
        }

        /// <summary>
        /// A null sequence yields nothing instead of throwing. Elements are converted lazily.
        /// </summary>
        internal static IEnumerable<WorkTypeException> GetEnumarable(IEnumerable<Management.WorkTypeException> worktypeexceptions, UserRoleManagerCache userRoleManagerCache)
        {
            if (worktypeexceptions == null)
            {
                yield break;
            }
            foreach (var wte in worktypeexceptions)
            {
                yield return Convert(wte, userRoleManagerCache);
            }
        }

        /// <summary>
        /// A null sequence yields nothing. Each element gets its own new criteria when it is
        /// reached.
        /// </summary>
        internal static IEnumerable<Management.WorkTypeException> GetEnumarable(IEnumerable<WorkTypeException> worktypeexceptions)
        {
            if (worktypeexceptions == null)
            {
                yield break;
            }
            foreach (var wte in worktypeexceptions)
            {
                yield return Convert(wte);
            }
        }

        /// <summary>
        /// A null sequence yields nothing. Client elements are converted lazily using the cache.
        /// </summary>
        internal static IEnumerable<WorkTypeException> GetEnumarable(IEnumerable<Client.WorkTypeException> worktypeexceptions, UserRoleManagerCache userRoleManagerCache)
        {
            if (worktypeexceptions == null)
            {
                yield break;
            }
            foreach (var wte in worktypeexceptions)
            {
                yield return Convert(wte, userRoleManagerCache);
            }
        }

        /// <summary>
        /// Unlike the client overload, this one copies ID and leaves DisplayName unset. The cache
        /// is used only for the destinations.
        /// </summary>
        internal static WorkTypeException Convert(Management.WorkTypeException value, UserRoleManagerCache userRoleManagerCache)
        {
            return new WorkTypeException()
            {
                ID = value.ID,
                Name = value.Name,
                Destinations = WorkTypeDestination.GetEnumarable(value.Destinations.Cast<Management.Destination>(), userRoleManagerCache).ToArray(),
                ProcessFullName = value.GetWCFieldValue(Management.WCField.ProcSetFullName),
                ActivityName = value.GetWCFieldValue(Management.WCField.ActivityDisplayName)
            };
        }

        #endregion
    }
}
