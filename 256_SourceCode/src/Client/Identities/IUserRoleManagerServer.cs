/*
 * Gives server-side access to users and groups, scoped by label: it fetches and searches users and
 * groups, resolves queues, and lists the labels along with the default one.
 */
using System.Collections.Generic;

namespace SourceCode.Client.Identities
{
    public interface IUserRoleManagerServer
    {
        IGroup GetGroup(string fqn, string extraData);
        IUser GetUser(string fqn, string extraData);
        IEnumerable<IGroup> FindGroups(string username, IDictionary<string, object> searchProperties, string label);
        IEnumerable<IUser> FindUsers(string groupName, IDictionary<string, object> searchProperties, string label);
        IGroup ResolveQueue(string roleName);
        string GetDefaultLabelName();
        /// <summary>
        /// The basic authentication filter passes the user part of the credentials and the chosen
        /// label here, then splits the result at the first backslash into a domain and a user.
        /// </summary>
        string FormatItemName(string item, string label);
        string[] GetLabels();
        Dictionary<string, string> QueryUserProperties(string labelName);
    }
}
