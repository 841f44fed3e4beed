/*
 * Holds the form, view and style-profile caches for one pair of user-version date and locale.
 * Cache creates one per key in GetInstance, and each inner cache looks entries up by Guid or by
 * name, the name ignoring case.
 */
namespace SourceCode.Forms.Client.Caching
{
	using System;
	using System.Collections.Generic;

	internal class CacheInstance : IDisposable
	{
		internal CacheInstance(DateTime version, string locale)
		{
			Version = version;
			Locale = locale;

			FormCache = new Cache<Guid, string, Dictionary<Key<int, string>, Form>>(Cache.FormCacheConfiguration, EqualityComparer<Guid>.Default, StringComparer.OrdinalIgnoreCase);

			ViewCache = new Cache<Guid, string, Dictionary<Key<int, string>, View>>(Cache.ViewCacheConfiguration, EqualityComparer<Guid>.Default, StringComparer.OrdinalIgnoreCase);
			StyleProfileCache = new Cache<Guid, string, Dictionary<Key<int, string>, StyleProfile>>(Cache.StyleProfileCacheConfiguration, EqualityComparer<Guid>.Default, StringComparer.OrdinalIgnoreCase);
		}

		internal DateTime Version { get; private set; }

		internal string Locale { get; private set; }

		internal Cache<Guid, string, Dictionary<Key<int, string>, Form>> FormCache { get; private set; }

		internal Cache<Guid, string, Dictionary<Key<int, string>, View>> ViewCache { get; private set; }

		internal Cache<Guid, string, Dictionary<Key<int, string>, StyleProfile>> StyleProfileCache { get; private set; }

		/// <summary>
		/// Called by Cache when a user-version refresh evicts this instance.
		/// </summary>
		public void Dispose()
		{
			if (FormCache != null)
				FormCache.Dispose();
			if (ViewCache != null)
				ViewCache.Dispose();
		}
	}
}
