/*
 * Contract for a hostable group provider: it is initialised with data, a role provider context and
 * a name, then asked for a group, a group's members or containers, or the groups matching a user
 * name or a property set.
 */
using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Group provider interface.
    /// </summary>
    public interface IGroupProvider : IHostableType
    {
        void Init(string initializationData, IRoleProvider roleProviderContext, string name);
        IGroup GetGroup(string groupName);
        IDictionary<string, IdentityType> GetGroupMembers(string groupName);
        IDictionary<string, IdentityType> GetGroupContainers(string groupName);
        IGroupCollection GetGroups(string userName);
        IGroupCollection GetGroups(IDictionary<string, object> properties);

        /// <summary>
        /// Gets the schema group properties.
        /// </summary>
        /// <returns></returns>
        IDictionary<string, object> QueryGroupProperties();
    }
}
