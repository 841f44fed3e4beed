using System.Windows.Controls;

namespace SourceCode.Management.CustomControls
{
    /// <summary>
    /// The tree that lists items to pick from: a tree view whose items the picker selects by
    /// name through their containers (SelectableTreeListViewExtension.SelectItem).
    /// </summary>
    public class SelectableTreeListView : TreeView
    {
    }
}
