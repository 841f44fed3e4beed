/*
 * Lets a pair of strings serve as a dictionary or set key under one string rule for both parts.
 * The two ready instances cover culture-aware and ordinal case-insensitive matching, and the
 * private constructor allows no other rule. Under OrdinalIgnoreCase, ("Item", "urn:a") equals
 * ("ITEM", "URN:A").
 */
using System;
using System.Collections.Generic;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Compares pairs of strings, such as a name and a namespace, with one string comparer for
	/// both parts.
	/// </summary>
	public sealed class StringTupleComparer : IEqualityComparer<Tuple<string, string>>
	{
		public static readonly StringTupleComparer CurrentCultureIgnoreCase = new StringTupleComparer(StringComparer.CurrentCultureIgnoreCase);
		public static readonly StringTupleComparer OrdinalIgnoreCase = new StringTupleComparer(StringComparer.OrdinalIgnoreCase);

		private readonly StringComparer _comparer;

		private StringTupleComparer(StringComparer comparer)
		{
			_comparer = comparer;
		}

		public bool Equals(Tuple<string, string> x, Tuple<string, string> y)
		{
			// Two null tuples are equal; a null and a non-null tuple are not.
			if (x == null || y == null)
				return x == null && y == null;
			return _comparer.Equals(x.Item1, y.Item1) && _comparer.Equals(x.Item2, y.Item2);
		}

		public int GetHashCode(Tuple<string, string> obj)
		{
			// A null tuple hashes to zero, and a null part contributes zero to the combination.
			if (obj == null)
				return 0;
			return AdvancedMath.CalculateHashCode(
				obj.Item1 == null ? 0 : _comparer.GetHashCode(obj.Item1),
				obj.Item2 == null ? 0 : _comparer.GetHashCode(obj.Item2));
		}
	}
}
