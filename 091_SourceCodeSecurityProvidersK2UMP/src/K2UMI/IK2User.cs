using System.Collections;

namespace SourceCode.K2UMI
{
    /// <summary>
    /// A user of a user manager.
    /// </summary>
    public interface IK2User
    {
        string Name { get; set; }

        string Description { get; set; }

        string Email { get; set; }

        string Manager { get; set; }

        /// <summary>
        /// The names of the users this user manages.
        /// </summary>
        ArrayList ManagedUsers { get; }
    }
}
