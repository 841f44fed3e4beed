/*
 * Lets a Permissions collection take a whole sequence of ProcSetPermissions in one call, adding
 * them one at a time.
 */
using System.Collections.Generic;
using Permissions = SourceCode.Workflow.Management.Permissions;
using ProcSetPermissions = SourceCode.Workflow.Management.ProcSetPermissions;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    using System.Collections;

    public static class PermissionsExtensions
    {
        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="permissions">The Permissions.</param>
        /// <param name="values">The values.</param>
        public static void AddRange(this Permissions permissions, IEnumerable<ProcSetPermissions> values)
        {
            // Items are added in enumeration order, after the sequence passes through EmptyIfNull.
            foreach (var procSetPermission in values.EmptyIfNull())
            {
                permissions.Add(procSetPermission);
            }
        }
    }
}
