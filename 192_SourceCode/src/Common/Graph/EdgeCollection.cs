namespace SourceCode.Common.Graph
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;

  /// <summary>
  /// Represents a collection of edges.
  /// </summary>
  internal class EdgeCollection<TKey, TValue> : ICollection<Edge<TKey, TValue>>
  {
    /// <summary>
    /// Each edge is listed under both of its endpoint keys and a self-loop under one key, so the
    /// enumerator removes duplicates and Count halves the normal edges.
    /// </summary>
    internal Dictionary<TKey, Collection<Edge<TKey, TValue>>> _edges;
    internal event EventHandler<GraphEventArgs<TKey, TValue>> _edgeRemoved;

    /// <summary>
    /// Constructs an instance of an edge collection.
    /// </summary>
    public EdgeCollection(Graph<TKey, TValue> graph)
      => _edges = new Dictionary<TKey, Collection<Edge<TKey, TValue>>>();

    /// <summary>
    /// Copy constructor.
    /// </summary>
    public EdgeCollection(EdgeCollection<TKey, TValue> edgeCollection)
    {
      // Only the dictionary is copied; the per-vertex edge lists are shared with the source
      // collection.
      _edges = new Dictionary<TKey, Collection<Edge<TKey, TValue>>>(edgeCollection._edges);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    internal EdgeCollection(Collection<Edge<TKey, TValue>> edgeCollection)
    {
      _edges = new Dictionary<TKey, Collection<Edge<TKey, TValue>>>();
      foreach (var edge in edgeCollection)
      {
        Add(edge);
      }
    }

    /// <summary>
    /// Creates an edge between two vertices and add it to the graph.
    /// </summary>
    /// <param name="vertex1">Vertex1</param>
    /// <param name="vertex2">Vertex2</param>
    /// <returns>An instance of an <see cref="Edge{TKey,TValue}"/> between vertex1 and vertex2.</returns>
    public Edge<TKey, TValue> Add(Vertex<TKey, TValue> vertex1, Vertex<TKey, TValue> vertex2)
    {
      if (vertex1 == null)
      {
        throw new ArgumentNullException(nameof(vertex1));
      }

      if (vertex2 == null)
      {
        throw new ArgumentNullException(nameof(vertex2));
      }

      Edge<TKey, TValue> edge = new Edge<TKey, TValue>(vertex1, vertex2);

      Add(edge);

      return edge;
    }

    /// <summary>
    /// Determines whether an edge exists between the two given vertices.
    /// </summary>
    /// <param name="vertex1">Vertex1</param>
    /// <param name="vertex2">Vertex2</param>
    /// <returns>A <see cref="bool"/>, True if there exists an edge between two given vertices, otherwise false.</returns>
    public bool Contains(Vertex<TKey, TValue> vertex1, Vertex<TKey, TValue> vertex2)
    {
      if (vertex1 == null)
      {
        throw new ArgumentNullException(nameof(vertex1));
      }

      if (vertex2 == null)
      {
        throw new ArgumentNullException(nameof(vertex2));
      }

      if (_edges.Count == 0)
      {
        return false;
      }

      // Only the lists under vertex1 are searched, so direction is ignored; an edge from B to A
      // also matches (A, B).
      if (_edges.ContainsKey(vertex1.Key))
      {
        foreach (var edge in _edges[vertex1.Key])
        {
          if (ReferenceEquals(edge.Destination(vertex1), vertex2))
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Returns all edges that are adjacent to the input vertex.
    /// </summary>
    /// <param name="vertexKey">Vertex</param>
    /// <returns>An instance of <see cref="EdgeCollection{TKey,TValue}"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="vertexKey"/> is <see langword="null"/>.</exception>
    public EdgeCollection<TKey, TValue> GetAdjacentEdges(TKey vertexKey)
    {
      if (vertexKey == null)
      {
        throw new ArgumentNullException(nameof(vertexKey));
      }

      if (_edges.ContainsKey(vertexKey))
      {
        // The result is a new collection, so adding to it does not change this graph.
        EdgeCollection<TKey, TValue> edges = new EdgeCollection<TKey, TValue>(_edges[vertexKey]);

        return edges;
      }

      // Returns null rather than an empty collection when the vertex has no edges, so callers must
      // check for null.
      return null;
    }

    /// <summary>
    /// Returns all edges that are adjacent to the input vertex.
    /// </summary>
    /// <param name="vertex">Vertex</param>
    /// <returns>An instance of <see cref="EdgeCollection{TKey,TValue}"/>.</returns>
    public EdgeCollection<TKey, TValue> GetAdjacentEdges(Vertex<TKey, TValue> vertex)
    {
      if (vertex == null)
      {
        throw new ArgumentNullException(nameof(vertex));
      }

      return GetAdjacentEdges(vertex.Key);
    }

    /// <summary>
    /// Searches and returns the edge between the two input vertices.
    /// </summary>
    /// <param name="vertex1">Vertex1</param>
    /// <param name="vertex2">Vertex2</param>
    /// <returns>An <see cref="Edge{TKey,TValue}"/>, Null if no vertex exists between the specified vertices.</returns>
    public Edge<TKey, TValue> GetEdge(Vertex<TKey, TValue> vertex1, Vertex<TKey, TValue> vertex2)
    {
      if (vertex1 == null)
      {
        throw new ArgumentNullException(nameof(vertex1));
      }

      if (vertex2 == null)
      {
        throw new ArgumentNullException(nameof(vertex2));
      }

      if (_edges.Count == 0)
      {
        return null;
      }

      if (_edges.ContainsKey(vertex1.Key))
      {
        foreach (var edge in _edges[vertex1.Key])
        {
          if (ReferenceEquals(edge.Destination(vertex1), vertex2))
          {
            return edge;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Removes the edge if any between the two input vertices.
    /// </summary>
    /// <param name="vertex1">Vertex1</param>
    /// <param name="vertex2">Vertex2</param>
    /// <returns>A <see cref="bool"/>, True if the edge was successfully removed.</returns>
    public bool Remove(Vertex<TKey, TValue> vertex1, Vertex<TKey, TValue> vertex2)
    {
      if (vertex1 == null)
      {
        throw new ArgumentNullException(nameof(vertex1));
      }

      if (vertex2 == null)
      {
        throw new ArgumentNullException(nameof(vertex2));
      }

      Edge<TKey, TValue> edgeToRemove = GetEdge(vertex1, vertex2);

      if (edgeToRemove != null)
      {
        _edges[vertex1.Key].Remove(edgeToRemove);

        if (_edges[vertex1.Key].Count == 0)
        {
          _edges.Remove(vertex1.Key);
        }

        // This is a reference comparison. For a self-loop both keys are the same, and removing the
        // list a second time would throw.
        if ((vertex1 != vertex2))
        {
          _edges[vertex2.Key].Remove(edgeToRemove);

          if (_edges[vertex2.Key].Count == 0)
          {
            _edges.Remove(vertex2.Key);
          }
        }

        if (_edgeRemoved != null)
        {
          var args = new GraphEventArgs<TKey, TValue>();

          args.Keys.Add(vertex1.Key);
          args.Keys.Add(vertex2.Key);

          _edgeRemoved(this, args);
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Iterator.
    /// </summary>
    public Edge<TKey, TValue> this[int index]
    {
      get
      {
        if (index < 0)
        {
          throw new ArgumentException("Out of range", nameof(index));
        }
        else if (index >= Count)
        {
          throw new ArgumentException("Out of range", nameof(index));
        }

        // Each indexed access rebuilds the deduplicated list, which makes a loop by index
        // quadratic in cost.
        var enumerator = GetEnumerator();

        while (enumerator.MoveNext())
        {
          if (index == 0)
          {
            break;
          }

          index--;
        }

        return enumerator.Current;
      }
    }

    #region ICollection<Edge>
    /// <summary>
    /// Adds an edge to the edgecollection.
    /// </summary>
    /// <param name="item"><see cref="Edge{TKey,TValue}"/></param>
    public void Add(Edge<TKey, TValue> item)
    {
      if (item == null)
      {
        throw new ArgumentNullException(nameof(item));
      }

      // Another edge between the same two vertices, in either order, is dropped silently, so
      // Add(vertex1, vertex2) can return an edge that was never stored.
      if (Contains(item))
      {
        return;
      }

      var vertex1 = item.Vertices[0];

      var vertex2 = item.Destination(vertex1);

      if (!_edges.ContainsKey(vertex1.Key))
      {
        Collection<Edge<TKey, TValue>> edges = new Collection<Edge<TKey, TValue>>();

        _edges.Add(vertex1.Key, edges);
      }

      _edges[vertex1.Key].Add(item);

      if (!ReferenceEquals(vertex1, vertex2))
      {
        if (!_edges.ContainsKey(vertex2.Key))
        {
          Collection<Edge<TKey, TValue>> edges = new Collection<Edge<TKey, TValue>>();

          _edges.Add(vertex2.Key, edges);
        }

        // add the edge to the vertex2 collection
        _edges[vertex2.Key].Add(item);
      }
    }

    /// <summary>
    /// Clears all the edges from the collection.
    /// </summary>
    public void Clear()
    {
      if (_edges.Count == 0)
      {
        return;
      }

      _edges.Clear();
    }

    /// <summary>
    /// Checks to see if an edge exists in the edge collection.
    /// </summary>
    /// <param name="item"><see cref="Edge{TKey,TValue}"/></param>
    /// <returns>A <see cref="bool"/>, True if the edge exists in the edgecollection, else false.</returns>
    public bool Contains(Edge<TKey, TValue> item)
    {
      if (item == null)
      {
        throw new ArgumentNullException(nameof(item));
      }

      return item.Vertices.Count == 1
               ? Contains(item.Vertices[0], item.Vertices[0])
               : Contains(item.Vertices[0], item.Vertices[1]);
    }

    /// <summary>
    /// Copies all the edges from this collection into the input array
    /// starting from the specified array index.
    /// </summary>
    /// <param name="array"><see langword="Array"/>, An array of edges.</param>
    /// <param name="arrayIndex">A 32-bit integer, The specified array index, from where to copy.</param>
    public void CopyTo(Edge<TKey, TValue>[] array, int arrayIndex)
    {
      foreach (var edge in this)
      {
        array[arrayIndex++] = edge;
      }
    }

    /// <summary>
    /// Returns the number of edges in this collection.
    /// </summary>
    public int Count
    {
      get
      {
        if (_edges.Count == 0)
        {
          return 0;
        }

        var selfEdges = 0;
        var normalEdges = 0;

        foreach (var edge in _edges.Values)
        {
          foreach (var e in edge)
          {
            if (e.Vertices.Count == 1)
            {
              selfEdges++;
            }
            else
            {
              normalEdges++;
            }
          }
        }

        // to prevent double counting, divide the normal edges by 2
        return selfEdges + (normalEdges / 2);
      }
    }

    /// <summary>
    /// Returns true if this is a readonly collection.
    /// This always returns false.
    /// </summary>
    public bool IsReadOnly => ((IDictionary) _edges).IsReadOnly;

    /// <summary>
    /// Removes an edge from the edge collection.
    /// </summary>
    /// <param name="item"><see cref="Edge{TKey,TValue}"/></param>
    /// <returns>True if the edge has been successfully removed.</returns>
    public bool Remove(Edge<TKey, TValue> item)
    {
      if (item == null)
      {
        throw new ArgumentNullException(nameof(item));
      }

      return item.Vertices.Count == 1
               ? Remove(item.Vertices[0], item.Vertices[0])
               : Remove(item.Vertices[0], item.Vertices[1]);
    }
    #endregion

    #region IEnumerable<Edge>
    /// <summary>
    /// Return an IEnumerator.
    /// </summary>
    /// <returns>A <see cref="IEnumerator{Edge}"/> for this EdgeCollection.</returns>
    public IEnumerator<Edge<TKey, TValue>> GetEnumerator()
    {
      var edges = new Collection<Edge<TKey, TValue>>();

      foreach (var edge in _edges.Values)
      {
        foreach (var e in edge)
        {
          // Edges are checked for duplicates by reference through a linear Contains, which gives
          // O(n²) cost over all entries.
          if (!edges.Contains(e))
          {
            edges.Add(e);
          }
        }
      }

      return edges.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    #endregion

    #region Events
    /// <summary>
    /// Event handler for Edge.
    /// </summary>
    public event EventHandler<GraphEventArgs<TKey, TValue>> EdgeRemoved
    {
      add => _edgeRemoved += value;

      remove => _edgeRemoved -= value;
    }
    #endregion
  }
}
