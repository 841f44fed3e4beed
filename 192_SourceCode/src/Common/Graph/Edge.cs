namespace SourceCode.Common.Graph
{
  using System;

  /// <summary>
  /// Represents an edge in the graph.
  /// Edges can be directed or undirected graphs.
  /// Clients can associate arbitrary data with each edge instance.
  /// </summary>
  internal class Edge<TKey, TValue>
  {
    private object _tag;
    private readonly VertexCollection<TKey, TValue> _vertices;

    private Edge() => _vertices = new VertexCollection<TKey, TValue>();

    /// <summary>
    /// Constructs a new instance of an edge given the two specified vertices.
    /// </summary>
    /// <param name="vertex1">Vertex1</param>
    /// <param name="vertex2">Vertex2</param>
    internal Edge(Vertex<TKey, TValue> vertex1, Vertex<TKey, TValue> vertex2)
      : this()
    {
      if (vertex1 == null)
      {
        throw new ArgumentNullException(nameof(vertex1));
      }

      if (vertex2 == null)
      {
        throw new ArgumentNullException(nameof(vertex2));
      }

      _vertices.Add(vertex1);

      // A self-loop holds its vertex once, so a Vertices count of 1 marks a self edge everywhere
      // else.
      if (!ReferenceEquals(vertex1, vertex2))
      {
        _vertices.Add(vertex2);
      }
    }

    /// <summary>
    /// Extra data associated with an edge instance.
    /// Clients can use this property to attach arbitrary data to an edge.
    /// </summary>
    public object Tag
    {
      get
      {
        return _tag;
      }

      set
      {
        _tag = value;
      }
    }

    /// <summary>
    /// The vertices that are incident on this edge.
    /// </summary>
    public VertexCollection<TKey, TValue> Vertices => _vertices;

    /// <summary>
    /// Given an input vertex incident on this edge, this method
    /// will return the other vertex incident on this edge.
    /// For self loop edges the input vertex itself is returned.
    /// </summary>
    /// <param name="sourceVertex">Source</param>
    /// <returns>A <see cref="Vertex{TKey,TValue}"/>, the destination of the specified source.</returns>
    public Vertex<TKey, TValue> Destination(Vertex<TKey, TValue> sourceVertex)
    {
      if (sourceVertex == null)
      {
        throw new ArgumentNullException(nameof(sourceVertex));
      }

      if (Vertices.Count == 0)
      {
        return null;
      }

      if (Vertices.Count == 1)
      {
        // For a self-loop the vertex comes back only if it is the same instance; any other vertex
        // falls through to null.
        if (ReferenceEquals(sourceVertex, Vertices[0]))
        {
          return sourceVertex;
        }
      }
      else
      {
        if (ReferenceEquals(sourceVertex, Vertices[0]))
        {
          return Vertices[1];
        }

        if (ReferenceEquals(sourceVertex, Vertices[1]))
        {
          return Vertices[0];
        }
      }

      return null;
    }
  }
}
