/*
 * A user record with username, fqn, email, manager, display name and a dictionary of extended
 * properties.
 */
namespace SourceCode.Client.Identities
{
    public interface IUser
    {
        string Username { get; }

        string Fqn { get; }

        string Email { get; }

        string Manager { get; }

        string DisplayName { get; }

        IExtendedPropertyDictionary ExtendedProperties { get; }
    }
}
