// Stand-in for the managed package framework's properties object of a project node.
namespace Microsoft.VisualStudio.Project
{
    public class ProjectNodeProperties : NodeProperties
    {
        public ProjectNodeProperties(ProjectNode node)
            : base(node)
        {
        }
    }
}
