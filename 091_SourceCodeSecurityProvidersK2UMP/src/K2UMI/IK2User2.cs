using System.Collections.Generic;

namespace SourceCode.K2UMI
{
    /// <summary>
    /// A user with the properties its user manager read, by property name.
    /// </summary>
    public interface IK2User2 : IK2User
    {
        IDictionary<string, object> Properties { get; }
    }
}
