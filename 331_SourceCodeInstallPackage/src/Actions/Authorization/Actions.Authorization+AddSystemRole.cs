/*
 * Creates a system role under a parent class, with optional members and inheritance settings,
 * during installation. ExecuteTarget reads eight target parameters and falls back to defaults for
 * values that do not parse. It then checks that the parent class is identified by ID or by name,
 * builds the member list from the pipe-separated IdentityFQN value, and forwards everything to the
 * inherited AddSystemRole. It returns true unless a call throws.
 */
using System;
using System.Collections.Generic;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.Authorization
{
    public class AddSystemRole : AuthorizationBase
    {
        /// <summary>
        /// Inherit and Propagate declare true as their default. ParentClassId and ParentClassName
        /// are each optional on their own, but ExecuteTarget requires at least one of them to be
        /// usable.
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
               DesiredvalueType  = DesiredValueType.User
           },
           new TargetParameter("ParentClassId", true)
           {
               DesiredvalueType  = DesiredValueType.Guid,
               Required = false
           },
           new TargetParameter("ParentClassName", true)
           {
               DesiredvalueType  = DesiredValueType.String,
               Required = false
           },
          new TargetParameter("Inherit", true)
          {
              Required = false,
              DefaultValue = true
          },
          new TargetParameter("Propagate", true)
          {
              Required = false,
              DefaultValue = true
          }
         
        };
        public override bool ExecuteTarget(Target target)
        {
            string roleName         = target.GetValue(TargetParameters["RoleName"], true);
            string roleDisplayName  = target.GetValue(TargetParameters["RoleDisplayName"], true);
            string roleDescription  = target.GetValue(TargetParameters["RoleDescription"], true);
            string identity         = target.GetValue(TargetParameters["IdentityFQN"],true);

            Guid parentClassId;
            // A missing or malformed GUID becomes Guid.Empty, which the parent-class check below
            // treats as not given.
            if (!Guid.TryParse(target.GetValue(TargetParameters["ParentClassId"],true), out parentClassId))
                parentClassId = Guid.Empty;

            string parentClassName  = target.GetValue(TargetParameters["ParentClassName"], true);
            

            bool inherit;
            // Any text other than a case-insensitive "true" or "false" leaves inherit at true,
            // matching the declared default; propagate below follows the same rule.
            if (!bool.TryParse(target.GetValue(TargetParameters["Inherit"], true), out inherit))
                inherit = true;

            bool propagate;
            if (!bool.TryParse(target.GetValue(TargetParameters["Propagate"], true), out propagate))
                propagate = true;

            List<SourceCode.Security.UserRoleManager.Management.RoleItem> users = new List<SourceCode.Security.UserRoleManager.Management.RoleItem>();
            // Throws an ArgumentException naming both parameters when the GUID is empty or
            // unparsable and the name is null or empty; either one on its own is enough to pass.
            if (parentClassId.Equals(Guid.Empty) && string.IsNullOrEmpty(parentClassName))
                throw new ArgumentException(Resources.errorParentClassNotSpecified, $"{"ParentClassId"} / {"ParentClassName"}");

            // An empty IdentityFQN is allowed here and creates the role with no members.
            if (!string.IsNullOrEmpty(identity))
            {
                foreach (var s in identity.Split('|'))
                {
                    users.Add(new SourceCode.Security.UserRoleManager.Management.UserItem(s));
                }
            }
            AddSystemRole(roleName, roleDisplayName, roleDescription, users, parentClassId, parentClassName, inherit, propagate);

            return true;
        }
    }
}
