// Stand-in for the managed package framework's hierarchy node: the project node that owns it and its automation object.
namespace Microsoft.VisualStudio.Project
{
    public abstract class HierarchyNode
    {
        /// <summary>The project node this node belongs to.</summary>
        public ProjectNode ProjectMgr { get; set; }

        /// <summary>The automation object handed to the host's automation model; the base node has none.</summary>
        public virtual object GetAutomationObject()
        {
            return null;
        }
    }
}
