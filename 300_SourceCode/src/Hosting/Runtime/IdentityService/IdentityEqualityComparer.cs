/*
 * Compares cached identities by fully qualified name, ignoring case, and by identity type, with
 * one shared instance in Default.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime.IdentityService
{
    public sealed class IdentityEqualityComparer : IEqualityComparer<ICachedIdentity>
    {
        static IdentityEqualityComparer _default = new IdentityEqualityComparer();

        public static IdentityEqualityComparer Default
        {
            get { return _default; }
        }

        public bool Equals(ICachedIdentity x, ICachedIdentity y)
        {
            if (StringComparer.OrdinalIgnoreCase.Compare(x.FullyQualifiedName?.FQN, y.FullyQualifiedName?.FQN) == 0 && x.Type == y.Type)
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(ICachedIdentity item)
        {
            if (item != null)
            {
                // The name is lowercased before hashing, so names that Equals treats as equal by
                // ignoring case also hash alike; a null item hashes to 0.
                return AdvancedMath.CalculateHashCode(item.Type, item.FullyQualifiedName?.FQN?.ToLower());
            }

            return 0;
        }
    }
}
