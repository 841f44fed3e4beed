/*
 * Adds one or more user identities to an existing role during package installation. The role name
 * and a pipe-separated identity list are read from the target, each entry becomes a UserItem, and
 * the whole list is handed to the inherited AddRoleItemsToRole in a single call.
 */
using System;
using System.Collections.Generic;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.Authorization
{
    using SourceCode.Install.Logging;

    public class AddIdentityToRole : AuthorizationBase
    {

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("RoleName", true)
            {
                Required = true
            },
            new TargetParameter("IdentityFQN", true)
            {
                Required = true,
                DesiredvalueType = DesiredValueType.User
            }
        };
        public override bool ExecuteTarget(Target target)
        {
            string roleName = target.GetValue(TargetParameters["RoleName"], true);
            string identity = target.GetValue(TargetParameters["IdentityFQN"], true);
  
            List<SourceCode.Security.UserRoleManager.Management.RoleItem> users = new List<SourceCode.Security.UserRoleManager.Management.RoleItem>();
            // Splitting "a|b" gives two members, and an empty segment, such as the one after a
            // trailing pipe, still becomes a UserItem with an empty name.
            foreach (var s in identity.Split('|'))
            {
                users.Add(new SourceCode.Security.UserRoleManager.Management.UserItem(s));
            }

            AddRoleItemsToRole(roleName, users);

            return true;
        }
    }
}
