/*
 * Placeholder tree item whose info wraps a TypeRef named by the expanding resource text with an
 * empty second argument.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    public class ExpandingTreeItem : SelectSharePointItemsBaseTreeItem
    {
        #region Constructor
        public ExpandingTreeItem()
            : base(new SharePointInfo(new TypeRef(Resources.TreeItemExpanding, string.Empty)))
        {
        }

        #endregion
    }
}
