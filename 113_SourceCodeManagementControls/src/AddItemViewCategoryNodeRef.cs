/*
 * Represents a category reference that takes its children from its linked node. When expanded, it
 * first expands the linked node if that has never been done. It then creates one child of its own
 * for each of the linked node's children. Unlike the base reference, it does not call the base
 * expansion and does not check whether its parent is a category.
 */
using System;
using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    public class AddItemViewCategoryNodeRef : AddItemViewComplexTypeNodeRef
    {
        #region Constructors.
        public AddItemViewCategoryNodeRef(MemberRefBase memberRef)
            : base(memberRef)
        { }
        #endregion

        #region Overridden Members.
        protected override void OnExpand()
        {
            if (LinkedNode != null)
            {
                DeactivateModelEvents();
                try
                {
                    // The linked node's Nodes are only filled by its own first expansion, so
                    // without this step there would be nothing to copy.
                    if (!LinkedNode.HasExpandedOnce)
                    {
                        LinkedNode.Expand();
                    }

                    foreach (var linkedChild in LinkedNode.Nodes)
                    {
                        // Each child is a new node built for this parent from the linked child's
                        // item. Null, recursive and already contained nodes are skipped, so
                        // expanding again adds no duplicates.
                        var child = Model.CreateNode(this, linkedChild.UnderlyingItem);
                        if (child != null && !ViewModelNode.IsRecursiveItem(this, child) && !Nodes.Contains(child))
                        {
                            Nodes.Add(child);
                        }
                    }
                }
                finally
                {
                    ActivateModelEvents();
                }
            }
        }
        internal override bool IsLeafNode()
        {
            return HasExpandedOnce && !Nodes.Where(x => !Model.IsHiddenItem(x)).Any();
        }
        #endregion
    }
}
