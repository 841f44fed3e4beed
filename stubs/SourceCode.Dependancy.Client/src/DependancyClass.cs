// Stand-in for the dependency service's client: only the members its callers use.
using System;
using SourceCode.Dependancy.Interfaces;

namespace SourceCode.Dependancy.Client
{
    /// <summary>
    /// The kind of a dependency object, known by its id.
    /// </summary>
    public class DependancyClass : IDependancyClass
    {
        public Guid Id { get; set; }

        public string Name
        {
            get { return string.Empty; }
        }
    }
}
