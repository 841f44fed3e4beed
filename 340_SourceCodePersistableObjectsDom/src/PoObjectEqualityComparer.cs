/*
 * Groups PoObject instances by their ObjectType alone, ignoring name, Guid and children. Two nulls
 * compare equal, and a null object or a null type hashes to -1.
 */
using System.Collections.Generic;

namespace SourceCode.PersistableObjects.Dom
{
	public static class PoObjectEqualityComparer
	{
		public static readonly IEqualityComparer<PoObject> ByObjectType = new TypeComparer();

		private class TypeComparer : IEqualityComparer<PoObject>
		{
			public bool Equals(PoObject x, PoObject y)
			{
				if(x==null && y == null)
				{
					return true;
				}
				if(x==null || y == null)
				{
					return false;
				}

				return x.ObjectType == y.ObjectType;
			}

			public int GetHashCode(PoObject obj)
			{
				if(obj == null)
				{
					return -1;
				}
				if(obj.ObjectType == null)
				{
					return -1;
				}
				return obj.ObjectType.GetHashCode();
			}
		}
	}
}
