/*
 * Defines equality for dependency objects as matching Id, case-insensitive Name and matching
 * Version. The hash comes from Id alone, so equal objects always hash alike.
 */
using System;
using System.Collections.Generic;

using SourceCode.Dependancy.Interfaces;

namespace SourceCode.SmartObjects.Runtime
{
    internal class SmartObjectDependancyObjectComparer : IEqualityComparer<IDependancyObject>
    {
        public bool Equals(IDependancyObject x, IDependancyObject y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            return x.Id == y.Id
                && String.Equals(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase)
                && x.Version == y.Version;
        }

        public int GetHashCode(IDependancyObject obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            //Get hash code for the ID field.
            var hashProductId = EqualityComparer<string>.Default.GetHashCode(obj.Id);
            // Hashing only Id keeps equal objects on one hash despite the case-insensitive Name
            // match. A null Id hashes to 0 here, which gives 527.
            return 17 * 31 + hashProductId;
        }
    }
}
