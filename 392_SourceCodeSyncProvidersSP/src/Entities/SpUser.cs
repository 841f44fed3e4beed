using System.Collections.Generic;

namespace SourceCode.Sync.Providers.SP.Entities
{
    /// <summary>
    /// Either constructor or the parser can build a user. A parsed user has no Groups, so Groups
    /// may be null.
    /// </summary>
    internal sealed class SpUser : ISpIdentity
    {
        internal int Id { get; set; }
        internal string LoginName { get; set; }
        internal string Title { get; set; }
        internal string Email { get; set; }
        internal DirectoryIdentityType DirectoryIdentityType { get; set; }
        internal IEnumerable<SpGroup> Groups { get; set; }

        /// <summary>
        /// Default C'Tor
        /// </summary>
        internal SpUser()
        {
        }

        /// <summary>
        /// Initializes an SPUser object.
        /// This is the minimum configuration needed for a user.
        /// </summary>
        /// <param name="id">Id of the user.</param>
        /// <param name="loginName">Login Name of the user.</param>
        /// <param name="title">Title of the user.</param>
        /// <param name="email">Email of the user.</param>
        /// <param name="directoryIdentityType">If the user is an ADDomain user.</param>
        internal SpUser(int id, string loginName, string title, string email, DirectoryIdentityType directoryIdentityType)
        {
            // Groups stays null with this constructor. The six-argument form sets it, and
            // conversion from the client API passes an empty list rather than null.
            this.Id = id;
            this.LoginName = loginName;
            this.Title = title;
            this.Email = email;
            this.DirectoryIdentityType = directoryIdentityType;
        }

        /// <summary>
        /// Initializes an SPUser object.
        /// Groups in which this user is a member is also initailized. This can be provided as null too.
        /// </summary>
        /// <param name="id">Id of the user.</param>
        /// <param name="loginName">Login Name of the user.</param>
        /// <param name="title">Title of the user.</param>
        /// <param name="email">Email of the user.</param>
        /// <param name="directoryIdentityType">If the user is an ADDomain user.</param>
        /// <param name="groups">Groups which this user belongs to.</param>
        internal SpUser(
            int id,
            string loginName,
            string title,
            string email,
            DirectoryIdentityType directoryIdentityType,
            IEnumerable<SpGroup> groups)
        {
            this.Id = id;
            this.LoginName = loginName;
            this.Title = title;
            this.Email = email;
            this.Groups = groups;
            this.DirectoryIdentityType = directoryIdentityType;
        }
    }
}
