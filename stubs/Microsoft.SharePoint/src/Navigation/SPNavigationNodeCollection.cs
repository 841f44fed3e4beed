// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Navigation
{
    /// <summary>
    /// The child links of a navigation node.
    /// </summary>
    public class SPNavigationNodeCollection : IEnumerable
    {
        readonly List<SPNavigationNode> _nodes = new List<SPNavigationNode>();

        internal SPNavigationNodeCollection(SPNavigationNode parent)
        {
            Parent = parent;
        }

        public SPNavigationNode Parent { get; private set; }

        public int Count
        {
            get { return _nodes.Count; }
        }

        public SPNavigationNode this[int index]
        {
            get { return _nodes[index]; }
        }

        public SPNavigationNode AddAsFirst(SPNavigationNode node)
        {
            node.ParentNode = Parent;
            _nodes.Insert(0, node);
            return node;
        }

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            node.ParentNode = Parent;
            _nodes.Add(node);
            return node;
        }

        public void Delete(SPNavigationNode node)
        {
            _nodes.Remove(node);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPNavigationNode>(_nodes).GetEnumerator();
        }
    }
}
