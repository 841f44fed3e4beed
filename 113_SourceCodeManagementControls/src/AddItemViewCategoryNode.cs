/*
 * Represents a category in the add-item tree as a complex-type node that is always hidden and
 * becomes a leaf once it has expanded with no non-hidden children.
 */
using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    public class AddItemViewCategoryNode : AddItemViewComplexTypeNode
    {
        #region Constructors.
        public AddItemViewCategoryNode(ComplexType complexType)
            : base(complexType)
        { }
        #endregion

        #region Overridden Members.
        internal override bool IsLeafNode()
        {
            // Before the first expansion, children are not yet known, so a category is never
            // treated as a leaf until it has expanded once.
            return HasExpandedOnce && !Nodes.Where(x => !Model.IsHiddenItem(x)).Any();
        }
        protected internal override void CheckVisibility()
        {
            Visible = false; // Category is never visible.
        }
        #endregion
    }
}
