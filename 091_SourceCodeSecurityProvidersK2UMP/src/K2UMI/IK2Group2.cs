using System.Collections.Generic;

namespace SourceCode.K2UMI
{
    /// <summary>
    /// A group with the properties its user manager read, by property name.
    /// </summary>
    public interface IK2Group2 : IK2Group
    {
        IDictionary<string, object> Properties { get; }
    }
}
