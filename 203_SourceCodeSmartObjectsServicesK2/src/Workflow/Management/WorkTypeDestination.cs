/*
 * Converts work-type destinations between this flat type and the management and client SDK
 * destinations. On the way in, DestinationType is stored as the enum's name and DisplayName is
 * looked up in the UserRoleManagerCache by the destination Name. On the way out, that name is
 * parsed back into the management enum. The GetEnumarable overloads convert sequences lazily, one
 * element at a time.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Model.Cache;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using Management = SourceCode.Workflow.Management;
    using Client = SourceCode.Workflow.Client;

    public class WorkTypeDestination
    {
        #region Property Setter(s) and Getter(s)

        public string DestinationType { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }

        #endregion

        #region Internal member(s)

        /// <summary>
        /// DisplayName is filled after construction because it depends on the Name just copied.
        /// </summary>
        internal static WorkTypeDestination Convert(Management.Destination value, UserRoleManagerCache userRoleManagerCache)
        {
            var result = new WorkTypeDestination()
            {
                ID = value.ID,
                Name = value.Name,
                DestinationType = value.DestinationType.ToString()
            };
            result.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(result.Name);
            return result;
        }
        
        /// <summary>
        /// Enum.Parse runs with ignoreCase true, so a string produced by ToString on the way in
        /// parses back, as does the same name in different case. An unknown name throws
        /// ArgumentException, and a null DestinationType throws ArgumentNullException. DisplayName
        /// is not carried to the SDK object.
        /// </summary>
        internal static Management.Destination Convert(WorkTypeDestination value)
        {
            return new Management.Destination()
            {
                ID = value.ID,
                Name = value.Name,
                DestinationType =
                    (Management.DestinationType)Enum.Parse(
                        typeof(Management.DestinationType), value.DestinationType, true)
            };
        }

        /// <summary>
        /// The client ID goes through System.Convert.ToInt32, which throws FormatException or
        /// OverflowException for a value that isn't a valid int. For example, "42" gives 42.
        /// </summary>
        internal static WorkTypeDestination Convert(Client.Destination value, UserRoleManagerCache userRoleManagerCache)
        {
            var result = new WorkTypeDestination()
            {
                ID = System.Convert.ToInt32(value.ID),
                Name = value.Name,
                DestinationType = value.DestinationType.ToString()
            };
            result.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(result.Name);
            return result;
        }

        /// <summary>
        /// The values pass through EmptyIfNull before iteration, and each element is converted on
        /// demand.
        /// </summary>
        internal static IEnumerable<WorkTypeDestination> GetEnumarable(IEnumerable<Management.Destination> values, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value, userRoleManagerCache);
            }
        }

        /// <summary>
        /// Outbound sequence conversion. Each element is parsed as it is enumerated, so a bad
        /// DestinationType throws then.
        /// </summary>
        internal static IEnumerable<Management.Destination> GetEnumarable(IEnumerable<WorkTypeDestination> values)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }

        /// <summary>
        /// Client counterpart, resolving display names through the cache as each element is
        /// reached.
        /// </summary>
        internal static IEnumerable<WorkTypeDestination> GetEnumarable(IEnumerable<Client.Destination> values, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value, userRoleManagerCache);
            }
        }

        #endregion

    }
}
