using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Data
{
    /// <summary>
    /// Looks up identities by service-type permission. A user qualifies when they hold any one of
    /// the listed permissions, not all of them.
    /// </summary>
    public interface ISecurityManagementRepository
    {
        /// <summary>
        /// Gets a list of users (and their groups) that have right to any of the provided permissions
        /// </summary>
        /// <param name="requiredPermissions">A dictionary where key is the service type name & value an array of permission to verify against</param>
        List<string> GetUsersWithSmartBoxObjectPermissions(IDictionary<string, string[]> requiredPermissions);
    }
}
