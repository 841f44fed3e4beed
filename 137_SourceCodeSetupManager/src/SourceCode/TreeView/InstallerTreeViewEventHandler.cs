using System.Windows.Forms;

namespace SourceCode.TreeView
{
    /// <summary>
    /// Raised by InstallerTreeView with the node whose required component can be neither
    /// installed nor is installed.
    /// </summary>
    public delegate void InstallerTreeViewEventHandler(TreeNode node);
}
