/*
 * Creates a role with an optional display name and description and fills it with user members
 * during installation. ExecuteTarget reads the four target parameters and turns the pipe-separated
 * IdentityFQN value into a list of UserItem entries. It passes everything to the inherited AddRole
 * overload in one call and returns true whenever that call does not throw.
 */
using System;
using System.Collections.Generic;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.Authorization
{
    public class AddRole : AuthorizationBase
    {
        /// <summary>
        /// RoleName and IdentityFQN are required, while the display name and description may be
        /// left unset.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
           new TargetParameter("RoleName", true)
            {
                Required = true
            },
           new TargetParameter("RoleDisplayName", true)
            {
                Required = false
            },
           new TargetParameter("RoleDescription", true)
            {
                Required = false
            },
            new TargetParameter("IdentityFQN", true)
            {
                Required = true,
                DesiredvalueType = DesiredValueType.User
            }
        };
        public override bool ExecuteTarget(Target target)
        {
            string roleName         = target.GetValue(TargetParameters["RoleName"], true);
            string roleDisplayName  = target.GetValue(TargetParameters["RoleDisplayName"], true);
            string roleDescription  = target.GetValue(TargetParameters["RoleDescription"], true);
            string identity         = target.GetValue(TargetParameters["IdentityFQN"], true);

            List<SourceCode.Security.UserRoleManager.Management.RoleItem> users = new List<SourceCode.Security.UserRoleManager.Management.RoleItem>();
            // Identity is split with no empty check here, so IdentityFQN must produce a value;
            // "a|b" yields two UserItem members.
            foreach (var s in identity.Split('|'))
            {
                users.Add(new SourceCode.Security.UserRoleManager.Management.UserItem(s));
            }

            AddRole(roleName, roleDisplayName, roleDescription, users);

            return true;
        }
    }
}
