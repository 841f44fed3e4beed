using System;
using System.Configuration;
using System.Web;
using System.Web.Caching;

namespace SourceCode.Forms.Caching {
    /// <summary>
    /// Holds cache configuration data, such as the initial duration, and whether sliding expirations are allowed.
    /// </summary>
    internal class CacheConfiguration {
        /// <summary>
        /// Initializes with the given default initial duration, and configuration for [CacheKeyFormat].Cache.*.
        /// </summary>
        public CacheConfiguration(string cacheKeyFormat, TimeSpan defaultInitialDuration)
            : this(cacheKeyFormat, cacheKeyFormat + ".Cache", true, defaultInitialDuration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, HttpCacheability.Server, true, false) {
        }

        /// <summary>
        /// Initializes with the given defaults, overridable through configuration.
        /// </summary>
        public CacheConfiguration(string cacheKeyFormat, string configurationPrefix, bool defaultEnabled, TimeSpan defaultInitialDuration, TimeSpan defaultSlidingDuration, CacheItemPriority defaultPriority, HttpCacheability defaultCacheability, bool perItemExpiration, bool defaultTraceEnabled, bool localize = false) {
            CacheKeyFormat = cacheKeyFormat;

            Enabled = GetBoolean(configurationPrefix + ".Enabled", defaultEnabled);

            var initialDuration = GetInt32(configurationPrefix + ".InitialDuration", -2);
            // -2 acts as the "not configured" marker, so any other value, including 0 or negative,
            // overrides the default. For example, "30" gives 30 seconds.
            InitialDuration = (initialDuration != -2) ? TimeSpan.FromSeconds(initialDuration) : defaultInitialDuration;

            var slidingDuration = GetInt32(configurationPrefix + ".SlidingDuration", -2);
            // Same -2 marker as InitialDuration. A value of 0 or less makes SlidingExpiration
            // return MinValue, which turns sliding off.
            SlidingDuration = (slidingDuration != -2) ? TimeSpan.FromSeconds(slidingDuration) : defaultSlidingDuration;

            Priority = GetEnum(configurationPrefix + ".Priority", defaultPriority);
            Cacheability = GetEnum(configurationPrefix + ".Cacheability", defaultCacheability);

            PerItemExpiration = perItemExpiration;

            TraceEnabled = GetBoolean(configurationPrefix + ".TraceEnabled", defaultTraceEnabled);

            Localize = localize;
        }

        /// <summary>
        /// Raised when <see cref="Enabled"/> has changed (set).
        /// </summary>
        internal event EventHandler OnEnabledChanged;

        #region Public Properties

        /// <summary>
        /// Initial duration of items in the cache before they expire, even with sliding expirations.
        /// </summary>
        public TimeSpan InitialDuration { get; set; }

        /// <summary>
        /// Calculated using <see cref="InitialDuration"/>.
        /// </summary>
        public DateTime AbsoluteExpiration {
            get {
                // The initial duration wins over sliding. With InitialDuration 0 and
                // SlidingDuration 60s, the first expiry is now+60s. With neither set, items never
                // expire.
                if (InitialDuration.Ticks > 0)
                    return DateTime.Now.Add(InitialDuration);

                if (SlidingDuration.Ticks > 0)
                    return DateTime.Now.Add(SlidingDuration);

                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Gets or sets the cache key format.
        /// </summary>
        public string CacheKeyFormat { get; set; }

        /// <summary>
        /// Gets or sets which HTTP cache <see cref="HttpCacheability"/> should be.
        /// </summary>
        public HttpCacheability Cacheability { get; set; }

        /// <summary>
        /// Gets or sets whether the cache can expire each item, or only the entire cache.
        /// </summary>
        public bool PerItemExpiration { get; set; }

        /// <summary>
        /// Gets or sets whether this cache should be used.
        /// </summary>
        public bool Enabled {
            get {
                return _enabled;
            }
            set {
                _enabled = value;

                // Fires on every assignment, even when the value is unchanged. The sender is
                // always null.
                if (OnEnabledChanged != null)
                    OnEnabledChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets if cache should be localized
        /// </summary>
        public bool Localize { get; set; }

        /// <summary>
        /// Gets or sets the cache item priority
        /// </summary>
        public CacheItemPriority Priority { get; set; }

        /// <summary>
        /// Duration of time that should be added to the time an item is accessed when sliding expirations are allowed. Default is <seealso cref="Cache.NoSlidingExpiration"/>.
        /// </summary>
        public TimeSpan SlidingDuration { get; set; }

        /// <summary>
        /// Calculated using <see cref="SlidingDuration"/>.
        /// </summary>
        public DateTime SlidingExpiration {
            get {
                if (SlidingDuration.Ticks > 0)
                    return DateTime.Now.Add(SlidingDuration);

                // MinValue is below any real expiry, so callers comparing with > leave the expiry
                // untouched.
                return DateTime.MinValue;
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Gets or sets whether trace is enabled for this cache.
        /// </summary>
        internal bool TraceEnabled { get; set; }

        #region Methods: Configuration Helpers

        internal static string GetString(string key, string defaultValue) {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        internal static bool GetBoolean(string key, bool defaultValue) {
            var value = defaultValue;

            // A missing or unparsable value, such as "yes", falls back to the default instead of
            // throwing.
            if (!bool.TryParse(GetString(key, string.Empty), out value))
                value = defaultValue;

            return value;
        }

        internal static int GetInt32(string key, int defaultValue) {
            return GetInt32(key, defaultValue, int.MinValue, int.MaxValue);
        }

        internal static int GetInt32(string key, int defaultValue, int minValue, int maxValue) {
            var value = defaultValue;

            var valueText = GetString(key, string.Empty);
            if (!string.IsNullOrEmpty(valueText))
            {
                // Unlike GetBoolean, a malformed number throws FormatException, and an
                // out-of-range one throws OverflowException. Parsed values are clamped to
                // [minValue, maxValue].
                value = int.Parse(valueText);

                if (value < minValue)
                    value = minValue;

                if (value > maxValue)
                    value = maxValue;
            }

            return value;
        }

        internal static Guid GetGuid(string key, Guid defaultValue) {
            var value = defaultValue;

            var valueText = GetString(key, string.Empty);
            if (!string.IsNullOrEmpty(valueText))
                value = new Guid(valueText);

            return value;
        }

        internal static T GetEnum<T>(string key, T defaultValue) {
            T defaultEnum = default(T);
            // Checks the type through default(T). If T is a reference or nullable type, default(T)
            // is null and GetType throws before the enum check.
            var enumType = defaultEnum.GetType();
            if (!enumType.IsEnum)
                throw new ArgumentException(global::Resources.ExceptionHandler.ArgumentTypeShouldBeAnEnum, "defaultValue");

            var value = defaultValue;

            var valueText = GetString(key, string.Empty);
            // Parsing ignores case. An unknown name throws ArgumentException instead of using the
            // default.
            if (!string.IsNullOrEmpty(valueText))
                value = (T)Enum.Parse(enumType, valueText, true);

            return value;
        }

        #endregion
        private bool _enabled;
    }
}
