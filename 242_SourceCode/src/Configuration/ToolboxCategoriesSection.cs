/*
 * Exposes a configuration section whose unnamed default collection holds toolboxCategory elements,
 * each of which may nest further categories.
 */
using System.Configuration;

namespace SourceCode.Configuration
{
  public sealed class ToolboxCategoriesSection : ConfigurationSection
  {
    public ToolboxCategoriesSection() : base()
    {
    }

    [ConfigurationProperty("", IsDefaultCollection = true)]
    public ToolboxCategoryCollection ToolboxCategories
    {
      get
      {
        return (ToolboxCategoryCollection)this[string.Empty];
      }
    }
  }
}
