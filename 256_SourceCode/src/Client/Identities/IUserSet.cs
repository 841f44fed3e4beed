/*
 * A LINQ-queryable, orderable set of users that can also format usernames.
 */
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.Client.Identities
{
    public interface IUserSet : IOrderedQueryable<IUser>
    {
        string FormatUsername(string username);
    }
}
