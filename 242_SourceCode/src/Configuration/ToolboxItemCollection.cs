namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines a collection of elements within a tool box category.
  /// </summary>
  public sealed class ToolboxItemCollection : NamedElementCollectionBase<ToolboxItemElement>
  {
    /// <summary>
    /// Gets the name used to identify this collection of elements in the configuration file.
    /// </summary>
    protected override string ElementName
    {
      // Child elements of a toolbox item collection must be named toolboxItem.
      get { return "toolboxItem"; }
    }

    public override ConfigurationElementCollectionType CollectionType
    {
      // AddRemoveClearMap allows add, remove and clear elements, so a nested config file can
      // change the inherited item list.
      get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
    }
  }
}
