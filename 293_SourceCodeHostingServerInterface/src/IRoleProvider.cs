using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Role interface.
    /// </summary>
    public interface IRoleProvider
    {
        /// <summary>
        /// Takes a label and an init string, the same shape as IAuthenticationProvider.Init.
        /// </summary>
        void Init(string label, string roleInit);
        string Login(string connectionString);
        /// <summary>
        /// Each lookup has an overload with extraData and one without.
        /// </summary>
        IUser GetUser(string name, string extraData);
        IUser GetUser(string name);
        IGroup GetGroup(string name, string extraData);
        IGroup GetGroup(string name);
        IUserCollection FindUsers(string groupName, IDictionary<string, object> properties, string extraData);
        IUserCollection FindUsers(string groupName, IDictionary<string, object> properties);
        IGroupCollection FindGroups(string userName, IDictionary<string, object> properties, string extraData);
        IGroupCollection FindGroups(string userName, IDictionary<string, object> properties);
        /// <summary>
        /// Returns an untyped ArrayList built from the data string.
        /// </summary>
        ArrayList ResolveQueue(string data);

        /// <summary>
        /// Gets the schema group properties.
        /// </summary>
        Dictionary<string, string> QueryGroupProperties();

        /// <summary>
        /// Queries the user properties.
        /// </summary>
        Dictionary<string, string> QueryUserProperties();

        /// <summary>
        /// Formats the name of the item.
        /// </summary>
        /// <param name="name">The name.</param>
        string FormatItemName(string name);
    }
}
