namespace SourceCode.Common.Graph
{
  using System;
  using System.Collections.ObjectModel;

  /// <summary>
  /// Event data of a graph change: the keys of the vertices concerned.
  /// </summary>
  internal class GraphEventArgs<TKey, TValue> : EventArgs
  {
    /// <summary>
    /// The keys of the vertices concerned.
    /// </summary>
    public Collection<TKey> Keys { get; } = new Collection<TKey>();
  }
}
