using System;
using System.Configuration;

namespace SourceCode.Caching
{
  /// <summary>
  /// Cache configuration options.
  /// </summary>
  public class CacheSettings : ICacheSettings
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CacheSettings"/> class.
    /// </summary>
    public CacheSettings()
    {
      // Settings built directly are enabled; other values keep their type defaults, so capacity 0
      // means unlimited.
      this.Enabled = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CacheSettings"/> class.
    /// </summary>
    /// <param name="settingsName">The name of the settings in config file.</param>
    /// <param name="enabled">if set to <c>true</c> [enabled].</param>
    /// <param name="capacity">The capacity.</param>
    /// <param name="expiredInterval">The expired interval.</param>
    /// <param name="initualDuration">Duration of the initual.</param>
    /// <param name="slidingDuration">Duration of the sliding.</param>
    /// <param name="traceEnabled">if set to <c>true</c> [trace enabled].</param>
    public CacheSettings(string settingsName = null, bool enabled = true, int capacity = 0, int expiredInterval = 0, int initualDuration = 0, int slidingDuration = 0, bool traceEnabled = false)
      : this(settingsName, enabled, capacity, TimeSpan.FromSeconds(expiredInterval), TimeSpan.FromSeconds(initualDuration), TimeSpan.FromSeconds(slidingDuration), traceEnabled)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CacheSettings"/> class.
    /// </summary>
    /// <param name="settingsName">The name of the settings in the config file.</param>
    /// <param name="enabled">if set to <c>true</c> [enabled].</param>
    /// <param name="capacity">The capacity.</param>
    /// <param name="checkExpiredInterval">Duration of the check expired.</param>
    /// <param name="initialDuration">Duration of the initial.</param>
    /// <param name="slidingDuration">Duration of the sliding.</param>
    /// <param name="traceEnabled">if set to <c>true</c> [trace enabled].</param>
    public CacheSettings(string settingsName, bool enabled, int capacity, TimeSpan checkExpiredInterval, TimeSpan initialDuration, TimeSpan slidingDuration, bool traceEnabled)
    {
      Configuration.CacheConfigurationSection cacheSection = null;
      System.Configuration.Configuration configuration = null;

      // In a web request with a virtual path, the web config at the application root is read;
      // otherwise the executable's config file is.
      if (System.Web.HttpContext.Current != null && System.Web.HttpRuntime.AppDomainAppVirtualPath != null)
      {
        configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
      }
      else
      {
        configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      }

      if (configuration != null)
      {
        // The section must be registered as "sourceCode.caching"; a section of another type gives
        // null and the arguments are used.
        cacheSection = configuration.GetSection("sourceCode.caching") as Configuration.CacheConfigurationSection;
      }

      Configuration.CacheConfigurationSettingsElement settings = null;

      if (cacheSection != null)
      {
        settings = cacheSection.Settings[settingsName];
      }

      // With no matching named entry, the constructor arguments are used unchanged.
      if (settings == null)
      {
        this.Enabled = enabled;
        this.Capacity = capacity;
        this.CheckExpiredInterval = checkExpiredInterval;
        this.InitialDuration = initialDuration;
        this.SlidingDuration = slidingDuration;
        this.TraceEnabled = traceEnabled;
      }
      else
      {

        // Each attribute present in config overrides the matching argument; missing ones fall back
        // to it one by one.
        this.Enabled = settings.Enabled.HasValue ? settings.Enabled.Value : enabled;
        this.Capacity = settings.Capacity.HasValue ? settings.Capacity.Value : capacity;
        this.CheckExpiredInterval = settings.CheckExpiredInterval.HasValue ? settings.CheckExpiredInterval.Value : checkExpiredInterval;
        this.InitialDuration = settings.InitialDuration.HasValue ? settings.InitialDuration.Value : initialDuration;
        this.SlidingDuration = settings.SlidingDuration.HasValue ? settings.SlidingDuration.Value : slidingDuration;
        this.TraceEnabled = settings.TraceEnabled.HasValue ? settings.TraceEnabled.Value : traceEnabled;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is enabled.
    /// </summary>
    /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the capacity of the cache.
    /// </summary>
    /// <value>The capacity.</value>
    public int Capacity { get; set; }

    /// <summary>
    /// Gets or sets the check expired interval.
    /// </summary>
    /// <value>The check expired interval.</value>
    public TimeSpan CheckExpiredInterval { get; set; }

    /// <summary>
    /// Gets or sets the initial duration.
    /// </summary>
    /// <value>The initial duration.</value>
    public TimeSpan InitialDuration { get; set; }

    /// <summary>
    /// Gets or sets the sliding duration.
    /// </summary>
    /// <value>The sliding duration.</value>
    public TimeSpan SlidingDuration { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [trace enabled].
    /// </summary>
    /// <value><c>true</c> if [trace enabled]; otherwise, <c>false</c>.</value>
    public bool TraceEnabled { get; set; }
  }
}
