namespace SourceCode.Common.Graph
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Xml;
  using System.Xml.Linq;

  /// <summary>
  /// An undirected graph of keyed vertices and the edges between them. It reads and writes itself
  /// as xml: each vertex with its key and value, each edge with the keys of its vertices and its tag.
  /// </summary>
  internal class Graph<TKey, TValue>
  {
    /// <summary>
    /// Constructs an empty graph.
    /// </summary>
    public Graph()
    {
      Vertices = new VertexCollection<TKey, TValue>();
      Edges = new EdgeCollection<TKey, TValue>(this);
    }

    /// <summary>
    /// The vertices of the graph.
    /// </summary>
    public VertexCollection<TKey, TValue> Vertices { get; }

    /// <summary>
    /// The edges of the graph.
    /// </summary>
    public EdgeCollection<TKey, TValue> Edges { get; }

    /// <summary>
    /// Replaces the vertices and edges with those of the graph element the reader is on, as
    /// <see cref="WriteXml"/> writes it.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException(nameof(reader));
      }

      reader.MoveToContent();
      var graph = XElement.Load(reader.ReadSubtree());

      Edges.Clear();
      Vertices.Clear();

      foreach (var vertex in graph.Elements("vertices").Elements("vertex"))
      {
        var value = default(TValue);
        var valueElement = vertex.FirstNode as XElement;

        if (valueElement != null)
        {
          using (var valueReader = valueElement.CreateReader())
          {
            value = ReadValueXml(valueReader);
          }
        }

        Vertices.Add(ReadKey((string)vertex.Attribute("key")), value);
      }

      foreach (var edge in graph.Elements("edges").Elements("edge"))
      {
        var tag = (string)edge.Attribute("tag");
        var added = Edges.Add(Vertices[ReadKey((string)edge.Attribute("vertex1"))], Vertices[ReadKey((string)edge.Attribute("vertex2"))]);

        if (tag != null)
        {
          added.Tag = tag;
        }
      }
    }

    /// <summary>
    /// Writes the graph as a graph element.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException(nameof(writer));
      }

      writer.WriteStartElement("graph");
      writer.WriteStartElement("vertices");

      foreach (var vertex in Vertices)
      {
        writer.WriteStartElement("vertex");
        writer.WriteAttributeString("key", Convert.ToString(vertex.Key, CultureInfo.InvariantCulture));

        if (vertex.Value != null)
        {
          WriteValueXml(vertex.Value, writer);
        }

        writer.WriteEndElement();
      }

      writer.WriteEndElement();
      writer.WriteStartElement("edges");

      foreach (var edge in Edges)
      {
        writer.WriteStartElement("edge");
        writer.WriteAttributeString("vertex1", Convert.ToString(edge.Vertices[0].Key, CultureInfo.InvariantCulture));
        writer.WriteAttributeString("vertex2", Convert.ToString(edge.Destination(edge.Vertices[0]).Key, CultureInfo.InvariantCulture));

        if (edge.Tag != null)
        {
          writer.WriteAttributeString("tag", edge.Tag.ToString());
        }

        writer.WriteEndElement();
      }

      writer.WriteEndElement();
      writer.WriteEndElement();
    }

    /// <summary>
    /// The shortest path over the edges, in either direction, from one vertex to another: the
    /// vertices after the start, in path order, the end last. It is empty when the two are
    /// the same vertex, and null when either is null or no path joins them.
    /// </summary>
    public VertexCollection<TKey, TValue> TraverseShortestPath(Vertex<TKey, TValue> from, Vertex<TKey, TValue> to)
    {
      if (from == null || to == null)
      {
        return null;
      }

      var previous = new Dictionary<Vertex<TKey, TValue>, Vertex<TKey, TValue>> { { from, null } };
      var queue = new Queue<Vertex<TKey, TValue>>();
      queue.Enqueue(from);

      while (queue.Count > 0 && !previous.ContainsKey(to))
      {
        var vertex = queue.Dequeue();

        foreach (var edge in Edges.GetAdjacentEdges(vertex) ?? Enumerable.Empty<Edge<TKey, TValue>>())
        {
          var next = edge.Destination(vertex);

          if (next != null && !previous.ContainsKey(next))
          {
            previous.Add(next, vertex);
            queue.Enqueue(next);
          }
        }
      }

      if (!previous.ContainsKey(to))
      {
        return null;
      }

      var steps = new Stack<Vertex<TKey, TValue>>();
      for (var vertex = to; vertex != from; vertex = previous[vertex])
      {
        steps.Push(vertex);
      }

      var path = new VertexCollection<TKey, TValue>();
      foreach (var vertex in steps)
      {
        path.Add(vertex);
      }

      return path;
    }

    /// <summary>
    /// Reads a vertex value written by <see cref="WriteValueXml"/>. A graph that is read or
    /// written as xml overrides both.
    /// </summary>
    protected virtual TValue ReadValueXml(XmlReader reader)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Writes a vertex value as one xml element.
    /// </summary>
    protected virtual void WriteValueXml(TValue value, XmlWriter writer)
    {
      throw new NotSupportedException();
    }

    private static TKey ReadKey(string key) => (TKey)Convert.ChangeType(key, typeof(TKey), CultureInfo.InvariantCulture);
  }
}
