/*
 * A group with its name, id, a property bag keyed by name, its member users and an IsValid flag.
 */
using System.Collections.Generic;

namespace SourceCode.Client.Identities
{
    public interface IGroup
    {
        string GroupName { get; }

        string GroupId { get; }

        IDictionary<string, object> Properties { get; }

        IEnumerable<IUser> Users { get; }

        bool IsValid { get; }
    }
}
