// Stand-in for the dependency service's contract: only the members its callers use.
using System.Collections.Generic;

namespace SourceCode.Dependancy.Interfaces
{
    /// <summary>
    /// Records that objects depend on other objects, and answers which objects depend on one.
    /// </summary>
    public interface IDependancyService
    {
        /// <summary>
        /// A new, empty dependency object for the caller to fill in.
        /// </summary>
        IDependancyObject GetDependancyObjectInstance();

        /// <summary>
        /// Records that the child depends on the parent.
        /// </summary>
        void CreateDependancy(IDependancyObject parent, IDependancyObject child);

        /// <summary>
        /// Records, for each object, that it depends on each object of its array.
        /// </summary>
        void CreateDependancy(Dictionary<IDependancyObject, IDependancyObject[]> dependancies);

        /// <summary>
        /// The objects that depend on the object.
        /// </summary>
        IDependancyObjectCollection GetDependants(IDependancyObject parent);

        /// <summary>
        /// Removes the dependencies of the object.
        /// </summary>
        void RemoveDependancy(IDependancyObject child);
    }
}
