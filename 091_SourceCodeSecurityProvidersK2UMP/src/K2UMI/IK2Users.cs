using System.Collections;

namespace SourceCode.K2UMI
{
    /// <summary>
    /// The users a search found, each an IK2User.
    /// </summary>
    public interface IK2Users : IEnumerable
    {
    }
}
