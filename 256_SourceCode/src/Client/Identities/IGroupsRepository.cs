/*
 * Looks up a single IGroup by the fqn string it is given.
 */
namespace SourceCode.Client.Identities
{
    public interface IGroupsRepository
    {
        IGroup GetGroup(string fqn);
    }
}
