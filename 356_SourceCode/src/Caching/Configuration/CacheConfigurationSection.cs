using System.Configuration;

namespace SourceCode.Caching.Configuration
{
  /// <summary>
  /// Represents the cache element
  /// </summary>
  public class CacheConfigurationSection : ConfigurationSection
  {
    /// <summary>
    /// Gets the settings.
    /// </summary>
    /// <value>The settings.</value>
    [ConfigurationProperty("settings", IsDefaultCollection = true)]
    public CacheConfigurationSettingsCollection Settings
    {
      // Named entries sit directly inside the section without a wrapping element, because this is
      // the default collection.
      get { return (CacheConfigurationSettingsCollection)base["settings"]; }
    }
  }
}
