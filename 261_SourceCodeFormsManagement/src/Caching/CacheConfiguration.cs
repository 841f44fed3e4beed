namespace SourceCode.Forms.Management.Caching
{
    using System;
    using System.Configuration;

    /// <summary>
    /// Represents cache and cache item configuration.
    /// </summary>
    internal class CacheConfiguration
    {
        /// <summary>
        /// A local backing member for the enabled property.
        /// </summary>
        private bool _enabled;

        #region Public Events
        /// <summary>
        ///  This event is fired whenever the Enabled property is set.
        /// </summary>
        internal event EventHandler OnEnabledChanged;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheConfiguration"/> class for use with sliding cachables, 
        /// setting the cache expiration clock to a default value.
        /// </summary>
        /// <param name="cacheKeyFormat">The cache key format.</param>
        /// <param name="defaultInitialDuration">The default tiem the cache is faulted out after.</param>
        public CacheConfiguration(string cacheKeyFormat, TimeSpan defaultInitialDuration) :
            this(cacheKeyFormat, cacheKeyFormat + ".Cache", true, defaultInitialDuration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, true, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheConfiguration"/> class.
        /// </summary>
        /// <param name="cacheKeyFormat">The cache key format.</param>
        /// <param name="configurationPrefix">The cache configuration prefix used to read app.config keys.</param>
        /// <param name="defaultEnabled">Whether this cache is enabled by default.</param>
        /// <param name="defaultInitialDuration">The default initial duration for this cache instance.</param>
        /// <param name="defaultSlidingDuration">The default sliding duration for this cache instance.</param>
        /// <param name="defaultPriority">The default priority for this cache instance.</param>
        /// <param name="perItemExpiration">Whether this cache instance supports per-item expiration.</param>
        /// <param name="defaultTraceEnabled">Indicates whether tracing for this cache instance is enabled by default.</param>
        /// <param name="localize">Indicates whether this cache instance is locale-aware.</param>
        public CacheConfiguration(string cacheKeyFormat, string configurationPrefix, bool defaultEnabled, TimeSpan defaultInitialDuration, TimeSpan defaultSlidingDuration, CacheItemPriority defaultPriority, bool perItemExpiration, bool defaultTraceEnabled, bool localize = false)
        {
            // Setting keys are the prefix plus a suffix. For example, prefix "X.Cache" reads
            // "X.Cache.Enabled", "X.Cache.InitialDuration" and so on. The short constructor uses
            // cacheKeyFormat + ".Cache" as the prefix, with caching enabled, no sliding, Normal
            // priority, per-item expiration and tracing off.
            CacheKeyFormat = cacheKeyFormat;

            // Enabled
            Enabled = GetBoolean(configurationPrefix + ".Enabled", defaultEnabled);

            // InitialDuration
            const int NotFound = -2;
            // The -2 sentinel separates a missing setting from a configured one; a configured
            // value of exactly -2 also falls back to the default. Values are in seconds, so "300"
            // becomes 5 minutes. Zero or negative values mean no initial duration in
            // AbsoluteExpiration.
            int initialDurationSeconds = GetInt32(configurationPrefix + ".InitialDuration", NotFound);
            InitialDuration = initialDurationSeconds == NotFound ? defaultInitialDuration : TimeSpan.FromSeconds(initialDurationSeconds);

            // SlidingDuration
            int slidingDurationSeconds = GetInt32(configurationPrefix + ".SlidingDuration", NotFound);
            // Same sentinel rule as InitialDuration. Zero or negative values disable sliding
            // renewal.
            SlidingDuration = slidingDurationSeconds == NotFound ? defaultSlidingDuration : TimeSpan.FromSeconds(slidingDurationSeconds);

            // Priority
            Priority = GetEnum<CacheItemPriority>(configurationPrefix + ".Priority", defaultPriority);

            // PerItem
            PerItemExpiration = perItemExpiration;

            // Tracing is read last and does not depend on the other settings.
            TraceEnabled = GetBoolean(configurationPrefix + ".TraceEnabled", defaultTraceEnabled);
            Localize = localize;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the initial tiem the cache item should be cached for.
        /// </summary>
        public TimeSpan InitialDuration { get; set; }

        /// <summary>
        /// Gets the cache expiration time.
        /// </summary>
        public DateTime AbsoluteExpiration
        {
            get
            {
                // Precedence is: initial duration if positive, else sliding duration if positive,
                // else never expire. For example, with Initial 0 and Sliding 120 s, expiry is now
                // + 2 minutes.
                if (InitialDuration.Ticks <= 0)
                {
                    if (SlidingDuration.Ticks <= 0)
                    {
                        return DateTime.MaxValue;
                    }
                    return DateTime.Now.Add(SlidingDuration);
                }
                return DateTime.Now.Add(InitialDuration);
            }
        }

        /// <summary>
        /// Gets or sets the cache key format.
        /// </summary>
        public string CacheKeyFormat { get; set; }

        /// <summary>
        /// Gets or sets whether this cache instance supports per-item or per-cache expiration.
        /// </summary>
        public bool PerItemExpiration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item is enabled for caching.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                _enabled = value;
                // The sender is null. The event fires on every set, even when the value is
                // unchanged, including the assignment in the constructor.
                if (OnEnabledChanged != null)
                {
                    OnEnabledChanged(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the item is locale-aware in the cache.
        /// </summary>
        public bool Localize { get; set; }

        /// <summary>
        /// Gets or sets the priority for caching this item. This value helps in freeing
        /// up resources when they are requested by the system.
        /// </summary>
        public CacheItemPriority Priority { get; set; }

        /// <summary>
        /// Gets or sets the sliding tiem the cache item should be cached for.
        /// </summary>
        public TimeSpan SlidingDuration { get; set; }

        /// <summary>
        /// Gets the sliding expiration used for a cached object.
        /// </summary>
        public DateTime SlidingExpiration
        {
            get
            {
                // DateTime.MinValue is returned so that "sliding > expires" comparisons never
                // extend an expiry.
                if (SlidingDuration.Ticks <= 0)
                {
                    // sliding expiration is disabled
                    return DateTime.MinValue;
                }
                return DateTime.Now.Add(SlidingDuration);
            }
        }

        /// <summary>
        /// Gets or sets whether tracing for this cache instance is enabled.
        /// </summary>
        internal bool TraceEnabled { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Gets a string value from app.config, or the supplied default if not present.
        /// </summary>
        /// <param name="key">The config key name.</param>
        /// <param name="defaultValue">The default value to return.</param>
        /// <returns>The app.config value or the supplied default.</returns>
        internal static string GetString(string key, string defaultValue)
        {
            // A missing key yields the default. A key that is present but empty is returned as an
            // empty string.
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        /// <summary>
        /// Gets a boolean value from app.config, or the supplied default if not present.
        /// </summary>
        /// <param name="key">The config key name.</param>
        /// <param name="defaultValue">The default value to return.</param>
        /// <returns>The app.config value or the supplied default.</returns>
        internal static bool GetBoolean(string key, bool defaultValue)
        {
            // bool.TryParse accepts "true" or "false" in any case; any other text, or an empty
            // string, gives the default.
            if (!bool.TryParse(GetString(key, string.Empty), out var value))
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Gets an int32 value from app.config, or the supplied default if not present.
        /// </summary>
        ///  <param name="key">The config key name.</param>
        /// <param name="defaultValue">The default value to return.</param>
        /// <returns>The app.config value or the supplied default.</returns>
        internal static int GetInt32(string key, int defaultValue)
        {
            return GetInt32(key, defaultValue, int.MinValue, int.MaxValue);
        }

        /// <summary>
        /// Gets an int32 value from app.config, or the supplied default if not present.
        /// </summary>
        ///  <param name="key">The config key name.</param>
        /// <param name="defaultValue">The default value to return.</param>
        /// <param name="minValue">A minimum value to constrain to.</param>
        /// <param name="maxValue">A maximum value to constrain to.</param>
        /// <returns>The app.config value or the supplied default.</returns>
        internal static int GetInt32(string key, int defaultValue, int minValue, int maxValue)
        {
            var value = defaultValue;
            var configValue = GetString(key, string.Empty);
            if (!string.IsNullOrEmpty(configValue))
            {
                // Only non-empty text is parsed. int.Parse throws FormatException or
                // OverflowException on bad text. The result is then clamped; for example, with min
                // 0 and max 10, a setting of "15" gives 10.
                value = int.Parse(configValue);
                if (value < minValue)
                {
                    value = minValue;
                }

                if (value > maxValue)
                {
                    value = maxValue;
                }
            }

            return value;
        }

        /// <summary>
        /// Gets a GUID value from app.config, or the supplied default if not present.
        /// </summary>
        ///  <param name="key">The config key name.</param>
        /// <param name="defaultValue">The default value to return.</param>
        /// <returns>The app.config value or the supplied default.</returns>
        internal static Guid GetGuid(string key, Guid defaultValue)
        {
            var value = defaultValue;
            var configValue = GetString(key, string.Empty);
            if (!string.IsNullOrEmpty(configValue))
            {
                // The Guid constructor throws FormatException if the text is not a GUID.
                value = new Guid(configValue);
            }

            return value;
        }

        /// <summary>
        /// Gets an enum value from app.config, or the supplied default if not present.
        /// </summary>
        /// <typeparam name="T">The enum type.</typeparam>
        /// <param name="key">The config key name.</param>
        /// <param name="defaultValue">The default value to return.</param>
        /// <returns>The app.config value or the supplied default.</returns>
        internal static T GetEnum<T>(string key, T defaultValue)
        {
            // The enum type is taken from the boxed default, so defaultValue must not be null.
            var enumType = defaultValue.GetType();
            var value = defaultValue;
            var configValue = GetString(key, string.Empty);
            if (!string.IsNullOrEmpty(configValue))
            {
                // The parse ignores case. An unknown name throws ArgumentException, while a
                // numeric string is accepted even when it matches no defined member.
                value = (T)Enum.Parse(enumType, configValue, true);
            }
            
            return value;
        }
        #endregion
    }
}
