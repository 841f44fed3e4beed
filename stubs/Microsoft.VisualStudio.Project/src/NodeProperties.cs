// Stand-in for the managed package framework's properties object that the host's property browser shows for a node.
namespace Microsoft.VisualStudio.Project
{
    public class NodeProperties
    {
        public NodeProperties(HierarchyNode node)
        {
            Node = node;
        }

        public HierarchyNode Node { get; }
    }
}
