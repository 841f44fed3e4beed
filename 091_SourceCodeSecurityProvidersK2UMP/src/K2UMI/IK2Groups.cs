using System.Collections;

namespace SourceCode.K2UMI
{
    /// <summary>
    /// The groups a search found, each an IK2Group.
    /// </summary>
    public interface IK2Groups : IEnumerable
    {
    }
}
