/*
 * Exposes a configuration section whose unnamed default collection holds fieldCategory elements,
 * read through FieldCategories.
 */
using System.Configuration;

namespace SourceCode.Configuration
{
  public sealed class FieldCategoriesSection : ConfigurationSection
  {
    public FieldCategoriesSection()
      : base()
    {
    }

    [ConfigurationProperty("", IsDefaultCollection = true)]
    public FieldCategoryCollection FieldCategories
    {
      get
      {
        // The empty key matches the default collection declared above.
        return (FieldCategoryCollection)this[string.Empty];
      }
    }
  }
}
