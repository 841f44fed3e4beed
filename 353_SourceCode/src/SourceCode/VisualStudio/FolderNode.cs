using Microsoft.VisualStudio.Project;

namespace SourceCode.VisualStudio
{
    /// <summary>
    /// A folder of the package's project hierarchy; its automation wrapper is OAVSFolderProjectItem.
    /// </summary>
    public class FolderNode : Microsoft.VisualStudio.Project.FolderNode
    {
        public FolderNode(ProjectNode root)
            : base(root)
        {
        }
    }
}
