using System;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// Holds no state; compares byte-array field values.
	/// </summary>
	public class K2Bytes
	{
		public K2Bytes()
		{
		}

		/// <summary>
		/// Orders byte arrays byte by byte, a shorter prefix first; null comes before any array.
		/// </summary>
		public static int Compare(byte[] a, byte[] b)
		{
			if (a == null || b == null)
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			int length = Math.Min(a.Length, b.Length);
			for (int i = 0; i < length; i++)
			{
				if (a[i] != b[i])
					return a[i].CompareTo(b[i]);
			}
			return a.Length.CompareTo(b.Length);
		}
	}
}
