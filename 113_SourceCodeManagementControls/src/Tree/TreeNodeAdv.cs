using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// A row of a tree view: it carries the model node it shows (Tag) and the rows below it.
    /// A row that is not known to be a leaf can be expanded, and its children are then read
    /// from the tree model.
    /// </summary>
    public class TreeNodeAdv
    {
        private readonly List<TreeNodeAdv> _children = new List<TreeNodeAdv>();
        private readonly ReadOnlyCollection<TreeNodeAdv> _readOnlyChildren;

        public TreeNodeAdv(object tag)
        {
            Tag = tag;
            _readOnlyChildren = _children.AsReadOnly();
        }

        public object Tag { get; private set; }

        public TreeViewAdv Tree { get; internal set; }

        /// <summary>
        /// The row's own height; 0 takes the tree's row height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// The row's place among the rows shown; -1 when it is not shown.
        /// </summary>
        public int Row
        {
            get { return Tree == null ? -1 : Tree.AllNodes.ToList().IndexOf(this); }
        }

        /// <summary>
        /// The row shown below this one; null at the bottom.
        /// </summary>
        public TreeNodeAdv NextVisibleNode
        {
            get { return Tree == null ? null : Tree.AllNodes.SkipWhile(x => x != this).Skip(1).FirstOrDefault(); }
        }

        /// <summary>
        /// The sibling before this row; null for the first child.
        /// </summary>
        public TreeNodeAdv PreviousNode
        {
            get { return Parent == null || Index <= 0 ? null : Parent._children[Index - 1]; }
        }

        public TreeNodeAdv Parent { get; private set; }

        public ReadOnlyCollection<TreeNodeAdv> Children
        {
            get { return _readOnlyChildren; }
        }

        public bool IsLeaf { get; internal set; }

        public bool CanExpand
        {
            get { return !IsLeaf; }
        }

        public bool IsExpanded { get; set; }

        public bool IsSelected { get; set; }

        public int Index
        {
            get { return Parent == null ? -1 : Parent._children.IndexOf(this); }
        }

        public int Level
        {
            get { return Parent == null ? 0 : Parent.Level + 1; }
        }

        public void Expand()
        {
            if (Tree != null)
                Tree.Expand(this);
        }

        internal void AddChild(TreeNodeAdv node)
        {
            node.Parent = this;
            node.Tree = Tree;
            _children.Add(node);
        }

        internal void ClearChildren()
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }
    }
}
