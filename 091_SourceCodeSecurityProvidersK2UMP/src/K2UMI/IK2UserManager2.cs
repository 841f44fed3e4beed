using System.Collections.Generic;

namespace SourceCode.K2UMI
{
    /// <summary>
    /// A user manager that searches on a property bag and gives its users and groups as
    /// IK2User2 and IK2Group2, with their properties.
    /// </summary>
    public interface IK2UserManager2 : IK2UserManager
    {
        IK2Groups FindSecurityGroups(string User, IDictionary<string, object> properties);

        IK2Users FindSecurityUsers(string Group, IDictionary<string, object> properties);

        /// <summary>
        /// The name as this user manager writes it.
        /// </summary>
        string FormatItemName(string name);
    }
}
