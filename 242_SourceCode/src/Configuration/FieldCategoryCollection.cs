namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines a collection of elements within a field categories configuration section.
  /// </summary>
  public sealed class FieldCategoryCollection : NamedElementCollectionBase<FieldCategoryElement>
  {
    /// <summary>
    /// Gets the name used to identify this collection of elements in the configuration file.
    /// </summary>
    protected override string ElementName
    {
      // Child elements of the field categories section must be named fieldCategory.
      get { return "fieldCategory"; }
    }
  }
}
