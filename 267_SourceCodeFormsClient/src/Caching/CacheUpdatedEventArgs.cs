namespace SourceCode.Forms.Client.Caching
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The entries an update of a cache loaded.
	/// </summary>
	internal class CacheUpdatedEventArgs<TKey, TValue> : EventArgs, ICacheUpdatedEventArgs<TKey, TValue>
	{
		public CacheUpdatedEventArgs(IDictionary<TKey, TValue> entries)
		{
			Entries = entries;
		}

		public IDictionary<TKey, TValue> Entries { get; private set; }
	}
}
