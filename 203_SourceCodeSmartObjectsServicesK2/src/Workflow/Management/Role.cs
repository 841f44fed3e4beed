/*
 * Converts roles between the library's role type, this plain Role class and the user role
 * manager's UserRole, and builds a library Roles collection from a sequence. Conversions to and
 * from the library type copy ID, Dynamic, Interval, Name and Root but set Data to an empty string
 * instead of copying it.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using System.Collections.Generic;
    using STW = SourceCode.Workflow.Management;
    using SRM = SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Management;

    public class Role
    {
        #region Properties
        public string Data { get; set; }
        public bool Dynamic { get; set; }
        public int ID { get; set; }
        public int Interval { get; set; }
        public string Name { get; set; }
        public string Root { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Only Name, Interval and Dynamic (from IsDynamic) are filled; ID stays 0, and Data and
        /// Root stay null. Results are produced lazily as the caller enumerates.
        /// </summary>
        internal static IEnumerable<Role> Convert(SRM.UserRole[] userRoles)
        {
            foreach (var userRole in userRoles)
            {
                var role = new Role
                {
                    Name = userRole.Name,
                    Interval = userRole.Interval,
                    Dynamic = userRole.IsDynamic
                };

                yield return role;
            }
        }

        internal static STW.Role Convert(Role value) =>
            new STW.Role
            {
                Data = "",
                ID = value.ID,
                Dynamic = value.Dynamic,
                Interval = value.Interval,
                Name = value.Name,
                Root = value.Root
            };

        internal static Role Convert(STW.Role value) =>
            new Role
            {
                Data = "",
                ID = value.ID,
                Dynamic = value.Dynamic,
                Interval = value.Interval,
                Name = value.Name,
                Root = value.Root
            };

        internal static IEnumerable<Role> GetEnumerable(IEnumerable<STW.Role> values)
        {
            foreach (var c in values.EmptyIfNull()) { yield return Convert(c); }
        }

        /// <summary>
        /// Converts eagerly, unlike the other sequence methods: every role is built and added to a
        /// new Roles collection, in source order, before it returns.
        /// </summary>
        internal static STW.Roles Convert(IEnumerable<Role> values)
        {
            var roles = new STW.Roles();
            foreach (var v in values.EmptyIfNull())
            {
                roles.Add(Convert(v));
            }

            return roles;
        }
        #endregion
    }
}
