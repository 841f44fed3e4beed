/*
 * Pairs each user or group from a user role manager lookup with a zone name. Each UserGroup
 * produces one AvailabilityZoneUser whose UserName is the group's FQN.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client;
    using System.Collections.Generic;

    public class AvailabilityZoneUser
    {
        #region Properties
        public string UserName { get; set; }
        public string ZoneName { get; set; }
        #endregion Properties

        /// <summary>
        /// Converts lazily and keeps the input order. The same ZoneName is stamped on every item.
        /// </summary>
        internal static IEnumerable<AvailabilityZoneUser> Convert(UserGroup[] UserGroups, string ZoneName)
        {
            foreach (UserGroup userGroup in UserGroups)
            {
                AvailabilityZoneUser converted = AvailabilityZoneUser.Convert(userGroup, ZoneName);
                yield return converted;
            }
        }

        internal static AvailabilityZoneUser Convert(UserGroup userGroup, string ZoneName)
        {
            return new AvailabilityZoneUser
            {
                UserName = userGroup.FQN,
                ZoneName = ZoneName
            };
        }
    }
}
