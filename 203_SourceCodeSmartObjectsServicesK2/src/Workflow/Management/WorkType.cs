/*
 * Converts work types in three directions: from the management SDK type, from the client SDK type,
 * and from this type back to the management type. Exceptions and destinations are converted
 * through WorkTypeException and WorkTypeDestination. The UserRoleManagerCache is passed only on
 * the inbound path, where those helpers use it to fill in display names. The outbound path needs
 * no cache.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Model.Cache;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using Management = SourceCode.Workflow.Management;
    using Client = SourceCode.Workflow.Client;

    public class WorkType
    {
        #region Property Setter(s) and Getter(s)

        public WorkTypeDestination[] Destinations { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public WorkTypeException[] WorkTypeExceptions { get; set; }

        #endregion

        #region Internal member(s)

        /// <summary>
        /// Cast requires every element of the SDK collections to be of the named type, or it throws
        /// InvalidCastException. ToArray runs the lazy conversion at this point, so every cache
        /// lookup happens during this call.
        /// </summary>
        internal static WorkType Convert(Management.WorkType value, UserRoleManagerCache userRoleManagerCache)
        {
            return new WorkType()
            {
                ID = value.ID,
                Name = value.Name,
                WorkTypeExceptions = WorkTypeException.GetEnumarable(value.WorkTypeExceptions.Cast<Management.WorkTypeException>(), userRoleManagerCache).ToArray(),
                Destinations = WorkTypeDestination.GetEnumarable(value.Destinations.Cast<Management.Destination>(), userRoleManagerCache).ToArray()
            };
        }

        /// <summary>
        /// Same as the management overload, but the client SDK types are cast.
        /// </summary>
        internal static WorkType Convert(Client.WorkType value, UserRoleManagerCache userRoleManagerCache)
        {
            return new WorkType()
            {
                ID = value.ID,
                Name = value.Name,
                WorkTypeExceptions = WorkTypeException.GetEnumarable(value.WorkTypeExceptions.Cast<Client.WorkTypeException>(), userRoleManagerCache).ToArray(),
                Destinations = WorkTypeDestination.GetEnumarable(value.Destinations.Cast<Client.Destination>(), userRoleManagerCache).ToArray()
            };
        }

        /// <summary>
        /// Exceptions go through ConvertToWorkTypeExceptions and are assigned as a whole.
        /// Destinations are appended afterwards.
        /// </summary>
        internal static Management.WorkType Convert(WorkType value)
        {
            var result = new Management.WorkType()
            {
                ID = value.ID,
                Name = value.Name,
                WorkTypeExceptions = WorkTypeException.GetEnumarable(value.WorkTypeExceptions).ConvertToWorkTypeExceptions()
            };
            // AddRange fills the Destinations collection the new object already holds, so the
            // destinations are appended rather than assigned.
            result.Destinations.AddRange(WorkTypeDestination.GetEnumarable(value.Destinations));
            return result;
        }

        /// <summary>
        /// The values pass through EmptyIfNull before iteration, and each element is converted only
        /// when the caller reaches it.
        /// </summary>
        internal static IEnumerable<WorkType> GetEnumarable(IEnumerable<Management.WorkType> values, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value, userRoleManagerCache);
            }
        }

        /// <summary>
        /// Client counterpart of the overload above, with the same deferred, per-element
        /// conversion.
        /// </summary>
        internal static IEnumerable<WorkType> GetEnumarable(IEnumerable<Client.WorkType> values, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value, userRoleManagerCache);
            }
        }

        /// <summary>
        /// The outbound path takes no cache, so display names are not carried back.
        /// </summary>
        internal static IEnumerable<Management.WorkType> GetEnumarable(IEnumerable<WorkType> values)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }

        #endregion
    }
}
