// Stand-in for the managed package framework's project factory, which the host asks for a new project node.
namespace Microsoft.VisualStudio.Project
{
    public abstract class ProjectFactory
    {
        protected abstract ProjectNode CreateProject();
    }
}
