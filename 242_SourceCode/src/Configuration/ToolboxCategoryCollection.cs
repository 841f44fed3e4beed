namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines a collection of elements within a tool box categories configuration section.
  /// </summary>
  public sealed class ToolboxCategoryCollection : NamedElementCollectionBase<ToolboxCategoryElement>
  {
    /// <summary>
    /// Gets the name used to identify this collection of elements in the configuration file.
    /// </summary>
    protected override string ElementName
    {
      // Child elements of a toolbox categories collection, at any depth, must be named
      // toolboxCategory.
      get { return "toolboxCategory"; }
    }
  }
}
