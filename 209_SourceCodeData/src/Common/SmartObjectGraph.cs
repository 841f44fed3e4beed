/*
 * Builds a graph of SmartObjects linked by their associations, taking the association data from
 * the connection's management server. Vertices are keyed by object name or association name and
 * hold SmartObjectInfo values. Edges carry the association name as their tag. One constructor
 * walks outward from a named object up to a given depth, with a negative depth meaning no limit.
 * The other rebuilds a graph from XML, asking the server to resolve each vertex value. All
 * vertices and edges live in the collections inherited from the base Graph.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Common.Graph;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Data.Common
{
    class SmartObjectGraph : Graph<string, SmartObjectInfo>
    {
        private int _objectLevels;
        private string _objectName;
        private SOConnection _connection;

        public SmartObjectGraph(SOConnection connection, string objectName, int objectLevels)
        {
            _connection = connection;
            _objectName = objectName;
            _objectLevels = objectLevels;
            ConstructGraph();
        }

        /// <summary>
        /// Reads a graph as the management server writes it: each vertex holds a SmartObject with
        /// the association that links it.
        /// </summary>
        public SmartObjectGraph(SOConnection connection, string graphXml)
        {
            _connection = connection;
            using (XmlReader reader = XmlReader.Create(new StringReader(graphXml)))
                ReadXml(reader);
        }

        /// <summary>
        /// Each vertex value element is loaded whole, and its XML text goes to the management
        /// server, which returns the SmartObjectInfo stored in the vertex.
        /// </summary>
        protected override SmartObjectInfo ReadValueXml(XmlReader reader)
        {
            return _connection.SOManagementServer.GetSmartObjectInfo(XElement.Load(reader).ToString());
        }

        private void ConstructGraph()
        {
            FindRelatedObjects(_objectName, _objectLevels);
        }

        /// <summary>
        /// Returns the vertex newly added for objectName, or null when a vertex with that key
        /// already exists; that null ends recursion on cycles. The level argument is the remaining
        /// depth: starting at 1, direct neighbours are visited at level 0, and their own neighbours
        /// are only added, not searched.
        /// </summary>
        private Vertex<string, SmartObjectInfo> FindRelatedObjects(string objectName, int level)
        {
            // In a graph, a vertex (or node) has no value...
            Vertex<string, SmartObjectInfo> objectVertex = null;
            if (base.Vertices.ContainsKey(objectName))
            {
                return null;
            }
            else
            {
                // The start vertex gets no value here; a caller that recursed into it sets the
                // value afterwards.
                objectVertex = base.Vertices.Add(objectName, null);
            }

            // Asks the server once for each dependency type, so associations of every kind are
            // collected.
            foreach (AssociationDependencyType type in Enum.GetValues(typeof(AssociationDependencyType)))
            {
                SmartObjectExplorer soExp =  _connection.SOManagementServer.GetAssociationDependancies(objectName, type);
                if (soExp != null && soExp.SmartObjects.Count > 0)
                {
                    foreach (SmartObjectInfo association in soExp.SmartObjects)
                    {
                        // An entry naming this object itself becomes a separate vertex keyed by
                        // the association name, linked from this object and tagged with that name.
                        if (string.Compare(objectName, association.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            Vertex<string, SmartObjectInfo> assocNode = null;
                            if (!base.Vertices.ContainsKey(association.Association.Name))
                            {
                                // When the association has no value
                                // it means the association was created as an
                                // extension to an existing object...
                                assocNode = base.Vertices.Add(association.Association.Name, association);                                
                                Edge<string, SmartObjectInfo> association_E = base.Edges.Add(objectVertex, assocNode);
                                association_E.Tag = association.Association.Name;
                            }
                            continue;
                        }

                        Vertex<string, SmartObjectInfo> node = null;
                        // At level 0 no recursion happens and node stays null, so the neighbour is
                        // handled by the code below.
                        if (level > 0)
                        {
                            node = FindRelatedObjects(association.Name, level - 1);
                        }
                        else if (level < 0)
                        {
                            node = FindRelatedObjects(association.Name, -1);
                        }

                        // No edge is added here for a vertex the recursive call created; this
                        // frame only fills in that vertex's value.
                        if (node != null)
                        {
                            node.Value = association;
                            continue;
                        }
                        
                        // Reached when the neighbour already existed or the level was 0; the null
                        // check covers the level 0 case, where no vertex was added for it.
                        Vertex<string, SmartObjectInfo> refreshNode = base.Vertices[association.Name];
                        
                        if ((refreshNode == null) || (refreshNode.Value == null))
                        {
                            if (refreshNode == null)
                            {
                                refreshNode = base.Vertices.Add(association.Name, association);
                            }

                            // Ascendant dependencies point from this object to the neighbour, and
                            // every other type points from the neighbour back to this object.
                            if (type == AssociationDependencyType.Ascendant)
                            {
                                Edge<string, SmartObjectInfo> association_S = base.Edges.Add(objectVertex, refreshNode);
                                association_S.Tag = association.Association.Name;
                            }
                            else
                            {
                                Edge<string, SmartObjectInfo> association_T = base.Edges.Add(refreshNode, objectVertex);
                                association_T.Tag = association.Association.Name;
                            }
                            continue;
                        }

                        // check and see if edge exists between the two vertices, if so, skip next code, else add a duplicate node and the edge to the vertex...
                        bool lExists = false;

                        // A neighbour that already holds a value gets a second vertex, keyed by
                        // the association name, only if none of its adjacent edges already carries
                        // this association's tag.
                        EdgeCollection<string, SmartObjectInfo> edges_ajasan = base.Edges.GetAdjacentEdges(association.Name);
                        if (edges_ajasan != null && edges_ajasan.Count > 0)
                        {
                            foreach (Edge<string, SmartObjectInfo> edge in edges_ajasan)
                            {
                                if (edge.Tag.Equals(association.Association.Name))
                                {
                                    lExists = true;
                                    break;
                                }
                            }
                        }
                        if (!lExists)
                        {
                            refreshNode = base.Vertices.Add(association.Association.Name, association);
                            
                            Edge<string, SmartObjectInfo> sos_associateEdge = base.Edges.Add(objectVertex, refreshNode);
                            sos_associateEdge.Tag = association.Association.Name;
                        }
                    }
                }
            }

            return objectVertex;
        }

    }
}
