using System.Linq;

namespace SourceCode.Management.Controls
{
    using SourceCode.ComponentModel;

    /// <summary>
    /// Class used for representing a service object.
    /// </summary>
    /// <remarks>
    /// This node does not contribute in building up the model used by the Add Item page. Service Objects are never added.
    /// </remarks>
    public class AddItemViewServiceObjectNode : AddItemViewComplexTypeNode
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddItemViewServiceObjectNode class.
        /// </summary>
        /// <param name="complexType">underlying model item</param>
        public AddItemViewServiceObjectNode(ComplexType complexType)
            : base(complexType)
        {
        }
        #endregion

        #region IsLeafNode override
        /// <summary>
        /// Implementation specific decision for whether this should be treated as a leaf node.
        /// </summary>
        /// <returns>true if it should otherwise false</returns>
        internal override bool IsLeafNode()
        {
            // Default operation is to return true/leaf node if the node has not expanded yet.
            // This can lead to 'zombie' expansion nodes...
            if (this.HasExpandedOnce &&
                !this.Nodes.Where(x => !this.Model.IsHiddenItem(x)).Any())
            {
                // Only after a real expansion can an empty visible child list be trusted; before
                // that the node keeps its expand sign.
                return true;
            }
            // Not yet expanded, or at least one child is not hidden, so the node still offers
            // expansion.
            return false;
        }
        #endregion
    }
}
