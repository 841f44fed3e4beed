using System.Configuration;

namespace SourceCode.Caching.Configuration
{
  /// <summary>
  /// A collection of configuration settings.
  /// </summary>
  [ConfigurationCollection(typeof(CacheConfigurationSettingsElement))]
  public class CacheConfigurationSettingsCollection : ConfigurationElementCollection
  {
    /// <summary>
    /// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"></see>.
    /// </summary>
    /// <returns>
    /// A new <see cref="T:System.Configuration.ConfigurationElement"></see>.
    /// </returns>
    protected override ConfigurationElement CreateNewElement()
    {
      // Each child element of the collection is read into one settings element.
      return new CacheConfigurationSettingsElement();
    }

    /// <summary>
    /// Gets the <see cref="SourceCode.Caching.Configuration.CacheConfigurationSettingsElement"/> with the specified name.
    /// </summary>
    public CacheConfigurationSettingsElement this[string name]
    {
      // Lookup by name; an unknown name yields null, which the settings constructor treats as no
      // config entry.
      get { return (CacheConfigurationSettingsElement)BaseGet(name); }
    }

    /// <summary>
    /// Adds the specified settings element.
    /// </summary>
    /// <param name="settingsElement">The settings element.</param>
    public void Add(CacheConfigurationSettingsElement settingsElement)
    {
      // Elements are keyed by Name, so adding a second element with the same name is handled by
      // the base collection's duplicate rules.
      BaseAdd(settingsElement);
    }

    /// <summary>
    /// Removes the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    public void Remove(string name)
    {
      BaseRemove(name);
    }

    /// <summary>
    /// When overridden in a derived class, gets the element key for a specified configuration element when overridden in a derived class.
    /// </summary>
    /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"></see> to return the key for.</param>
    /// <returns>
    /// An <see cref="T:System.Object"></see> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement></see>.
    /// </returns>
    protected override object GetElementKey(ConfigurationElement element)
    {
      // The Name attribute is the key, so settings entries are unique by name.
      CacheConfigurationSettingsElement settings = element as CacheConfigurationSettingsElement;

      if (settings != null)
      {
        return settings.Name;
      }

      return null;
    }
  }
}
