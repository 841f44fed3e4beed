/*
 * Compares and hashes two-item tuples item by item, so each position can use its own equality
 * rule.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// Compares pairs item by item, each with its own comparer; a null comparer is the default one.
	/// </summary>
	internal sealed class TupleEqualityComparer<T1, T2> : IEqualityComparer<Tuple<T1, T2>>
	{
		private readonly IEqualityComparer<T1> _comparer1;
		private readonly IEqualityComparer<T2> _comparer2;

		public TupleEqualityComparer(IEqualityComparer<T1> comparer1, IEqualityComparer<T2> comparer2)
		{
			_comparer1 = comparer1 ?? EqualityComparer<T1>.Default;
			_comparer2 = comparer2 ?? EqualityComparer<T2>.Default;
		}

		public bool Equals(Tuple<T1, T2> x, Tuple<T1, T2> y)
		{
			// Two null tuples are equal, and a null tuple never equals a non-null one.
			if (x == null || y == null)
				return x == y;
			return _comparer1.Equals(x.Item1, y.Item1) && _comparer2.Equals(x.Item2, y.Item2);
		}

		public int GetHashCode(Tuple<T1, T2> obj)
		{
			if (obj == null)
				return 0;
			// A null item adds 0, and the item hashes are combined by XOR, so item hashes 5 and 3
			// give 6.
			return (obj.Item1 == null ? 0 : _comparer1.GetHashCode(obj.Item1)) ^ (obj.Item2 == null ? 0 : _comparer2.GetHashCode(obj.Item2));
		}
	}
}
