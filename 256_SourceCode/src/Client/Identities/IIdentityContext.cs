/*
 * Entry point to identity data; its Users set supports LINQ queries and ordering and can also
 * format usernames.
 */
namespace SourceCode.Client.Identities
{
    public interface IIdentityContext
    {
        /// <summary>
        /// The collection of known users.
        /// </summary>
        /// <remarks>
        /// Only returns users who have pushed in your local CALRELIO Store label.
        /// </remarks>
        IUserSet Users { get; }
    }
}
