/*
 * Stores CacheInstance objects keyed by their (Version, Locale) pair, the same pair
 * Cache.GetCacheKey builds.
 */
namespace SourceCode.Forms.Client.Caching
{
	using System;
	using System.Collections.ObjectModel;

	internal class CacheInstanceCollection : KeyedCollection<Tuple<DateTime, string>, CacheInstance>
	{
		internal CacheInstanceCollection() { }

		protected override Tuple<DateTime, string> GetKeyForItem(CacheInstance item)
		{
			return new Tuple<DateTime, string>(item.Version, item.Locale);
		}

		/// <summary>
		/// Returns false with a null value when empty; otherwise the lookup dictionary matches a
		/// Tuple key only when both version and locale are equal.
		/// </summary>
		public bool TryGetValue(Tuple<DateTime, string> key, out CacheInstance value)
		{
			if (Count > 0)
			{
				if (Dictionary != null)
					return Dictionary.TryGetValue(key, out value);

				foreach (CacheInstance item in this)
				{
					Tuple<DateTime, string> itemKey = GetKeyForItem(item);
					if (key == itemKey)
					{
						value = item;
						return true;
					}
				}
			}

			value = null;
			return false;
		}
	}
}
