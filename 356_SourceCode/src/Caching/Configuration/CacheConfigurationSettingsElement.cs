using System;
using System.Configuration;

namespace SourceCode.Caching.Configuration
{
  /// <summary>
  /// One named group of cache settings; each attribute is nullable so that a missing attribute can
  /// fall back to the code's values.
  /// </summary>
  public class CacheConfigurationSettingsElement : ConfigurationElement
  {
    /// <summary>
    /// Gets or sets the settings name, uniquely identifier for the settings.
    /// </summary>
    /// <value>The settings name.</value>
    [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
    public string Name
    {
      get
      {
        return (string)this["name"];
      }

      set
      {
        this["name"] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="CacheConfigurationSettingsElement"/> is enabled.
    /// </summary>
    /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
    [ConfigurationProperty("enabled")]
    public bool? Enabled
    {
      get
      {
        return (bool?)this["enabled"];
      }

      set
      {
        this["enabled"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the capacity.
    /// </summary>
    /// <value>The capacity.</value>
    [ConfigurationProperty("capacity")]
    public int? Capacity
    {
      get
      {
        return (int?)this["capacity"];
      }

      set
      {
        this["capacity"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the check expired interval.
    /// </summary>
    /// <value>The check expired interval.</value>
    [ConfigurationProperty("checkExpiredInterval")]
    public TimeSpan? CheckExpiredInterval
    {
      // Read as a TimeSpan string from config, for example "00:05:00" for five minutes.
      get
      {
        return (TimeSpan?)this["checkExpiredInterval"];
      }

      set
      {
        this["checkExpiredInterval"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the initial duration.
    /// </summary>
    /// <value>The initial duration.</value>
    [ConfigurationProperty("initialDuration")]
    public TimeSpan? InitialDuration
    {
      get
      {
        return (TimeSpan?)this["initialDuration"];
      }

      set
      {
        this["initialDuration"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the sliding duration.
    /// </summary>
    /// <value>The sliding duration.</value>
    [ConfigurationProperty("slidingDuration")]
    public TimeSpan? SlidingDuration
    {
      get
      {
        return (TimeSpan?)this["slidingDuration"];
      }

      set
      {
        this["slidingDuration"] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [trace enabled].
    /// </summary>
    /// <value><c>true</c> if [trace enabled]; otherwise, <c>false</c>.</value>
    [ConfigurationProperty("traceEnabled")]
    public bool? TraceEnabled
    {
      get
      {
        return (bool?)this["traceEnabled"];
      }

      set
      {
        this["traceEnabled"] = value;
      }
    }
  }
}
