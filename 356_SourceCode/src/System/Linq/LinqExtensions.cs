using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using SourceCode.Linq;

namespace System.Linq
{
	/// <summary>
	/// Extension methods for use with Linq queries.
	/// </summary>
	public static class LinqExtensions
	{
		/// <summary>
		/// Adapts a Comparison delegate to IComparer so it can be passed to the LINQ ordering
		/// operators.
		/// </summary>
		private sealed class DelegateComparer<T> : IComparer<T>
        {
			private Comparison<T> _comparer;
			public DelegateComparer(Comparison<T> comparer)
			{
				this._comparer = comparer;
			}

            public int Compare(T x, T y)
            {
                return this._comparer(x, y);
            }
        }

		/// <summary>
		/// Converts the specified Comparison delegate into an IComparer where The comparison delegate's type is
		/// assumed as the compared type.
		/// </summary>
		/// <typeparam name="T">The type to compare.</typeparam>
		/// <param name="comparison">The comparison delegate to convert.</param>
		/// <returns>Returns an IComparer with the Compare method implemented by the comparison delegate.</returns>
		public static IComparer<T> ToComparer<T>(this Comparison<T> comparison)
		{
			// A null delegate falls back to the default comparer instead of failing at sort time.
			if (comparison == null) return Comparer<T>.Default;
			return new DelegateComparer<T>(comparison);
		}

		/// <summary>
		/// Applies an IComparer sort to the IEnumerable.
		/// </summary>
		/// <typeparam name="TSource">The type of item in the enumerable.</typeparam>
		/// <param name="source">The source enumerable to sort.</param>
		/// <param name="comparer">The comparer to use when sorting.</param>
		/// <returns>Returns the sorted enumerable.</returns>
		public static IOrderedEnumerable<TSource> Sort<TSource>(this IEnumerable<TSource> source, IComparer<TSource> comparer)
		{
			// The item itself is the key, so the comparer orders whole elements; the sort is
			// stable and deferred.
			return source.OrderBy(x => x, comparer);
		}

		/// <summary>
		/// Reverses the sort sequence of the items in the enumerable.
		/// </summary>
		/// <typeparam name="TSource">The type of item in the enumerable.</typeparam>
		/// <param name="source">The source enumerable to sort.</param>
		/// <param name="comparer">The comparer to use when sorting.</param>
		/// <returns>Returns the sorted enumerable, in a descending order.</returns>
		public static IOrderedEnumerable<TSource> SortDescending<TSource>(this IEnumerable<TSource> source, IComparer<TSource> comparer)
		{
			return source.OrderByDescending(x => x, comparer);
		}

		/// <summary>
		/// Applies an comparison func sort to the IEnumerable.
		/// </summary>
		/// <typeparam name="TSource">The type of item in the enumerable.</typeparam>
		/// <param name="source">The source enumerable to sort.</param>
		/// <param name="comparer">The comparision func to use when sorting.</param>
		/// <returns>Returns the sorted enumerable.</returns>
		public static IOrderedEnumerable<TSource> Sort<TSource>(this IEnumerable<TSource> source, Comparison<TSource> comparer)
		{
			// A null comparison yields the default ordering through ToComparer.
			return source.OrderBy(x => x, comparer.ToComparer());
		}

		/// <summary>
		/// Reverses the sort sequence of the items in the enumerable.
		/// </summary>
		/// <typeparam name="TSource">The type of item in the enumerable.</typeparam>
		/// <param name="source">The source enumerable to sort.</param>
		/// <param name="comparer">The comparision func to use when sorting.</param>
		/// <returns>Returns the sorted enumerable, in a descending order.</returns>
		public static IOrderedEnumerable<TSource> SortDescending<TSource>(this IEnumerable<TSource> source, Comparison<TSource> comparer)
		{
			return source.OrderByDescending(x => x, comparer.ToComparer());
		}

		/// <summary>
		/// An overload that accepts a comparison delegate rather than an IComparer.
		/// </summary>
		/// <typeparam name="TSource">The type of item in the enumerable.</typeparam>
		/// <typeparam name="TKey">The type of key to compare items with.</typeparam>
		/// <param name="source">The source enumerable to sort.</param>
		/// <param name="keySelector">The selector func to use to pick out a value from each source item.</param>
		/// <param name="comparer">The comparison to use when comparing the values of the keys.</param>
		/// <returns>Returns an ordered enumerable.</returns>
		public static IOrderedEnumerable<TSource> OrderBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Comparison<TKey> comparer)
		{
			// Named OrderBy so it overloads the LINQ operator; the Comparison type of the last
			// argument picks this version.
			return source.OrderBy(keySelector, comparer.ToComparer());
		}

		/// <summary>
		/// An overload that accepts a comparison delegate rather than an IComparer.
		/// </summary>
		/// <typeparam name="TSource">The type of item in the enumerable.</typeparam>
		/// <typeparam name="TKey">The type of key to compare items with.</typeparam>
		/// <param name="source">The source enumerable to sort.</param>
		/// <param name="keySelector">The selector func to use to pick out a value from each source item.</param>
		/// <param name="comparer">The comparison to use when comparing the values of the keys.</param>
		/// <returns>Returns an ordered enumerable.</returns>
		public static IOrderedEnumerable<TSource> OrderByDescending<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Comparison<TKey> comparer)
		{
			return source.OrderByDescending(keySelector, comparer.ToComparer());
		}

		/// <summary>
		/// Zips IIEnumerables of values into a flat IEnumerable.
		/// </summary>
		/// <typeparam name="TValue">The expected type of enumerable to get back.</typeparam>
		/// <param name="values">The source set of enumerables that need to be flattened.</param>
		/// <returns>Returns a flat enumerable.</returns>
		public static IEnumerable<TValue> Zip<TValue>(this IEnumerable<IEnumerable<TValue>> values)
		{
			// This flattens the sets one after another and does not interleave them; for sets
			// {1,2} and {3}, it yields 1, 2, 3.
			foreach (IEnumerable<TValue> set in values)
			{
				// Null inner sets are skipped, but a null outer sequence throws on the first
				// MoveNext.
				if (set == null) continue;

				foreach (TValue item in set)
					yield return item;
			}
		}
	}
}
