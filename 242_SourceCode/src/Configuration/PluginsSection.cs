/*
 * Exposes a configuration section whose unnamed default collection holds plugin elements, reached
 * through the Plugins property.
 */
using System.Configuration;

namespace SourceCode.Configuration
{
  public sealed class PluginsSection : ConfigurationSection
  {
    public PluginsSection() : base()
    {
    }

    [ConfigurationProperty("", IsDefaultCollection = true)]
    public PluginCollection Plugins
    {
      get
      {
        return (PluginCollection)this[string.Empty];
      }
    }
  }
}
