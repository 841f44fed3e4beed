/*
 * Treats two associated smart objects as equal when their SmartObjectGuid values match and ignores
 * every other field, so hashed collections collapse entries for the same object.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
    internal class AssociatedSmartObjectComparer : IEqualityComparer<AssociatedSmartObject>
    {
        public bool Equals(AssociatedSmartObject x, AssociatedSmartObject y)
        {
            if (x.SmartObjectGuid.Equals(y.SmartObjectGuid))
                return true;
            return false;
        }

        public int GetHashCode(AssociatedSmartObject obj)
        {
            return obj.SmartObjectGuid.GetHashCode();
        }
    }
}
