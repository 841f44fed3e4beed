using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Serialization
{
	/// <summary>
	/// Compares type handles without boxing them, for dictionaries keyed by type.
	/// </summary>
	public sealed class RuntimeTypeHandleEqualityComparer : IEqualityComparer<RuntimeTypeHandle>
	{
		public static readonly RuntimeTypeHandleEqualityComparer Default = new RuntimeTypeHandleEqualityComparer();

		public bool Equals(RuntimeTypeHandle x, RuntimeTypeHandle y)
		{
			return x.Equals(y);
		}

		public int GetHashCode(RuntimeTypeHandle obj)
		{
			return obj.GetHashCode();
		}
	}
}
