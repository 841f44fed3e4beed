using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SourceCode.Forms.Management.Caching
{
    /// <summary>
    /// Implements an extensible cache with sliding and absolute duration policies.
    /// </summary>
    public class Cache
    {
        #region Fields

        /// <summary>
        /// Provides a <see cref="TimeSpan"/> that represents empty (unset) initial expiration.
        /// </summary>
        internal static readonly TimeSpan NoInitialExpiration = TimeSpan.Zero;

        /// <summary>
        /// Provides a <see cref="TimeSpan"/> that represents empty (unset) sliding expiration.
        /// </summary>
        internal static readonly TimeSpan NoSlidingExpiration = TimeSpan.Zero;

        /// <summary>
        /// Provides a <see cref="TimeSpan"/> that represents empty (unset) absolute expiration.
        /// </summary>
        internal static readonly DateTime NoAbsoluteExpiration = DateTime.MaxValue;

        /// <summary>
        /// Serializes creation of per-user cache instances in GetInstance so two threads missing
        /// the same key add only one instance.
        /// </summary>
        private static object _sync;
        private static ICache<string, DateTime> _userVersions;
        /// <summary>
        /// Last seen value of the non-specific (empty-key) user version; OnUserVersionsRefreshed
        /// compares against it to decide between a full clear and a selective purge.
        /// </summary>
        private static DateTime _userVersionNonSpecific;

        #endregion Fields

        #region Static Constructors

        /// <summary>
        /// Runs once before first use. Configurations must be built before the caches that take
        /// them, and _sync must exist before any GetInstance call.
        /// </summary>
        static Cache()
        {
            // Period in seconds, read from configuration; defaults to 120 when the setting is
            // absent.
            RemoveExpiredDuration = TimeSpan.FromSeconds(CacheConfiguration.GetInt32("Forms.Cache.RemoveExpiredPeriod", 120));

            var p = "Forms.Management.";
            TraceEnabled = CacheConfiguration.GetBoolean(p + "Cache.TraceEnabled", false);

#pragma warning disable S4144 // Methods should not have identical implementations

            UserCacheConfiguration = new CacheConfiguration(
                p + "Users",
                p + "Users.Cache",
                false,
                TimeSpan.FromSeconds(3000),
                TimeSpan.FromSeconds(300), CacheItemPriority.High,
                true,
                TraceEnabled,
                false);

            UserVersionCacheConfiguration = new CacheConfiguration(
                p + "UserVersions",
                p + "UserVersions.Cache",
                false,
                TimeSpan.FromSeconds(180),
                NoSlidingExpiration,
                CacheItemPriority.NotRemovable,
                false,
                TraceEnabled,
                false);

            UserSettingCacheConfiguration = new CacheConfiguration(
                p + "UserSettings",
                p + "UserSettings.Cache",
                false,
                TimeSpan.FromSeconds(300),
                NoSlidingExpiration,
                CacheItemPriority.BelowNormal,
                true,
                TraceEnabled,
                false);

            FormDefinitionCacheConfiguration = new CacheConfiguration(
                p + "Forms",
                p + "Forms.Cache",
                false,
                TimeSpan.FromSeconds(3600),
                NoSlidingExpiration,
                CacheItemPriority.Normal,
                true,
                TraceEnabled,
                false);

            ViewDefinitionCacheConfiguration = new CacheConfiguration(
                p + "Views",
                p + "Views.Cache",
                false,
                TimeSpan.FromSeconds(3600),
                NoSlidingExpiration,
                CacheItemPriority.Normal,
                true,
                TraceEnabled,
                false);

            StyleProfileDefinitionCacheConfiguration = new CacheConfiguration(
                p + "StyleProfiles",
                p + "StyleProfiles.Cache",
                false,
                TimeSpan.FromSeconds(3600),
                NoSlidingExpiration,
                CacheItemPriority.Normal,
                true,
                TraceEnabled,
                false);

            // Control type and theme caching are created disabled here, so GetControlTypes and
            // GetThemes return null and their setters do nothing unless Enabled is changed later.
            var cIsEnabled = false;
            var tIsEnabled = false;

            ControlTypeCacheConfiguration = new CacheConfiguration(
                p + "ControlTypes",
                p + "ControlTypes.Cache",
                cIsEnabled,
                TimeSpan.FromSeconds(3600),
                NoSlidingExpiration,
                CacheItemPriority.High,
                true,
                TraceEnabled,
                false);

            ThemeCacheConfiguration = new CacheConfiguration(
                p + "Themes",
                p + "Themes.Cache",
                tIsEnabled,
                TimeSpan.FromSeconds(3600),
                NoSlidingExpiration,
                CacheItemPriority.High,
                false,
                TraceEnabled,
                false);

#pragma warning restore S4144 // Methods should not have identical implementations

            // Created before the caches so the lock object is ready by the time any instance
            // lookup can run.
            _sync = new object();

            Instances = new CacheInstanceCollection();
            ControlTypes = new Cache<string, ControlTypeExplorer>(ControlTypeCacheConfiguration);
            Themes = new Cache<ThemeCollection>(ThemeCacheConfiguration);
            Users = new Cache<string, User>(UserCacheConfiguration, StringComparer.OrdinalIgnoreCase);
            // Assigning through the property subscribes OnUserVersionsRefreshed to Updated;
            // setting the field directly would skip that hookup.
            UserVersions = new Cache<string, DateTime>(UserVersionCacheConfiguration, StringComparer.OrdinalIgnoreCase);
            UserSettings = new Cache<string, Cache<Key<int, Guid>, SettingCollection>>(UserSettingCacheConfiguration, StringComparer.OrdinalIgnoreCase);

            // Setting Expires to MinValue marks these caches as already expired, so the first
            // access loads them instead of using empty contents.
            ControlTypes.Expires = DateTime.MinValue;
            Themes.Expires = DateTime.MinValue;
            // Makes GetVersion call Update on its first run and fetch versions from the server.
            UserVersions.Expires = DateTime.MinValue;
        }

        #endregion Static Constructors

        #region Static Properties

        /// <summary>
        /// Gets or sets a value indicating whether cache management is being traced.
        /// </summary>
        /// <value>
        /// <c>true</c> if cache management is being traced; otherwise <c>false</c>.
        /// </value>
        internal static bool TraceEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the cache removal configuration.
        /// </summary>
        internal static TimeSpan RemoveExpiredDuration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the configuration for the control type cache.
        /// </summary>
        internal static CacheConfiguration ControlTypeCacheConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the configuration for the form definition cache.
        /// </summary>
        internal static CacheConfiguration FormDefinitionCacheConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the configuration for the view definition cache.
        /// </summary>
        internal static CacheConfiguration ViewDefinitionCacheConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the configuration for the style profile definition cache.
        /// </summary>
        internal static CacheConfiguration StyleProfileDefinitionCacheConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the configuration for the theme cache.
        /// </summary>
        internal static CacheConfiguration ThemeCacheConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the configuration for the user cache.
        /// </summary>
#pragma warning disable CA1506 // Avoid excessive class coupling
        internal static CacheConfiguration UserCacheConfiguration
        {
            get;
            private set;
        }
#pragma warning restore CA1506 // Avoid excessive class coupling

        /// <summary>
        /// Gets the configuration for the user setting cache.
        /// </summary>
        internal static CacheConfiguration UserSettingCacheConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the configuration for the user version cache.
        /// </summary>
        internal static CacheConfiguration UserVersionCacheConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the cache manager.
        /// </summary>
        /// <value>The cache manager.</value>
        internal static Cache<ThemeCollection> Themes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the cache manager.
        /// </summary>
        /// <value>The cache manager.</value>
        internal static Cache<string, User> Users
        {
            get;
            private set;
        }

        /// <summary>
        /// Specifies the cache provider to use to store user versions.
        /// A value is set automatically on first use; however it can be overridden.
        /// </summary>
        public static ICache<string, DateTime> UserVersions
        {
            // Null is allowed. GetInstance then returns null and GetVersion throws
            // InvalidOperationException.
            get
            {
                return _userVersions;
            }
            set
            {
                // Unsubscribe from the previous provider first so a replaced provider can no
                // longer trigger instance purges.
                var previous = _userVersions;
                if (previous != null)
                {
                    previous.Updated -= OnUserVersionsRefreshed;
                }

                _userVersions = value;

                if (_userVersions != null)
                {
                    // Any provider assigned here drives invalidation of cached instances through
                    // its Updated event.
                    _userVersions.Updated += OnUserVersionsRefreshed;
                }
            }
        }

        /// <summary>
        /// Gets the cache manager.
        /// </summary>
        /// <value>The cache manager.</value>
        internal static Cache<string, Cache<Key<int, Guid>, SettingCollection>> UserSettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the collection of initialized <see cref="CacheInstance"/> managers.
        /// </summary>
        /// <value>The collection of instances.</value>
        internal static CacheInstanceCollection Instances
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the control type cache.
        /// </summary>
        /// <value>The control type cache.</value>
        internal static Cache<string, ControlTypeExplorer> ControlTypes
        {
            get;
            private set;
        }

        #endregion Static Properties

        #region Static Methods

        /// <summary>
        /// Clears all cached content.
        /// </summary>
        public static void Clear()
        {
            // Clears every cache without resetting Expires. The user versions are then refetched
            // only once their own expiry passes.
            ControlTypes.Clear();
            Themes.Clear();
            Users.Clear();
            UserVersions.Clear();
            UserSettings.Clear();
            Instances.Clear();
        }

        /// <summary>
        /// Removes outdated cache instances when the user versions are refreshed.
        /// </summary>
#pragma warning disable CA1506 // Avoid excessive class coupling
#pragma warning disable S1871 // Branches should not have identical implementations
        protected static void OnUserVersionsRefreshed(object sender, EventArgs e)
        {
            // Entries are available only when the event args implement the typed interface;
            // otherwise entries stays null and everything is cleared.
            var args = e as ICacheUpdatedEventArgs<string, DateTime>;
            IDictionary<string, DateTime> entries = null;
            if (args != null)
            {
                entries = args.Entries;
            }

            // Locks on _sync, the same object GetInstance holds while creating instances, so the
            // purge and instance creation do not modify the collection at the same time.
            lock (_sync)
            {
                var ts = DateTime.MinValue;
                // A full clear happens when there are no entries, no empty-key entry, or the
                // non-specific version changed. Example: stored MinValue and incoming MinValue
                // keeps instances; any other incoming value clears all. When the key is missing,
                // ts becomes default, which resets the stored value.
                if (entries == null || !entries.TryGetValue(string.Empty, out ts) || ts != _userVersionNonSpecific)
                {
                    // Non-specific change; remove entire cache!
                    Instances.Clear();
                    _userVersionNonSpecific = ts;
                }
                else
                {
                    // Remove specific extraneous instances
                    int i = 0;
                    // The index advances only when an item is kept. After RemoveAt the next item
                    // shifts into slot i and is checked on the next pass.
                    while (i < Instances.Count)
                    {
                        var item = ((Collection<CacheInstance>)Instances)[i];
                        var version = item.Version;
                        // An instance survives only if its version still appears among the
                        // refreshed values for some user. Otherwise it is disposed and removed.
                        if (entries.Values.Contains(version))
                        {
                            i++;
                            continue;
                        }

                        ((Collection<CacheInstance>)Instances)[i].Dispose();
                        Instances.RemoveAt(i);
                    }
                }
            }
        }
#pragma warning restore S1871 // Branches should not have identical implementations
#pragma warning restore CA1506 // Avoid excessive class coupling

        /// <summary>
        /// Invalidates all cached user versions.
        /// </summary>
        /// <remarks>
        /// <para>Invoking this method causes the cache to be refreshed on the next <see cref="GetInstance(string, FormsManager)"/> invocation - effectively invalidating the entire cache.</para>
        /// <para>This method will invalidate cached data for all users, so should only be used in extreme circumstances.</para>
        /// </remarks>
        public static void ExpireUserVersions()
        {
            if (UserVersions != null)
            {
                // Marks the versions as stale so the next GetVersion refetches them from the
                // server.
                UserVersions.Expires = DateTime.MinValue;
            }

            if (Instances != null)
            {
                // Dropping the instances at once means no request keeps using data from before the
                // expiry.
                Instances.Clear();
            }
        }

        /// <summary>
        /// Invalidates the cached user settings for the specified user.
        /// </summary>
        public static void ExpireUserSettings(string userFqn)
        {
            if (UserSettings != null)
            {
                // Only this user's entry is removed. A null or unknown FQN depends on how Remove
                // handles it.
                UserSettings.Remove(userFqn);
            }
        }

        /// <summary>
        /// Retrieves the specified user's cache instance if it exists; otherwise returns <c>null</c>.
        /// </summary>
        /// <param name="userFqn">The user FQN.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Utility class methods will throw if arguments are invalid.")]
        internal static CacheInstance GetInstance(string userFqn, FormsManager client)
        {
            // Lookup only: this method never creates an instance, and unlike GetVersion it never
            // refreshes expired versions.
            ThrowHelper.CheckNullOrEmpty(nameof(userFqn), userFqn);

            CacheInstance instance = null;

            if (UserVersions != null)
            {
                var version = UserVersions[userFqn];
                // default(DateTime) means the user has no specific version, so the shared
                // empty-key version is used.
                if (version == default(DateTime))
                {
                    // Specific user version does not exist (only save nonspecific versions). Use global.
                    version = UserVersions[string.Empty];
                }

                Instances.TryGetValue(GetCacheKey(client, version), out instance);
            }

            return instance;
        }

        /// <summary>
        /// Retrieves the specified user's cache instance; creates one of it does not exist.
        /// </summary>
        /// <param name="client">The client API wrapper.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Utility class methods will throw if arguments are invalid.")]
        internal static CacheInstance GetInstance(FormsManager client)
        {
            ThrowHelper.CheckNull(nameof(client), client);
            ThrowHelper.CheckNull("client.User", client.User);
            ThrowHelper.CheckNullOrEmpty("client.User.FQN", client.User.FQN);

            var key = GetCacheKey(client, GetVersion(client, client.User.FQN));
            // Double-checked locking. The unlocked TryGetValue serves the common hit; the check is
            // repeated under _sync so concurrent misses do not add duplicates.
            if (!Instances.TryGetValue(key, out var instance))
            {
                lock (_sync)
                {
                    if (!Instances.TryGetValue(key, out instance))
                    {
                        instance = new CacheInstance(key.Item1, key.Item2);
                        Instances.Add(instance);
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Retrieves the last known <see cref="DateTime"/> the user's access control list (roles and runtime permissions) has changed.
        /// </summary>
        /// <param name="client">The client API wrapper.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Utility class methods will throw if arguments are invalid.")]
        public static DateTime GetVersion(FormsManager client, string identityFqn)
        {
            return GetVersion(client, identityFqn, out _);
        }

        /// <summary>
        /// Retrieves the last known <see cref="DateTime"/> the user's access control list (roles and runtime permissions) has changed.
        /// </summary>
        /// <param name="client">The client API wrapper.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Utility class methods will throw if arguments are invalid.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1801:Review unused parameters", MessageId = "isSpecific", Justification = "Not fully implemented; this is future use.")]
        public static DateTime GetVersion(FormsManager client, string identityFqn, out bool isSpecific)
        {
            // This check reads the field, so a provider set to null makes every versioned lookup
            // fail here.
            if (_userVersions == null)
            {
                throw new InvalidOperationException(Resources.ErrorCacheNotInitialized);
            }

            if (_userVersions.IsExpired)
            {
                // Refreshes synchronously (waitFor true) so the lookups below see current
                // versions. Updated may fire during this call and purge instances.
                _userVersions.Update(true, () => client.GetUserVersions());
            }

            var version = default(DateTime);
            isSpecific = false;

            // A null FQN skips the per-user lookup and always yields the non-specific version.
            if (identityFqn != null)
            {
                version = _userVersions[identityFqn];
                isSpecific = version != default(DateTime);
            }

            if (isSpecific)
            {
                return version;
            }

            return _userVersions[string.Empty];
        }

        /// <summary>
        /// Gets a composite cache key based on version and container.
        /// </summary>
        private static Tuple<DateTime, string> GetCacheKey(FormsManager api, DateTime version)
        {
            // Features are loaded once, using the given client, before the key is built.
            if (!ManagementFeatures.Initialized())
            {
                ManagementFeatures.EnsureFeatures(api);
            }

            if (!ManagementFeatures.SystemTranslationEnabled())
            {
                // The result of this call is not used. The key's string part is always empty, so
                // instances differ only by version.
                ManagementFeatures.UserTranslationEnabled();
            }

            // Example: version 2020-01-01 gives key (2020-01-01, ""). Users who share a version
            // also share an instance.
            return new Tuple<DateTime, string>(version, string.Empty);
        }

        #endregion Static Methods

        #region Static Theme Methods

        /// <summary>
        /// Gets the theme collection.
        /// </summary>
        /// <returns>A <see cref="SourceCode.Forms.Management.ThemeCollection" /> if the cache is enabled; otherwise <c>null</c>.</returns>
        internal static ThemeCollection GetThemes()
        {
            if (ThemeCacheConfiguration.Enabled)
            {
                return Themes.Item;
            }

            return null;
        }

        /// <summary>
        /// Sets the theme collection.
        /// </summary>
        internal static void SetThemes(ThemeCollection value)
        {
            if (ThemeCacheConfiguration.Enabled)
            {
                // Null is rejected only while the cache is enabled. When it is disabled, any value
                // is silently ignored.
                ThrowHelper.CheckNull(nameof(value), value);
                Themes.Item = value;
            }
        }

        #endregion Static Theme Methods

        #region Static Form Methods

        /// <summary>
        /// Gets the form definition.
        /// </summary>
        /// <returns>The cached form definition if the cache is enabled; otherwise <c>null</c>.</returns>
        internal static string GetFormDefinition(FormsManager client, Guid guid, int version, bool applyGlobalRules)
        {
            if (FormDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckEmpty(nameof(guid), guid);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.FormDefinitionByGuidCache[guid];
                    if (form != null)
                    {
                        // Both the version and the global-rules flag are part of the key, so each
                        // combination is cached as a separate string. A missing combination
                        // returns null.
                        form.TryGetValue(new Key<int, bool>(version, applyGlobalRules), out string value);
                        return value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the form definition.
        /// </summary>
        /// <returns>The cached form definition if the cache is enabled; otherwise <c>null</c>.</returns>
        internal static string GetFormDefinition(FormsManager client, string name, int version, bool applyGlobalRules)
        {
            if (FormDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckNullOrEmpty(nameof(name), name);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.FormDefinitionByNameCache[name];
                    if (form != null)
                    {
                        form.TryGetValue(new Key<int, bool>(version, applyGlobalRules), out string value);
                        return value;
                    }
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Sets the form definition.
        /// </summary>
        internal static void SetFormDefinition(FormsManager client, Guid guid, int version, bool applyGlobalRules, string value)
        {
            if (FormDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckNull("client.User", client.User);
                ThrowHelper.CheckEmpty(nameof(guid), guid);
                ThrowHelper.CheckNullOrEmpty(nameof(value), value);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    // Fetch or create the per-guid dictionary, then write it back so a newly
                    // created dictionary is stored in the cache.
                    var form = instance.FormDefinitionByGuidCache[guid] ?? new Dictionary<Key<int, bool>, string>();
                    form[new Key<int, bool>(version, applyGlobalRules)] = value;
                    instance.FormDefinitionByGuidCache[guid] = form;
                }
            }
        }

        /// <summary>
        /// Sets the form definition.
        /// </summary>
        internal static void SetFormDefinition(FormsManager client, string name, int version, bool applyGlobalRules, string value)
        {
            if (FormDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckNull("client.User", client.User);
                ThrowHelper.CheckNullOrEmpty(nameof(name), name);
                ThrowHelper.CheckNullOrEmpty(nameof(value), value);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.FormDefinitionByNameCache[name] ?? new Dictionary<Key<int, bool>, string>();
                    form[new Key<int, bool>(version, applyGlobalRules)] = value;
                    instance.FormDefinitionByNameCache[name] = form;
                }
            }
        }

        #endregion Static Form Methods

        #region Static Style Profile Methods

        /// <summary>
        /// Gets the style profile definition.
        /// </summary>
        /// <returns>The cached style profile definition if the cache is enabled; otherwise <c>null</c>.</returns>
        internal static string GetStyleProfileDefinition(FormsManager client, Guid guid, int version)
        {
            if (StyleProfileDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckEmpty(nameof(guid), guid);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.StyleProfileDefinitionByGuidCache[guid];
                    if (form != null)
                    {
                        // Style profiles have no global-rules variant, so false is always used and
                        // the key matches the one written by SetStyleProfileDefinition.
                        form.TryGetValue(new Key<int, bool>(version, false), out string value);
                        return value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the style profile definition.
        /// </summary>
        /// <returns>The cached style profile definition if the cache is enabled; otherwise <c>null</c>.</returns>
        internal static string GetStyleProfileDefinition(FormsManager client, string name, int version)
        {
            if (StyleProfileDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckNullOrEmpty(nameof(name), name);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.StyleProfileDefinitionByNameCache[name];
                    if (form != null)
                    {
                        form.TryGetValue(new Key<int, bool>(version, false), out string value);
                        return value;
                    }
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Sets the style profile definition.
        /// </summary>
        internal static void SetStyleProfileDefinition(FormsManager client, Guid guid, int version, string value)
        {
            if (StyleProfileDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckNull("client.User", client.User);
                ThrowHelper.CheckEmpty(nameof(guid), guid);
                ThrowHelper.CheckNullOrEmpty(nameof(value), value);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.StyleProfileDefinitionByGuidCache[guid] ?? new Dictionary<Key<int, bool>, string>();
                    form[new Key<int, bool>(version, false)] = value;
                    instance.StyleProfileDefinitionByGuidCache[guid] = form;
                }
            }
        }

        /// <summary>
        /// Sets the style profile definition.
        /// </summary>
        internal static void SetStyleProfileDefinition(FormsManager client, string name, int version, string value)
        {
            if (StyleProfileDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckNull("client.User", client.User);
                ThrowHelper.CheckNullOrEmpty(nameof(name), name);
                ThrowHelper.CheckNullOrEmpty(nameof(value), value);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.StyleProfileDefinitionByNameCache[name] ?? new Dictionary<Key<int, bool>, string>();
                    form[new Key<int, bool>(version, false)] = value;
                    instance.StyleProfileDefinitionByNameCache[name] = form;
                }
            }
        }

        #endregion Static Style Profile Methods

        #region Static View Methods

        /// <summary>
        /// Gets the view definition.
        /// </summary>
        /// <returns>The cached view definition if the cache is enabled; otherwise <c>null</c>.</returns>
        internal static string GetViewDefinition(FormsManager client, Guid guid, int version, bool applyGlobalRules)
        {
            if (ViewDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckEmpty(nameof(guid), guid);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.ViewDefinitionByGuidCache[guid];
                    if (form != null)
                    {
                        form.TryGetValue(new Key<int, bool>(version, applyGlobalRules), out string value);
                        return value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the view definition.
        /// </summary>
        /// <returns>The cached view definition if the cache is enabled; otherwise <c>null</c>.</returns>
        internal static string GetViewDefinition(FormsManager client, string name, int version, bool applyGlobalRules)
        {
            if (ViewDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckNullOrEmpty(nameof(name), name);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.ViewDefinitionByNameCache[name];
                    if (form != null)
                    {
                        form.TryGetValue(new Key<int, bool>(version, applyGlobalRules), out string value);
                        return value;
                    }
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Sets the view definition.
        /// </summary>
        internal static void SetViewDefinition(FormsManager client, Guid guid, int version, bool applyGlobalRules, string value)
        {
            if (ViewDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckNull("client.User", client.User);
                ThrowHelper.CheckEmpty(nameof(guid), guid);
                ThrowHelper.CheckNullOrEmpty(nameof(value), value);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.ViewDefinitionByGuidCache[guid] ?? new Dictionary<Key<int, bool>, string>();
                    form[new Key<int, bool>(version, applyGlobalRules)] = value;
                    instance.ViewDefinitionByGuidCache[guid] = form;
                }
            }
        }

        /// <summary>
        /// Sets the view definition.
        /// </summary>
        internal static void SetViewDefinition(FormsManager client, string name, int version, bool applyGlobalRules, string value)
        {
            if (ViewDefinitionCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(client), client);
                ThrowHelper.CheckNull("client.User", client.User);
                ThrowHelper.CheckNullOrEmpty(nameof(name), name);
                ThrowHelper.CheckNullOrEmpty(nameof(value), value);
                var instance = GetInstance(client);
                if (instance != null)
                {
                    var form = instance.ViewDefinitionByNameCache[name] ?? new Dictionary<Key<int, bool>, string>();
                    form[new Key<int, bool>(version, applyGlobalRules)] = value;
                    instance.ViewDefinitionByNameCache[name] = form;
                }
            }
        }

        #endregion Static View Methods

        #region Static Control Type Methods

        /// <summary>
        /// Gets the control types.
        /// </summary>
        /// <returns>A <see cref="SourceCode.Forms.Management.ControlTypeExplorer" /> if the cache is enabled; otherwise <c>null</c>.</returns>
        internal static ControlTypeExplorer GetControlTypes(string key)
        {
            if (ControlTypeCacheConfiguration.Enabled)
            {
                return ControlTypes[key];
            }

            return null;
        }

        /// <summary>
        /// Sets the control types.
        /// </summary>
        internal static void SetControlTypes(string key, ControlTypeExplorer explorer)
        {
            if (ControlTypeCacheConfiguration.Enabled)
            {
                ThrowHelper.CheckNull(nameof(explorer), explorer);
                ControlTypes[key] = explorer;
                // Every write resets the absolute expiry of the whole control type cache, not just
                // this key.
                ControlTypes.Expires = ControlTypes.Configuration.AbsoluteExpiration;
            }
        }

        /// <summary>
        /// Clears the control types cache.
        /// </summary>
        public static void ClearControlTypes()
        {
            ControlTypes.Clear();
        }

        #endregion Static Control Type Methods
    }
}
