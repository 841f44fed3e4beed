/*
 * Value-type composite keys of two or three parts for dictionaries and sets: equality compares
 * each part with the default equality comparer of its type, and the hash folds the part hashes
 * together with a multiplier of 31.
 */
using System.Collections.Generic;

namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// A key of two parts, equal when each part is equal.
	/// </summary>
	public struct Key<T1, T2>
	{
		public T1 Primary;
		public T2 Secondary;

		public Key(T1 primary, T2 secondary)
		{
			this.Primary = primary;
			this.Secondary = secondary;
		}

		public override bool Equals(object obj)
		{
			// A null object, or a boxed key with other type arguments or another part count, fails
			// this test, so it is never equal.
			if (!(obj is Key<T1, T2>))
				return false;

			var other = (Key<T1, T2>)obj;
			return EqualityComparer<T1>.Default.Equals(this.Primary, other.Primary)
				&& EqualityComparer<T2>.Default.Equals(this.Secondary, other.Secondary);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// A null part hashes to 0. Part hashes 2 and 5 give 2 * 31 + 5 = 67, and overflow
				// wraps.
				int hash = this.Primary == null ? 0 : this.Primary.GetHashCode();
				return hash * 31 + (this.Secondary == null ? 0 : this.Secondary.GetHashCode());
			}
		}
	}

	/// <summary>
	/// A key of three parts, equal when each part is equal.
	/// </summary>
	public struct Key<T1, T2, T3>
	{
		public T1 Primary;
		public T2 Secondary;
		public T3 Tertiary;

		public Key(T1 primary, T2 secondary, T3 tertiary)
		{
			this.Primary = primary;
			this.Secondary = secondary;
			this.Tertiary = tertiary;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Key<T1, T2, T3>))
				return false;

			var other = (Key<T1, T2, T3>)obj;
			return EqualityComparer<T1>.Default.Equals(this.Primary, other.Primary)
				&& EqualityComparer<T2>.Default.Equals(this.Secondary, other.Secondary)
				&& EqualityComparer<T3>.Default.Equals(this.Tertiary, other.Tertiary);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = this.Primary == null ? 0 : this.Primary.GetHashCode();
				hash = hash * 31 + (this.Secondary == null ? 0 : this.Secondary.GetHashCode());
				// Three part hashes give h1 * 961 + h2 * 31 + h3.
				return hash * 31 + (this.Tertiary == null ? 0 : this.Tertiary.GetHashCode());
			}
		}
	}
}
