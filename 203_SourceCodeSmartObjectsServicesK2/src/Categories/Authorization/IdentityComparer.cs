/*
 * Lets hash-based collections treat two identities as the same when both Name and IdentityType
 * match.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
    public class IdentityComparer : IEqualityComparer<Identity>
    {
        public bool Equals(Identity i1, Identity i2)
        {
            return ((i1.Name == i2.Name) && (i1.IdentityType == i2.IdentityType));
        }

        public int GetHashCode(Identity identity)
        {
            // Hashing only the Name stays consistent with Equals, because equal identities always
            // share a name.
            return identity.Name.GetHashCode();
        }
    }
}
