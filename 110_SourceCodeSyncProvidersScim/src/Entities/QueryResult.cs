namespace SourceCode.Sync.Providers.Scim.Entities
{
  using System.Collections.Generic;

  /// <summary>
  /// Defines a query result.
  /// </summary>
  /// <remarks><see cref="Results"/> is empty by default.</remarks>
  internal class QueryResult
  {
    /// <summary>
    /// Gets or sets the token used for continuation.
    /// </summary>
    public string ContinuationToken { get; set; }

    /// <summary>
    /// Gets the results.
    /// </summary>
    public IList<QueryResultItem> Results { get; } = new List<QueryResultItem>();
  }
}
