namespace SourceCode.Sync.Providers.SP.Net
{
  /// <summary>
  ///   The site scope flag that was specified when InitializeContext was called.
  /// </summary>
  /// <remarks>
  ///   This is normally used in situations where it is useful to only support querying changes on a specific scope such as on the current site only.
  /// </remarks>
  public enum ChangeScope
  {
    /// <summary>
    ///   Indicates that the scope is scope that contains all content databases for the current logical farm.
    /// </summary>
    ContentDatabase,

    /// <summary>
    ///   Indicates that the scope is a site collection.
    /// </summary>
    SiteCollection,

    /// <summary>
    ///   Indicates that the scope is on a site.
    /// </summary>
    Site,

    /// <summary>
    ///   Indicates that the scope is on a list.
    /// </summary>
    List
  }
}
