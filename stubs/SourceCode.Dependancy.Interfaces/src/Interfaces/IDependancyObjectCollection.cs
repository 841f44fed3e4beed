// Stand-in for the dependency service's contract: only the members its callers use.
using System.Collections;

namespace SourceCode.Dependancy.Interfaces
{
    /// <summary>
    /// The dependency objects that a query of the dependency service returns.
    /// </summary>
    public interface IDependancyObjectCollection : IEnumerable
    {
        int Count { get; }
    }
}
