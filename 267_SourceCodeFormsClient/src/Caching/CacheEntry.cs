namespace SourceCode.Forms.Client.Caching
{
	using System;

	/// <summary>
	/// A cached item with the local time after which it has expired.
	/// </summary>
	internal class CacheEntry<TItem>
	{
		public TItem Item { get; set; }

		public DateTime Expires { get; set; }

		public bool IsExpired
		{
			get { return DateTime.Now > Expires; }
		}
	}
}
