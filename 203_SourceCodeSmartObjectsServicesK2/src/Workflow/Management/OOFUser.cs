/*
 * Converts between this flat out-of-office user and the management OOF User, and builds entries
 * from user-role-manager user groups. The bool Status stands for the OOF state: true maps to OOF
 * and false to Available, in both the management and the client status enums. Which Convert
 * overload runs depends only on the static type of the argument. None of the converters here set
 * DisplayName or Label.
 */
using System.Collections.Generic;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.OOF;
using User = SourceCode.Workflow.Management.OOF.User;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    public class OOFUser
    {
        public string FQN { get; set; }
        public int ID { get; set; }
        public bool Status { get; set; }
        public string DisplayName { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// Every management status other than OOF becomes false, so the source's exact non-OOF
        /// status is lost on a round trip.
        /// </summary>
        static OOFUser Convert(User oofUser)
        {
            return new OOFUser()
            {
                FQN = oofUser.FQN,
                ID = oofUser.ID,
                Status = oofUser.Status == SourceCode.Workflow.Management.UserStatuses.OOF
            };
        }

        /// <summary>
        /// The reverse mapping writes either OOF or Available through GetManagementUserStatuses.
        /// </summary>
        internal static User Convert(OOFUser oofUser)
        {
            return new User()
            {
                FQN = oofUser.FQN,
                ID = oofUser.ID,
                Status = oofUser.GetManagementUserStatuses()
            };
        }

        /// <summary>
        /// Deferred. Each group gets the same oofStatus. A null array throws only when enumeration
        /// begins.
        /// </summary>
        internal static IEnumerable<OOFUser> Convert(Security.UserRoleManager.Client.UserGroup[] UserGroups, bool oofStatus
        )
        {
            foreach (var userGroup in UserGroups)
            {
                var oofUser = Convert(userGroup, oofStatus);
                yield return oofUser;
            }
        }

        /// <summary>
        /// Only FQN and Status are set, so ID stays 0.
        /// </summary>
        internal static OOFUser Convert(Security.UserRoleManager.Client.UserGroup userGroup, bool oofStatus)
        {
            return new OOFUser()
            {
                Status = oofStatus,
                FQN = userGroup.FQN
            };
        }

        /// <summary>
        /// Example: Status true gives client OOF. Status false gives Available.
        /// </summary>
        internal SourceCode.Workflow.Client.UserStatuses GetClientUserStatuses()
        {
            return Status ? SourceCode.Workflow.Client.UserStatuses.OOF : SourceCode.Workflow.Client.UserStatuses.Available;
        }

        /// <summary>
        /// Lazily maps management users to this type, one Convert call per element.
        /// </summary>
        internal static IEnumerable<OOFUser> GetEnumarable(IEnumerable<User> users)
        {
            foreach (var user in users)
            {
                yield return Convert(user);
            }
        }

        /// <summary>
        /// Lazily maps back to management users. A null sequence throws once enumeration starts.
        /// </summary>
        internal static IEnumerable<User> GetEnumarable(IEnumerable<OOFUser> users)
        {
            foreach (var user in users)
            {
                yield return Convert(user);
            }
        }

        internal SourceCode.Workflow.Management.UserStatuses GetManagementUserStatuses()
        {
            return Status ? SourceCode.Workflow.Management.UserStatuses.OOF : SourceCode.Workflow.Management.UserStatuses.Available;
        }
    }
}
