namespace SourceCode.SmartObjects.Runtime.Discovery
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using System.Xml;
  using Client;
  using Client.Properties;
  using Common.Graph;
  using ServiceBroker;

  /// <summary>
  /// A graph representation of SmartObjects, in either a Data context (default)
  /// or a Design context (subject to some fixed level of depth)
  /// </summary>
  internal class SmartObjectGraph : Graph<string, GraphSmartObject>
  {
    private SmartObjectFactory _factory;

    /// <summary>
    /// This constructor creates a Design Graph.
    /// The exhaustive nature of the search is subject to two possible constraints:
    /// 1) a specified numerical level, i.e. to just one, two, or 30 levels deeep,
    /// 2) a specified numerical level of 0 means no depth of search,
    /// 3) a specified numerical level of -1 means no limit of search to the depth of search possible.
    /// </summary>
    /// <param name="names"></param>
    /// <param name="factory"></param>
    /// <param name="level"></param>
    public SmartObjectGraph(string[] names, SmartObjectFactory factory, int level)
    {
      _factory = factory;

      ConstructGraph(names, level);
    }

    /// <summary>
    /// This constructor creates a Data Graph.
    /// The search will exhaustively discover all related edges that result from one or more of the
    /// SmartObjects named in the array, without limit set to how deep the search needs to drill.
    /// </summary>
    /// <param name="names"></param>
    /// <param name="factory"></param>
    public SmartObjectGraph(string[] names, SmartObjectFactory factory)
    {
      // The sort makes the cache key independent of input order, e.g. {"B","A"} and {"A","B"} both
      // give "A\nB\n". It also reorders the caller's array in place.
      Array.Sort(names);

      // detrermine if this Graph is already cached
      var key = new StringBuilder();

      foreach (var name in names)
      {
        key.AppendLine(name);
      }

      string xml = factory.GetCachedSmartObjectGraph(key.ToString());

      // A cached graph that is empty or reads straight to end of file is treated as a miss and the
      // graph is rebuilt.
      if (!string.IsNullOrEmpty(xml))
      {
        using (var rdr = new StringReader(xml))
        {
          using (var xmlRdr = new XmlTextReader(rdr))
          {
            xmlRdr.Read();

            if (!xmlRdr.EOF)
            {
              ReadXml(xmlRdr);

              // A graph loaded from cache returns before _factory is assigned, so it holds no
              // factory.
              return;
            }
          }
        }
      }

      // The factory has to be set before ConstructGraph, because the discovery methods call it.
      _factory = factory;

      ConstructGraph(names);

      var xml2 = new StringBuilder();

      using (var wtr = new StringWriter(xml2))
      {
        using (var xmlWtr = new XmlTextWriter(wtr))
        {
          WriteXml(xmlWtr);
        }
      }

      factory.InsertCachedSmartObjectGraph(key.ToString(), xml2.ToString());
    }

    /// <summary>
    /// Read property.
    /// </summary>
    public string Graph
    {
      get
      {
        var wtr = new StringWriter();

        // The XmlTextWriter is never flushed or disposed, so the returned string can miss output
        // that is still buffered.
        WriteXml(new XmlTextWriter(wtr));

        return wtr.ToString();
      }
    }

    /// <summary>
    /// Reads value from <see cref="XmlReader"/>.
    /// </summary>
    /// <param name="reader">A <see cref="XmlReader"/>, the reader from which to read the value.</param>
    /// <returns>The value read by the reader as <see cref="GraphSmartObject"/>.</returns>
    protected override GraphSmartObject ReadValueXml(XmlReader reader)
    {
      var value = new GraphSmartObject();

      value.ReadGraphXml(reader);

      return value;
    }

    /// <summary>
    /// Writes value as xml using an <see cref="XmlWriter"/>.
    /// </summary>
    /// <param name="value">A <see cref="GraphSmartObject"/>, the value to write.</param>
    /// <param name="writer">A <see cref="XmlWriter"/>, the writer to Write with.</param>
    protected override void WriteValueXml(GraphSmartObject value, XmlWriter writer)
    {
      if (value == null)
      {
        throw new ArgumentNullException(nameof(value));
      }

      if (writer == null)
      {
        throw new ArgumentNullException(nameof(writer));
      }

      value.WriteXml(writer);
    }

    /// <summary>
    /// This method constructs a Data Graph.
    /// The search will exhaustively discover all related edges that result from one or more of the
    /// SmartObjects named in the array, without limit set to how deep the search needs to drill.
    /// </summary>
    /// <param name="objectNames"></param>
    private void ConstructGraph(string[] objectNames)
    {
      foreach (var so in objectNames)
      {
        var smartObject = _factory.GetGraphSmartObject(so);

        if (smartObject == null)
        {
          throw new SmartObjectNotFoundException(string.Format(Resources.ErrorSmartObjectNotFound, so));
        }

        FindRelatedObjects(smartObject);
      }
    }

    /// <summary>
    /// This method constructs a Design Graph.
    /// The exhaustive nature of the search is subject to two possible constraints:
    /// 1) a specified numerical level, i.e. to just one, two, or 30 levels deeep,
    /// 2) a specified numerical level of 0 means no depth of search,
    /// 3) a specified numerical level of -1 means no limit of search to the depth of search possible.
    /// </summary>
    /// <param name="objectNames"></param>
    /// <param name="level"></param>
    private void ConstructGraph(string[] objectNames, int level)
    {
      // Vertices are added first with null values and filled in afterwards by the loop below, so
      // every vertex that the depth limit left unset gets a value from the store.
      foreach (var so in objectNames)
      {
        FindDesignRelatedObjects(so, level);
      }

      foreach (var vertex in this.Vertices)
      {
        // find the vertices with a NULL GraphSmartObject and call store to fetch them.
        if (vertex.Value == null)
        {
          vertex.Value = _factory.GetGraphSmartObject(vertex.Key);
        }
      }
    }

    /// <summary>
    /// Returns null when objectName is already a vertex, and that is what stops cycles. A level
    /// greater than zero drops by one on each hop, zero does no drilling, and a negative level
    /// never reaches zero.
    /// </summary>
    private Vertex<string, GraphSmartObject> FindDesignRelatedObjects(string objectName, int level)
    {
      Vertex<string, GraphSmartObject> currentVertex = null;

      if (!Vertices.ContainsKey(objectName))
      {
        // The vertex is added before any recursion so that a cycle back to this name finds it and
        // returns.
        currentVertex = Vertices.Add(objectName, null);
      }
      else
      {
        return null;
      }

      foreach (var enumValue in Enum.GetValues(typeof(AssociationDependencyType)))
      {
        var dependancySOs = _factory.GetAssociationDependancies(objectName, (AssociationDependencyType)enumValue, false);

        if ((dependancySOs != null) && (dependancySOs.Length > 0))
        {
          foreach (var gso in dependancySOs)
          {
            // Only the first association on each dependency is used as the edge tag and as the
            // name of an extra vertex.
            var graphType = ((List<GraphAssociation>)gso.Associations)[0].Name;

            // This compares names with the invariant culture, while FindRelatedObjects uses the
            // current culture.
            if (string.Compare(objectName, gso.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
              // this is the trivial circuit; do not drill here;
              // don't bother drawing the trivial edge between a vertex and itself!
              Vertex<string, GraphSmartObject> associateVertex = null;

              if (!Vertices.ContainsKey(graphType))
              {
                associateVertex = Vertices.Add(graphType, gso);
                var currentEdge = Edges.Add(currentVertex, associateVertex);
                currentEdge.Tag = graphType;
              }
            }
            else
            {
              Vertex<string, GraphSmartObject> associateVertex = null;

              // if a max depth of the design graph is requested, drill to that depth.
              if (level > 0)
              {
                associateVertex = FindDesignRelatedObjects(gso.Name, level - 1);
              }
              else if (level < 0)
              {
                associateVertex = FindDesignRelatedObjects(gso.Name, level);
              }

              if (associateVertex != null)
              {
                // this Vertex and its recursive children as well as all ito their GraphSmartObject references
                // will be null; setting them here lets us postprocess out all of the null GraphSmartObject references
                // for a design context
                associateVertex.Value = gso;
              }
              else
              {
                // Reached when the recursion was skipped, either because the name was already a
                // vertex or because level was 0. Vertices[gso.Name] has to return null rather than
                // throw when the name is absent, for the null check below to work.
                associateVertex = Vertices[gso.Name];

                if (associateVertex != null &&
                    associateVertex.Value != null)
                {
                  // we get to shortcircuit here if the GraphSmartObject is already set
                  var connected = false;
                  var edges = Edges.GetAdjacentEdges(gso.Name);

                  if ((edges != null) && (edges.Count > 0))
                  {
                    foreach (var edge in edges)
                    {
                      // Connection is decided by matching the tag only, not by which vertices the
                      // edge joins.
                      if (edge.Tag.Equals(graphType))
                      {
                        connected = true;
                        break;
                      }
                    }
                  }

                  if (!connected)
                  {
                    var graphSmartObject = gso;

                    associateVertex = Vertices.Add(graphType, graphSmartObject);
                    var currentEdge = Edges.Add(currentVertex, associateVertex);
                    currentEdge.Tag = graphType;
                  }
                }
                else
                {
                  if (associateVertex == null)
                  {
                    // we add a vertex for the associated object
                    associateVertex = Vertices.Add(gso.Name, gso);
                  }

                  // Parent dependencies give an edge from the current vertex to the associate;
                  // every other type gives an edge from the associate to the current vertex.
                  if ((AssociationDependencyType)enumValue == AssociationDependencyType.Parent)
                  {
                    var currentEdge = Edges.Add(currentVertex, associateVertex);
                    currentEdge.Tag = graphType;
                  }
                  else
                  {
                    var currentEdge = Edges.Add(associateVertex, currentVertex);
                    currentEdge.Tag = graphType;
                  }
                }
              }
            }
          }
        }
      }

      return currentVertex;
    }

    /// <summary>
    /// Builds the graph to full depth. It returns null if the object is already a vertex, so each
    /// object is expanded only once and cycles end.
    /// </summary>
    private Vertex<string, GraphSmartObject> FindRelatedObjects(GraphSmartObject soObject)
    {
      if (soObject == null)
      {
        throw new ArgumentNullException(nameof(soObject));
      }

      Vertex<string, GraphSmartObject> currentVertex = null;

      if (!Vertices.ContainsKey(soObject.Name))
      {
        currentVertex = Vertices.Add(soObject.Name, soObject);
      }
      else
      {
        return null;
      }

      foreach (var enumValue in Enum.GetValues(typeof(AssociationDependencyType)))
      {
        var dependancySOs = _factory.GetAssociationDependancies(soObject.Name, (AssociationDependencyType)enumValue, false);

        if ((dependancySOs != null) && (dependancySOs.Length > 0))
        {
          foreach (var gso in dependancySOs)
          {
            // A self-dependency adds a single self-loop, and no recursion happens for it.
            if (string.Compare(soObject.Name, gso.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
              // this is the trivial circuit; do not drill here;
              Edges.Add(currentVertex, currentVertex);
            }
            else
            {
              var associateVertex = FindRelatedObjects(gso);

              // The object was already present, so its existing vertex is looked up and an edge is
              // still drawn to it.
              if (associateVertex == null)
              {
                associateVertex = Vertices[gso.Name];
              }

              if ((AssociationDependencyType)enumValue == AssociationDependencyType.Parent)
              {
                Edges.Add(currentVertex, associateVertex);
              }
              else
              {
                Edges.Add(associateVertex, currentVertex);
              }
            }
          }
        }
      }

      return currentVertex;
    }
  }
}
