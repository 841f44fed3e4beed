// Stand-in for the dependency service's contract: only the members its callers use.
using System;

namespace SourceCode.Dependancy.Interfaces
{
    /// <summary>
    /// The kind of a dependency object, such as a SmartObject or a service instance.
    /// </summary>
    public interface IDependancyClass
    {
        Guid Id { get; set; }

        string Name { get; }
    }
}
