using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime
{
    /// <summary>
    /// Used as an IEqualityComparer State HashSet for ICachedIdentity items.
    /// </summary>
    public sealed class IdentityEqualityComparer : IEqualityComparer<ICachedIdentity>
    {
        /// <summary>
        /// Gets an instance of this comparer.
        /// </summary>
        public static IdentityEqualityComparer Default => _default;

        #region IEqualityComparer

        /// <summary>Determines whether two ICachedIdentity items are equal.</summary>
        /// <returns>[True]: The identities are equal. [False]: The identities are not equal.</returns>
        public bool Equals(ICachedIdentity x, ICachedIdentity y)
        {
            // Identities match on the FQN ignoring case plus the type, so the same name as a user
            // and as a group stays two entries. The hash code below lower-cases the FQN to stay
            // consistent with this.
            if (string.Compare(x.FullyQualifiedName.FQN, y.FullyQualifiedName.FQN, StringComparison.OrdinalIgnoreCase) == 0 && x.Type == y.Type)
                return true;
            return false;
        }

        /// <summary>
        /// Serves as a hash function for a particular ICachedIdentity(particularly) type or item, for use in hashing algorithms and data structures such as a hash table.
        /// </summary>
        /// <param name="item">The ICachedIdentity for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified ICachedIdentity, or 0 if item is NULL.</returns>
        public int GetHashCode(ICachedIdentity item)
        {
            // A null item hashes to 0, but Equals above dereferences both arguments without a null
            // check.
            if (item != null)
                return AdvancedMath.CalculateHashCode(item.Type, item.FullyQualifiedName.FQN.ToLower());
            return 0;
        }

        #endregion

        // Singleton Instance

        private static readonly IdentityEqualityComparer _default = new IdentityEqualityComparer();
    }
}
