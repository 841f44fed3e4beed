/*
 * Describes a named field category that carries one string value attribute and is held in a
 * FieldCategoryCollection.
 */
using System.Configuration;

namespace SourceCode.Configuration
{
  public sealed class FieldCategoryElement : NamedElement
  {
    public FieldCategoryElement() : base()
    {
    }

    /// <summary>
    /// The base constructor stores the name before Value is set.
    /// </summary>
    public FieldCategoryElement(string name, string value) : base(name)
    {
      this.Value = value;
    }

    [ConfigurationProperty("value")]
    public string Value
    {
      get
      {
        return (string)this["value"];
      }
      set
      {
        this["value"] = value;
      }
    }
  }
}
