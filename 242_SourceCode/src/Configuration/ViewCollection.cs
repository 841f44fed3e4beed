namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// A collection of views within the view configuration section.
  /// </summary>
  public sealed class ViewCollection : NamedElementCollectionBase<ViewElement>
  {
    /// <summary>
    /// Gets the name used to identify this collection of elements in the configuration file.
    /// </summary>
    protected override string ElementName
    {
      // Child elements of the views collection must be named view.
      get { return "view"; }
    }
  }
}
