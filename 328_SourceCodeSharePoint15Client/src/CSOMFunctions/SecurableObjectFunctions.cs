#pragma warning disable 1591

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client.Properties;

    using Group = Microsoft.SharePoint.Client.Group;
    using User = Microsoft.SharePoint.Client.User;

    #endregion

    /// <summary>
    /// This is the dynamic add-in part for the Roles methods.
    /// Contains methods to update or delete users and roles assignement on a SecurableObject
    /// </summary>
    /// <remarks>
    /// Class for handling the various logic in regards to Microsoft SharePoint op call requests on a SecurableObject object
    /// </remarks>
    public class SecurableObjectFunctions
    {
        #region Functions

        /// <summary>
        /// Updates the permissions/roles assignement on the SecurableObject object.
        /// </summary>
        /// <param name="clientExecutionPlanContext">
        /// An instance that encapsulates information regarding the object making use of
        /// the dynamic behavior plan, such as for example a service type instance.
        /// </param>
        /// <param name="isRemoveOperation">
        /// <para>
        /// If <see langword="true"/> the execution plan is for remove .
        /// </para>
        /// <para>
        /// If <see langword="false"/> the execution plan is for update .
        /// </para>
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// The execution plan context is not terminal.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// The securable object is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>
        /// The users or groups are <see langword="null"/> or empty.
        /// </para>
        /// <para>
        /// -or-
        /// </para>
        /// <para>
        /// The permissions are <see langword="null"/> or empty.
        /// </para>
        /// </exception>
        internal static void UpdateSecurableObjectRoleAssignments(
            IClientExecutionPlanContext clientExecutionPlanContext,
            bool isRemoveOperation)
        {
            // Only a terminal plan step may send changes to the server. Non-terminal steps are
            // rejected before any query runs.
            if (!clientExecutionPlanContext.IsTerminal)
            {
                throw new InvalidOperationException(
                    string.Format(Resources.error_CommandTerminalOperationError, "RemoveGroupOrUserPermission"));
            }

            dynamic dynamicPlanData = clientExecutionPlanContext.PlanData;
            dynamic securableObject = dynamicPlanData.SecurableObject;
            if (securableObject == null)
            {
                throw new ArgumentNullException("securableObject");
            }

            // An empty name list is rejected. Otherwise inheritance could be broken while nothing
            // is granted or removed.
            List<string> userOrGroup = dynamicPlanData.UsersOrGroups;
            if (userOrGroup == null || !userOrGroup.Any())
            {
                throw new ArgumentException("userOrGroup");
            }

            var groups = new List<Group>();
            var users = new List<User>();

            // Make sure the inheritance state of the securable object is available
            if (!securableObject.IsPropertyAvailable("HasUniqueRoleAssignments"))
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            var groupNamesFound = new List<string>();
            foreach (string obj in userOrGroup)
            {
                // Each name is first tried as a site group, and every lookup runs its own query. A
                // failing query means no such group, so the name falls through to the user pass.
                // Any other server error is swallowed the same way.
                Group group = clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.GetByName(obj);
                try
                {
                    clientExecutionPlanContext.Context.ClientContext.Load(
                        group,
                        spGroup => spGroup.Id,
                        spGroup => spGroup.Title);
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                    groupNamesFound.Add(obj);
                    groups.Add(group);
                }
                catch
                { ;
                }
            }

            // Names that failed the group lookup are treated as logins. EnsureUser adds the
            // account to the site if it is not there yet, and only the Id is loaded, because
            // matching on removal compares member Ids.
            foreach (var userName in userOrGroup.Except(groupNamesFound))
            {
                User userOrGroupUser = clientExecutionPlanContext.Context.ClientContext.Web.EnsureUser(userName);
                clientExecutionPlanContext.Context.ClientContext.Load(
                    userOrGroupUser,
                    ensured => ensured.Id);
                users.Add(userOrGroupUser);
            }

            // HasUniqueRoleAssignments must be loaded by this point; the earlier ExecuteQuery
            // exists to make it available. Inheritance is broken with the parent's assignments
            // copied (true) and child scopes left alone (false). Without copying, the object would
            // lose every permission it inherited, not just the ones this method changes.
            if (!securableObject.HasUniqueRoleAssignments)
            {
                // Here Break Role inheritance of the components i.e. Web, List and Items
                if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("IsRootPortal"))
                {
                    // A root portal has no parent to inherit from, so inheritance is broken only
                    // when the plan says the object is not the root. When the flag is absent, the
                    // object is treated as non-root.
                    if (!dynamicPlanData.IsRootPortal)
                    {
                        securableObject.BreakRoleInheritance(true, false);
                    }
                }
                else
                {
                    securableObject.BreakRoleInheritance(true, false);
                }
            }

            // Remove users from group
            if (isRemoveOperation)
            {
                // Get a reference to the group role assignments
                foreach (var group in groups)
                {
                    securableObject.RoleAssignments.Groups.Remove(group);
                }

                // This executes the group removals and the pending user loads together. User Ids
                // are only valid after this query, and the match below depends on them.
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                // Get the list of role assignments to delete for the users.
                var assignmentsToRemove = new List<RoleAssignment>();
                foreach (var user in users)
                {
                    // RoleAssignments and each Member.Id are read here without an explicit Load,
                    // so this loop assumes they were already retrieved. Matching on Id means a
                    // name listed twice collects the same assignment twice.
                    foreach (var assignment in securableObject.RoleAssignments)
                    {
                        if (assignment.Member.Id == user.Id)
                        {
                            assignmentsToRemove.Add(assignment);
                        }
                    }
                }

                // Delete users that were listed in the permissions
                foreach (var assignmentToDelete in assignmentsToRemove)
                {
                    assignmentToDelete.DeleteObject();
                }

                // Run all the prepared commands in the query!
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                return;
            }

            // Permissions are only required for a grant. A remove returns before this point and
            // never reads them.
            List<string> permissions = dynamicPlanData.Permissions;
            if (permissions == null || !permissions.Any())
            {
                throw new ArgumentException("permissions");
            }

            var roleBindings = new RoleDefinitionBindingCollection(clientExecutionPlanContext.Context.ClientContext);
            foreach (var permission in permissions)
            {
                // Role definitions are looked up by the lower-cased name. For example,
                // "Contribute" is requested as "contribute".
                roleBindings.Add(
                    clientExecutionPlanContext.Context.ClientContext.Web.RoleDefinitions.GetByName(
                        permission.ToLowerInvariant()));
            }

            // Add the role definition and roles assignment to the specified group or user to preserve existing ones
            foreach (var group in groups)
            {
                securableObject.RoleAssignments.Add(group, roleBindings);
            }

            foreach (var user in users)
            {
                securableObject.RoleAssignments.Add(user, roleBindings);
            }

            // Run all the prepared commands in the query!
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
        }

        #endregion
    }
}
#pragma warning restore 1591
