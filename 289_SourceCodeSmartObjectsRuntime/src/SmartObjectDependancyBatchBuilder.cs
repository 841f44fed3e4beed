/*
 * Collects the distinct parents of each child dependency object, with both children and parents
 * compared by SmartObjectDependancyObjectComparer. Callers add child-parent pairs one at a time
 * and read DependancyBatches, which copies the map into arrays on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Dependancy.Interfaces;

namespace SourceCode.SmartObjects.Runtime
{
    internal class SmartObjectDependancyBatchBuilder
    {
        private readonly Dictionary<IDependancyObject, HashSet<IDependancyObject>> _dependencyBatches = new Dictionary<IDependancyObject, HashSet<IDependancyObject>>(new SmartObjectDependancyObjectComparer());

        public Dictionary<IDependancyObject, IDependancyObject[]> DependancyBatches
        {
            get
            {
                // The copy is a new dictionary that uses default key equality rather than the
                // custom comparer. Later Add calls do not change a copy already taken.
                return _dependencyBatches.ToDictionary(i => i.Key, i => i.Value.ToArray());
            }
        }

        public void Add(IDependancyObject child, IDependancyObject parent)
        {
            if (child == null) throw new ArgumentNullException("child");
            if (parent == null) throw new ArgumentNullException("parent");

            HashSet<IDependancyObject> parents;
            if (_dependencyBatches.ContainsKey(child))
            {
                parents = _dependencyBatches[child];
            }
            else
            {
                parents = new HashSet<IDependancyObject>(new SmartObjectDependancyObjectComparer());
                _dependencyBatches[child] = parents;
            }

            // A parent equal to one already recorded for this child is ignored.
            parents.Add(parent);
        }
    }
}
