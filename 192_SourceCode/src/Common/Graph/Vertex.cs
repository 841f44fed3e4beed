namespace SourceCode.Common.Graph
{
  /// <summary>
  /// Represents a vertex in the graph: a key, unique in its graph, and the value it carries.
  /// </summary>
  internal class Vertex<TKey, TValue>
  {
    /// <summary>
    /// Constructs a vertex with its key and value.
    /// </summary>
    internal Vertex(TKey key, TValue value)
    {
      Key = key;
      Value = value;
    }

    /// <summary>
    /// The key of the vertex.
    /// </summary>
    public TKey Key { get; }

    /// <summary>
    /// The value of the vertex; it may be set after the vertex is added.
    /// </summary>
    public TValue Value { get; set; }
  }
}
