// Stand-in for the managed package framework's folder node of a project hierarchy.
namespace Microsoft.VisualStudio.Project
{
    public class FolderNode : HierarchyNode
    {
        public FolderNode(ProjectNode root)
        {
            ProjectMgr = root;
        }
    }
}
