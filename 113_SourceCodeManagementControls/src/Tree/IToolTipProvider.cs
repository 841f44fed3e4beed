/*
 * Gives the tooltip text for a tree node and node control pair.
 */
using SourceCode.Management.Controls.Tree.NodeControls;

namespace SourceCode.Management.Controls.Tree
{
    public interface IToolTipProvider
    {
        string GetToolTip(TreeNodeAdv node, NodeControl nodeControl);
    }
}
