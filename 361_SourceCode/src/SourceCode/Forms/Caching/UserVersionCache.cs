namespace SourceCode.Forms.Caching
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Web;
  using System.Web.Caching;
  using SourceCode.Forms.AppFramework;

  /// <summary>
  /// Caches each identity's design version and falls back to the entry under the empty-string key
  /// when an identity has no version of its own.
  /// </summary>
  public static class UserVersionCache
  {
    private static PolymorphCache<string, DateTime> _cache;
    private static CacheConfiguration _configuration;

    static UserVersionCache()
    {
      // Entries live for 180 seconds with no sliding expiration and are marked NotRemovable, so
      // the runtime does not evict them under memory pressure before that time.
      _configuration = new CacheConfiguration(
        "UV_{0}",
        "Forms.UserVersions.Cache",
        true,
        TimeSpan.FromSeconds(180),
        Cache.NoSlidingExpiration,
        CacheItemPriority.NotRemovable,
        HttpCacheability.Server,
        false,
        false,
        false);

      // Identity names are matched without regard to case, so differently cased spellings of one
      // identity share a single entry.
      _cache = new PolymorphCache<string, DateTime>(_configuration, StringComparer.OrdinalIgnoreCase);
      // Starting at DateTime.MinValue makes the cache expired, so the first read always loads the
      // versions.
      _cache.Expires = DateTime.MinValue;

      // The client and management layers share this one instance, so expiring it here affects
      // both.
      Client.Caching.Cache.UserVersions = _cache;
      Management.Caching.Cache.UserVersions = _cache;
    }

    private static void Update()
    {
      // The expiry is checked again here because another call may already have reloaded the cache
      // since the caller checked.
      if (_cache.IsExpired)
      {
        _cache.Update(
          false,
          () =>
            {
              return ConnectionClass.GetFormsClient().GetUserVersions();
            });
      }
    }

    /// <summary>
    /// Forces the cache to expire
    /// </summary>
    public static void Expire()
    {
      if (_cache != null)
      {
        _cache.Expires = DateTime.MinValue;
      }
    }

    /// <summary>
    /// Gets the use version.
    /// </summary>
    /// <param name="identityFqn">The identity FQN.</param>
    /// <returns>A date time user version value</returns>
    /// <exception cref="System.Collections.Generic.KeyNotFoundException">If the <paramref name="identityFqn"/>
    /// did not exist and the version for NO user was also not configured.</exception>
    public static DateTime GetVersion(string identityFqn)
    {
      // The caller does not need to know whether the version was specific, so that flag is
      // discarded.
      bool isSpecific;
      return GetVersion(identityFqn, out isSpecific);
    }

    /// <summary>
    /// Gets the use version.
    /// </summary>
    /// <param name="identityFqn">The identity FQN.</param>
    /// <param name="isSpecific">if set to <c>true</c> [is specific].</param>
    /// <exception cref="System.Collections.Generic.KeyNotFoundException">If the <paramref name="identityFqn"/>
    /// did not exist and the version for NO user was also not configured.</exception>
    public static DateTime GetVersion(string identityFqn, out bool isSpecific)
    {
      // are we loaded or is it time to reload the list of versions from the data store.
      if (_cache == null || _cache.IsExpired)
      {
        Update();
      }

      // default(DateTime) is the "no entry" marker, so an identity stored with exactly that value
      // counts as not specific.
      DateTime version = default(DateTime);

      isSpecific = false;

      // if the user was not specified then we will just look for the global/any value.
      if (identityFqn != null)
      {
        // try to find the user specific value.
        version = _cache[identityFqn];

        // check to see if the we got a value
        // if so then we have a user specific version.
        isSpecific = version != default(DateTime);
      }

      // if a user specific version wasn't found we need to try to get the global version.
      if (isSpecific == true)
      {
        return version;
      }

      // we can get the global version
      // this should be guaranteed to be there with a valid value since the
      // data access layer should enforce this.
      return _cache[string.Empty];
    }

    /// <summary>
    /// Since the CacheUpdatedEventArgs is internal to cache this class gets around that issue
    /// by allowing this type of cache to default call OnUpdated passing in the new instance of
    /// our specific event args PolymorphCacheUpdatedEventArgs below.
    /// </summary>
    internal class PolymorphCacheUpdatedEventArgs<TKey, TValue>
      : CacheUpdatedEventArgs<TKey, TValue>, SourceCode.Forms.Client.Caching.ICacheUpdatedEventArgs<TKey, TValue>, SourceCode.Forms.Management.Caching.ICacheUpdatedEventArgs<TKey, TValue>
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="CacheUpdatedEventArgs"/> class.
      /// </summary>
      /// <param name="entries">The entries.</param>
      public PolymorphCacheUpdatedEventArgs(IDictionary<TKey, TValue> entries)
        : base(entries)
      {
      }
    }

    /// <summary>
    /// Implements the cache interfaces of both the client and the management layers, so one object
    /// can be handed to each.
    /// </summary>
    internal class PolymorphCache<TKey, TValue> : Cache<TKey, TValue>, SourceCode.Forms.Client.Caching.ICache<TKey, TValue>, SourceCode.Forms.Management.Caching.ICache<TKey, TValue>
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="Cache{TKey, TValue}"/> class.
      /// </summary>
      /// <param name="configuration"></param>
      /// <param name="comparer"></param>
      public PolymorphCache(CacheConfiguration configuration, IEqualityComparer<TKey> comparer)
        : base(configuration, comparer)
      {
      }

      /// <summary>
      /// Called when [updated].
      /// </summary>
      /// <param name="entries">The entries.</param>
      protected override void OnUpdated(IDictionary<TKey, TValue> entries)
      {
        // Wraps the entries in args that satisfy both layers' event-args interfaces before raising
        // the update.
        this.OnUpdated(new PolymorphCacheUpdatedEventArgs<TKey, TValue>(entries));
      }
    }
  }
}
