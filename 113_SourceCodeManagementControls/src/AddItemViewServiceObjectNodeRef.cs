using System.Linq;

namespace SourceCode.Management.Controls
{
    using SourceCode.ComponentModel;

    /// <summary>
    /// Class used for representing a service object.
    /// </summary>
    /// <remarks>
    /// This node does not contribute in building up the model used by the Add Item page.
    /// </remarks>
    public class AddItemViewServiceObjectNodeRef : AddItemViewComplexTypeNodeRef
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddItemViewServiceObjectNodeRef class.
        /// </summary>
        /// <param name="memberRef">underlying model item</param>
        public AddItemViewServiceObjectNodeRef(MemberRefBase memberRef)
            : base(memberRef)
        {
        }
        #endregion

        #region CheckVisibility
        /// <summary>
        /// CheckVisibility
        /// </summary>
        protected internal override void CheckVisibility()
        {
            // Do NOT show this anywhere if the SO has nothing under it!
            if (LinkedNode != null)
            {
                // Shown only when the linked service object is deployable and sits directly under
                // a SmartObject node or its reference; anywhere else it stays hidden.
                Visible = LinkedNode.IsDeployable && (Parent is AddItemViewSmoNode || Parent is AddItemViewSmoNodeRef);
            }
            else
            {
                // Without a linked node there is nothing to show under it, so it stays hidden.
                Visible = false;
            }
        }
        #endregion

        #region IsLeafNode override
      /// <summary>
      /// Subclass implementation deciding if this should be treated as a leaf node.
      /// </summary>
      /// <returns>true if it should otherwise false</returns>
      internal override bool IsLeafNode()
        {
          // Default operation is to return true/leaf node if the node has not expanded yet.
          // This can lead to 'zombie' expansion nodes...
          if (this.HasExpandedOnce &&
              !this.Nodes.Where(x => !this.Model.IsHiddenItem(x)).Any())
          {
            // Expanded and every child is hidden, so drop the expand sign rather than leave a plus
            // that opens to nothing.
            return true;
          }
          // An unexpanded node counts as non-leaf so the user can still expand it.
          return false;
        }

        #endregion
    }
}
