using System.Collections.Generic;

namespace SourceCode.Serialization
{
	/// <summary>
	/// Compares byte arrays by content, so equal bytes find the same dictionary entry.
	/// </summary>
	internal class ByteArrayEqualityComparer : IEqualityComparer<byte[]>
	{
		public bool Equals(byte[] x, byte[] y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null || x.Length != y.Length)
				return false;
			for (int i = 0; i < x.Length; i++)
			{
				if (x[i] != y[i])
					return false;
			}
			return true;
		}

		public int GetHashCode(byte[] obj)
		{
			unchecked
			{
				int hash = 17;
				foreach (byte b in obj)
					hash = hash * 31 + b;
				return hash;
			}
		}
	}
}
