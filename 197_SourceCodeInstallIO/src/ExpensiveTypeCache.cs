using System;
using System.Collections.Generic;

namespace SourceCode.Install.IO
{
	/// <summary>
	/// Caches one instance per key through a weak reference, so an instance can be collected and is
	/// rebuilt on the next request.
	/// </summary>
	public static class ExpensiveTypeCache<TKey, TExpensiveType> where TExpensiveType : class
	{
		private static Dictionary<TKey, WeakReference> _cache = new Dictionary<TKey, WeakReference>();

		/// <summary>
		/// Try to get a cache object if it exists else use the constructor to create a new instance
		/// and cache the instance.
		/// </summary>
		/// <param name="key">The key to store the instance against.</param>
		/// <param name="constructor">The Func to execute if there is no instance.</param>
		/// <returns>An instance of the expensive type.</returns>
		public static TExpensiveType GetOrAdd(TKey key, Func<TKey, TExpensiveType> constructor)
		{
			TExpensiveType retVal;

			// The constructor runs inside the lock, so concurrent callers for any key wait for it.
			lock (_cache)
			{
				WeakReference weakRef;
				if (!_cache.TryGetValue(key, out weakRef))
					_cache.Add(key, weakRef = new WeakReference(null));

				retVal = (TExpensiveType)weakRef.Target;
				if (!weakRef.IsAlive || retVal == null)
				{
					retVal = constructor(key);
					_cache[key] = new WeakReference(retVal);
				}
			}

			return retVal;
		}
	}
}
