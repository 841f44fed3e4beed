/*
 * Provides value-type composite keys of two or three comparable parts. They order
 * lexicographically, part by part, and can serve as dictionary keys. Comparison, equality and
 * hashing all look at every part, using the default comparer of each part's type.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Authoring
{
	internal struct Key<T1, T2> : IComparable<Key<T1, T2>> where T1 : IComparable<T1> where T2 : IComparable<T2>
	{
		/// <summary>
		/// These are cached per closed generic type; Comparer&lt;T&gt;.Default uses the type's
		/// IComparable&lt;T&gt; and orders null before any non-null value.
		/// </summary>
		private static Comparer<T1> PrimaryComparer = Comparer<T1>.Default;
		private static Comparer<T2> SecondaryComparer = Comparer<T2>.Default;

		/// <summary>
		/// These are public mutable fields, so changing one after the key is stored in a hash table
		/// changes its hash, and the entry can no longer be found.
		/// </summary>
		public T1 Primary;
		public T2 Secondary;

		public Key(T1 primary, T2 secondary)
		{
			this.Primary = primary;
			this.Secondary = secondary;
		}

		public int CompareTo(Key<T1, T2> other)
		{
			return Key<T1, T2>.Compare(this, other);
		}

		/// <summary>
		/// The first part that differs decides: (1,"b") against (1,"a") ties on Primary, so the
		/// positive Secondary comparison is returned.
		/// </summary>
		public static int Compare(Key<T1, T2> x, Key<T1, T2> y)
		{
			int comparison = Key<T1, T2>.PrimaryComparer.Compare(x.Primary, y.Primary);
			if (comparison != 0)
				return comparison;

			return Key<T1, T2>.SecondaryComparer.Compare(x.Secondary, y.Secondary);
		}

		public override bool Equals(object obj)
		{
			return obj is Key<T1, T2> && this.Equals((Key<T1, T2>)obj);
		}

		public bool Equals(Key<T1, T2> other)
		{
			// Equality is defined through the same comparers, so it agrees with Compare returning
			// zero.
			return Key<T1, T2>.PrimaryComparer.Compare(this.Primary, other.Primary) == 0 && Key<T1, T2>.SecondaryComparer.Compare(this.Secondary, other.Secondary) == 0;
		}

		public override int GetHashCode()
		{
			// Null parts hash as 0, and arithmetic wraps in the default unchecked context; for
			// example, hashes 1 and 0 give (1 ^ 0) - (0 ^ (~1 << 10)) = 1 - (-2048) = 2049.
			var primaryHash = (this.Primary == null) ? 0 : this.Primary.GetHashCode();
			var secondaryHash = (this.Secondary == null) ? 0 : this.Secondary.GetHashCode();

			return (primaryHash ^ (secondaryHash << 22)) - (secondaryHash ^ ~primaryHash << 10);
		}

		public override string ToString()
		{
			// Parts are joined with a comma, and a null part prints as (null), so (5, null) prints
			// "5,(null)".
			return (this.Primary == null ? "(null)" : this.Primary.ToString()) + "," + (this.Secondary == null ? "(null)" : this.Secondary.ToString());
		}
	}

	internal struct Key<T1, T2, T3> : IComparable<Key<T1, T2, T3>> where T1 : IComparable<T1> where T2 : IComparable<T2> where T3 : IComparable<T3>
	{
		private static Comparer<T1> PrimaryComparer = Comparer<T1>.Default;
		private static Comparer<T2> SecondaryComparer = Comparer<T2>.Default;
		private static Comparer<T3> TertiaryComparer = Comparer<T3>.Default;

		public T1 Primary;
		public T2 Secondary;
		public T3 Tertiary;

		public Key(T1 primary, T2 secondary, T3 tertiary)
		{
			this.Primary = primary;
			this.Secondary = secondary;
			this.Tertiary = tertiary;
		}

		public int CompareTo(Key<T1, T2, T3> other)
		{
			return Key<T1, T2, T3>.Compare(this, other);
		}

		/// <summary>
		/// Uses the same lexicographic order as the two-part key, with Tertiary consulted only when
		/// the first two parts tie.
		/// </summary>
		public static int Compare(Key<T1, T2, T3> x, Key<T1, T2, T3> y)
		{
			int comparison = Key<T1, T2, T3>.PrimaryComparer.Compare(x.Primary, y.Primary);
			if (comparison != 0)
				return comparison;

			comparison = Key<T1, T2, T3>.SecondaryComparer.Compare(x.Secondary, y.Secondary);
			if (comparison != 0)
				return comparison;

			return Key<T1, T2, T3>.TertiaryComparer.Compare(x.Tertiary, y.Tertiary);
		}

		public override bool Equals(object obj)
		{
			return obj is Key<T1, T2, T3> && this.Equals((Key<T1, T2, T3>)obj);
		}

		public bool Equals(Key<T1, T2, T3> other)
		{
			return Key<T1, T2, T3>.PrimaryComparer.Compare(this.Primary, other.Primary) == 0 && Key<T1, T2, T3>.SecondaryComparer.Compare(this.Secondary, other.Secondary) == 0 && Key<T1, T2, T3>.TertiaryComparer.Compare(this.Tertiary, other.Tertiary) == 0;
		}

		public override int GetHashCode()
		{
			var primaryHash = (this.Primary == null) ? 0 : this.Primary.GetHashCode();
			var secondaryHash = (this.Secondary == null) ? 0 : this.Secondary.GetHashCode();
			var tertiaryHash = (this.Tertiary == null) ? 0 : this.Tertiary.GetHashCode();

			// Each hash is shifted by a different amount before combining, so the same values in
			// different positions usually hash differently.
			return (primaryHash ^ (secondaryHash << 8)) + (tertiaryHash ^ (primaryHash << 16)) + (secondaryHash ^ (tertiaryHash << 24));
		}

		public override string ToString()
		{
			return (this.Primary == null ? "(null)" : this.Primary.ToString()) + "," + (this.Secondary == null ? "(null)" : this.Secondary.ToString()) + "," + (this.Tertiary == null ? "(null)" : this.Tertiary.ToString());
		}
	}
}
