namespace SourceCode.Common.Graph
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>
  /// Represents a collection of vertices, in the order they were added, found by key or index.
  /// </summary>
  internal class VertexCollection<TKey, TValue> : IEnumerable<Vertex<TKey, TValue>>
  {
    private readonly List<Vertex<TKey, TValue>> _vertices = new List<Vertex<TKey, TValue>>();
    private readonly Dictionary<TKey, Vertex<TKey, TValue>> _keys = new Dictionary<TKey, Vertex<TKey, TValue>>();

    /// <summary>
    /// Creates a vertex with the given key and value and adds it.
    /// </summary>
    /// <exception cref="ArgumentException">A vertex with this key is already in the collection.</exception>
    public Vertex<TKey, TValue> Add(TKey key, TValue value)
    {
      var vertex = new Vertex<TKey, TValue>(key, value);

      Add(vertex);

      return vertex;
    }

    /// <summary>
    /// Adds a vertex.
    /// </summary>
    public void Add(Vertex<TKey, TValue> vertex)
    {
      if (vertex == null)
      {
        throw new ArgumentNullException(nameof(vertex));
      }

      _keys.Add(vertex.Key, vertex);
      _vertices.Add(vertex);
    }

    /// <summary>
    /// Determines whether a vertex with the given key is in the collection.
    /// </summary>
    public bool ContainsKey(TKey key) => _keys.ContainsKey(key);

    /// <summary>
    /// The vertex with the given key, or null when there is none.
    /// </summary>
    public Vertex<TKey, TValue> this[TKey key] => _keys.TryGetValue(key, out var vertex) ? vertex : null;

    /// <summary>
    /// The vertex at the given position.
    /// </summary>
    public Vertex<TKey, TValue> this[int index] => _vertices[index];

    /// <summary>
    /// The keys of the vertices, in the order they were added.
    /// </summary>
    public ICollection<TKey> Keys => _vertices.ConvertAll(vertex => vertex.Key);

    /// <summary>
    /// The number of vertices.
    /// </summary>
    public int Count => _vertices.Count;

    /// <summary>
    /// Removes all vertices.
    /// </summary>
    public void Clear()
    {
      _keys.Clear();
      _vertices.Clear();
    }

    public IEnumerator<Vertex<TKey, TValue>> GetEnumerator() => _vertices.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
