/*
 * Value-type composite keys of two or three comparable parts, ordered lexicographically: the
 * primary part decides, and later parts only break ties. Each part is compared through
 * Comparer<T>.Default, held in static fields. Equals reuses those comparisons, so two keys are
 * equal exactly when every part compares as zero. GetHashCode and ToString treat a null part as
 * hash 0 or as the text "(null)".
 */
namespace SourceCode.Forms.Client
{
	using System;
	using System.Collections.Generic;

	internal struct Key<T1, T2> : IComparable<Key<T1, T2>>
		where T1 : IComparable<T1>
		where T2 : IComparable<T2>
	{
		/// <summary>
		/// Static fields of a generic struct exist once per closed type, so every Key&lt;int,
		/// string&gt; shares one pair of comparers.
		/// </summary>
		private static Comparer<T1> PrimaryComparer = Comparer<T1>.Default;
		private static Comparer<T2> SecondaryComparer = Comparer<T2>.Default;

		public T1 Primary;
		public T2 Secondary;

		public Key(T1 primary, T2 secondary)
			: this()
		{
			Primary = primary;
			Secondary = secondary;
		}

		public int CompareTo(Key<T1, T2> other)
		{
			return Compare(this, other);
		}

		public static int Compare(Key<T1, T2> x, Key<T1, T2> y)
		{
			// Comparing Key(1, "b") with Key(1, "a"): the primaries tie at 0, so the secondary
			// comparison decides and the result is positive.
			int result = PrimaryComparer.Compare(x.Primary, y.Primary);
			if (result != 0) return result;
			return SecondaryComparer.Compare(x.Secondary, y.Secondary);
		}

		public override bool Equals(object obj)
		{
			return (obj is Key<T1, T2>) && Equals((Key<T1, T2>)obj);
		}

		public bool Equals(Key<T1, T2> other)
		{
			return PrimaryComparer.Compare(this.Primary, other.Primary) == 0
				&& SecondaryComparer.Compare(this.Secondary, other.Secondary) == 0;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1307:SpecifyStringComparison")]
		public override int GetHashCode()
		{
			int hash1 = (Primary == null ? 0 : Primary.GetHashCode());
			int hash2 = (Secondary == null ? 0 : Secondary.GetHashCode());
			// Shift binds tighter than XOR, so this is (hash1 ^ (hash2 << 22)) - (hash2 ^
			// ((~hash1) << 10)); for example, hash1 = 1 and hash2 = 0 give 1 - (-2048) = 2049.
			return (hash1 ^ hash2 << 22) - (hash2 ^ ~hash1 << 10);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1307:SpecifyStringComparison")]
		public override string ToString()
		{
			// Parts are joined by a comma, so Key(3, null) prints "3,(null)".
			return (Primary == null ? "(null)" : Primary.ToString())
				 + "," + (Secondary == null ? "(null)" : Secondary.ToString())
				 ;
		}
	}

	internal struct Key<T1, T2, T3> : IComparable<Key<T1, T2, T3>>
		where T1 : IComparable<T1>
		where T2 : IComparable<T2>
		where T3 : IComparable<T3>
	{
		private static Comparer<T1> PrimaryComparer = Comparer<T1>.Default;
		private static Comparer<T2> SecondaryComparer = Comparer<T2>.Default;
		private static Comparer<T3> TertiaryComparer = Comparer<T3>.Default;

		public T1 Primary;
		public T2 Secondary;
		public T3 Tertiary;


		public Key(T1 primary, T2 secondary, T3 tertiary)
			: this()
		{
			Primary = primary;
			Secondary = secondary;
			Tertiary = tertiary;
		}

		public int CompareTo(Key<T1, T2, T3> other)
		{
			return Compare(this, other);
		}

		public static int Compare(Key<T1, T2, T3> x, Key<T1, T2, T3> y)
		{
			// Same ordering as the two-part key, with the tertiary part as the last tie-breaker.
			int result = PrimaryComparer.Compare(x.Primary, y.Primary);
			if (result != 0) return result;
			result = SecondaryComparer.Compare(x.Secondary, y.Secondary);
			if (result != 0) return result;
			return TertiaryComparer.Compare(x.Tertiary, y.Tertiary);
		}

		public override bool Equals(object obj)
		{
			return (obj is Key<T1, T2, T3>) && Equals((Key<T1, T2, T3>)obj);
		}

		public bool Equals(Key<T1, T2, T3> other)
		{
			return PrimaryComparer.Compare(this.Primary, other.Primary) == 0
				&& SecondaryComparer.Compare(this.Secondary, other.Secondary) == 0
				&& TertiaryComparer.Compare(this.Tertiary, other.Tertiary) == 0;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1307:SpecifyStringComparison")]
		public override int GetHashCode()
		{
			int hash1 = (Primary == null ? 0 : Primary.GetHashCode());
			int hash2 = (Secondary == null ? 0 : Secondary.GetHashCode());
			int hash3 = (Tertiary == null ? 0 : Tertiary.GetHashCode());
			// With every part hashing to 1, this gives 257 + 65537 + 16777217 = 16843011.
			return (hash1 ^ hash2 << 08) + (hash3 ^ hash1 << 16) + (hash2 ^ hash3 << 24);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1307:SpecifyStringComparison")]
		public override string ToString()
		{
			return (Primary == null ? "(null)" : Primary.ToString())
				 + "," + (Secondary == null ? "(null)" : Secondary.ToString())
				 + "," + (Tertiary == null ? "(null)" : Tertiary.ToString())
				 ;
		}
	}
}
