/*
 * Holds one cache's settings, read from the application's appSettings under a prefix with
 * code-supplied defaults, and derives expiry times from them. The static helpers turn appSettings
 * strings into booleans, clamped integers, Guids and enums; Cache also calls them directly for its
 * global settings.
 */
using System;
using System.Configuration;

namespace SourceCode.Forms.Client.Caching
{
	internal class CacheConfiguration
	{
		private bool _enabled;

		#region -- Construction/Destruction --

		/// <summary>
		/// Shorthand: the prefix is the key format plus ".Cache", enabled by default, no sliding
		/// duration, normal priority, per-item expiration and tracing off.
		/// </summary>
		public CacheConfiguration(string cacheKeyFormat, TimeSpan defaultInitialDuration)
			: this(cacheKeyFormat, cacheKeyFormat + ".Cache", true, defaultInitialDuration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, true, false)
		{
		}

		public CacheConfiguration(string cacheKeyFormat, string configurationPrefix, bool defaultEnabled, TimeSpan defaultInitialDuration, TimeSpan defaultSlidingDuration, CacheItemPriority defaultPriority, bool perItemExpiration, bool defaultTraceEnabled, bool localize = false)
		{
			CacheKeyFormat = cacheKeyFormat;
			Enabled = GetBoolean(configurationPrefix + ".Enabled", defaultEnabled);

			// -2 marks "not configured", so a configured 0 or -1 is kept; "60" gives 60 seconds,
			// and no setting gives the default.
			int initial = GetInt32(configurationPrefix + ".InitialDuration", -2);
			InitialDuration = (initial != -2) ? TimeSpan.FromSeconds(initial) : defaultInitialDuration;

			int sliding = GetInt32(configurationPrefix + ".SlidingDuration", -2);
			SlidingDuration = (sliding != -2) ? TimeSpan.FromSeconds(sliding) : defaultSlidingDuration;

			Priority = GetEnum(configurationPrefix + ".Priority", defaultPriority);
			PerItemExpiration = perItemExpiration;
			TraceEnabled = GetBoolean(configurationPrefix + ".TraceEnabled", defaultTraceEnabled);
			Localize = localize;
		}

		#endregion
		#region -- Public Properties --

		public TimeSpan InitialDuration { get; set; }

		/// <summary>
		/// Uses the initial duration when positive, else the sliding one, added to the current
		/// local time; with neither it never expires. Example: initial 0 and sliding 300 seconds
		/// gives now plus five minutes.
		/// </summary>
		public DateTime AbsoluteExpiration
		{
			get
			{
				if (InitialDuration.Ticks > 0)
					return DateTime.Now.Add(InitialDuration);
				if (SlidingDuration.Ticks > 0)
					return DateTime.Now.Add(SlidingDuration);
				return DateTime.MaxValue;
			}
		}

		public string CacheKeyFormat { get; set; }

		public bool PerItemExpiration { get; set; }

		public bool Enabled
		{
			get { return _enabled; }
			// Raises OnEnabledChanged with a null sender on every assignment, even when the value
			// is unchanged.
			set
			{
				_enabled = value;
				if (OnEnabledChanged != null)
					OnEnabledChanged.Invoke(null, EventArgs.Empty);
			}
		}

		public bool Localize { get; set; }

		public CacheItemPriority Priority { get; set; }

		public TimeSpan SlidingDuration { get; set; }

		/// <summary>
		/// Returns DateTime.MinValue when there is no positive sliding duration.
		/// </summary>
		public DateTime SlidingExpiration
		{
			get
			{
				if (SlidingDuration.Ticks > 0)
					return DateTime.Now.Add(SlidingDuration);
				return DateTime.MinValue;
			}
		}

		internal bool TraceEnabled { get; set; }

		#endregion
		#region -- Private Statics --

		internal static string GetString(string key, string defaultValue)
		{
			return ConfigurationManager.AppSettings[key] ?? defaultValue;
		}

		internal static bool GetBoolean(string key, bool defaultValue)
		{
			bool result = defaultValue;
			// A missing, empty or unparsable value, anything other than true or false in any case,
			// gives the default.
			if (!bool.TryParse(GetString(key, string.Empty), out result))
				result = defaultValue;

			return result;
		}

		internal static int GetInt32(string key, int defaultValue)
		{
			return GetInt32(key, defaultValue, int.MinValue, int.MaxValue);
		}

		/// <summary>
		/// Clamps a parsed value into [minValue, maxValue]; a missing or empty value returns
		/// defaultValue unclamped, and a non-integer makes Int32.Parse throw.
		/// </summary>
		internal static int GetInt32(string key, int defaultValue, int minValue, int maxValue)
		{
			int result = defaultValue;

			string value = GetString(key, string.Empty);
			if (!String.IsNullOrEmpty(value))
			{
				result = Int32.Parse(value);
				if (result < minValue)
					result = minValue;
				if (result > maxValue)
					result = maxValue;
			}

			return result;
		}

		internal static Guid GetGuid(string key, Guid defaultValue)
		{
			Guid result = defaultValue;

			string value = GetString(key, string.Empty);
			if (!String.IsNullOrEmpty(value))
				result = new Guid(value);

			return result;
		}

		/// <summary>
		/// Parses names ignoring case; T must be an enum, and an unknown name makes Enum.Parse
		/// throw.
		/// </summary>
		internal static T GetEnum<T>(string key, T defaultValue)
		{
			Type enumType = typeof(T);
			if (!enumType.IsEnum)
				throw new ArgumentException(Resources.ErrorArgumentTypeShouldBeAnEnum, "defaultValue");

			T result = defaultValue;

			string value = GetString(key, string.Empty);
			if (!String.IsNullOrEmpty(value))
				result = (T)Enum.Parse(enumType, value, true);

			return result;
		}
		#endregion

		internal event EventHandler OnEnabledChanged;
	}
}
