/*
 * Defines a disposable keyed cache contract: Update refills entries from a provider delegate,
 * Expires and IsExpired track staleness, and Updated announces each refresh.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Client.Caching
{
	public interface ICacheUpdatedEventArgs<TKey, TValue>
	{
		IDictionary<TKey, TValue> Entries { get; }
	}

	public interface ICache<TKey, TValue> : IDisposable
	{
		void Clear();
		void Update(Boolean waitFor, Func<IDictionary<TKey, TValue>> itemProvider);

		DateTime Expires { get; set; }
		Boolean IsExpired { get; }
		TValue this[TKey key] { get; }
		event EventHandler Updated;
	}
}
