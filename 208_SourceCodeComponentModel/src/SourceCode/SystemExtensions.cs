using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode
{
	/// <summary>
	/// Helpers for comparing, cloning and asking for services that tolerate null.
	/// </summary>
	public static class SystemExtensions
	{
		/// <summary>
		/// Equal when both are null, when Equals says so, or when both are sequences (other than
		/// strings) whose elements are equal in order.
		/// </summary>
		public static bool IsEqual(this object value, object other)
		{
			if (ReferenceEquals(value, other))
				return true;
			if (value == null || other == null)
				return false;
			if (value.Equals(other))
				return true;

			var left = value as IEnumerable;
			var right = other as IEnumerable;
			if (left == null || right == null || value is string || other is string)
				return false;

			var l = left.GetEnumerator();
			var r = right.GetEnumerator();
			while (true)
			{
				var hasLeft = l.MoveNext();
				if (hasLeft != r.MoveNext())
					return false;
				if (!hasLeft)
					return true;
				if (!l.Current.IsEqual(r.Current))
					return false;
			}
		}

		/// <summary>
		/// Equal when both are null, or when the comparer says so.
		/// </summary>
		public static bool IsEqual<T>(this T value, T other, IEqualityComparer<T> comparer)
		{
			if (value == null || other == null)
				return value == null && other == null;
			return comparer.Equals(value, other);
		}

		/// <summary>
		/// Runs the action on the value, unless the value is null.
		/// </summary>
		public static void ExecuteIfNotNull<T>(this T value, Action<T> action) where T : class
		{
			if (value != null)
				action(value);
		}

		/// <summary>
		/// A copy of the item, or null for a null item.
		/// </summary>
		public static T CreateClone<T>(this T item) where T : ICloneable
		{
			return item == null ? default(T) : (T)item.Clone();
		}

		/// <summary>
		/// The service of type T, or null when there is none or no provider.
		/// </summary>
		public static T GetService<T>(this IServiceProvider provider) where T : class
		{
			return provider == null ? null : provider.GetService(typeof(T)) as T;
		}

		/// <summary>
		/// The service of type T; throws when the provider does not have it.
		/// </summary>
		public static T GetRequiredService<T>(this IServiceProvider provider) where T : class
		{
			var service = provider.GetService<T>();
			if (service == null)
				throw new InvalidOperationException(string.Format("The service {0} is not available.", typeof(T).FullName));
			return service;
		}

		/// <summary>
		/// Puts the items of the set in the comparer's order, which is the order they are then
		/// enumerated in.
		/// </summary>
		public static void Sort<T>(this HashSet<T> set, IComparer<T> comparer)
		{
			var sorted = new List<T>(set);
			sorted.Sort(comparer);
			set.Clear();
			foreach (var item in sorted)
				set.Add(item);
		}

		/// <summary>
		/// A predicate that is true for the items the comparer finds equal to the given one.
		/// </summary>
		public static Predicate<T> ToPredicate<T>(this IEqualityComparer<T> comparer, T item)
		{
			return x => comparer.Equals(x, item);
		}
	}
}
