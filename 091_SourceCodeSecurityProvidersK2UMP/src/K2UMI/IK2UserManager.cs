using System.Collections;

namespace SourceCode.K2UMI
{
    /// <summary>
    /// A user manager: the plug-in that the user manager security provider loads by the assembly
    /// and type named in a label's init data, and that looks users and groups up in its own store.
    /// </summary>
    public interface IK2UserManager
    {
        /// <summary>
        /// Takes the decoded init string of the label, such as a connection string.
        /// </summary>
        void Init(string ConnectionString);

        /// <summary>
        /// Checks the user and password of a connection string and gives back the user's name.
        /// </summary>
        string Login(string ConString);

        IK2Groups FindSecurityGroups(string User, string Name, string Description);

        IK2Users FindSecurityUsers(string Group, string Name, string Description, string Email, string Manager);

        /// <summary>
        /// Null when no group has the name.
        /// </summary>
        IK2Group GetGroup(string Name);

        /// <summary>
        /// Null when no user has the name.
        /// </summary>
        IK2User GetUser(string Name);

        /// <summary>
        /// The user names that a destination rule XML resolves to.
        /// </summary>
        ArrayList ResolveQueue(string Data);
    }
}
