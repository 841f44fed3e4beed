namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines a collection of plugins within a plugins configuration section.
  /// </summary>
  public sealed class PluginCollection : NamedElementCollectionBase<PluginElement>
  {
    /// <summary>
    /// Gets the name used to identify this collection of elements in the configuration file.
    /// </summary>
    protected override string ElementName
    {
      // Child elements of the plugins section must be named plugin.
      get { return "plugin"; }
    }
  }
}
