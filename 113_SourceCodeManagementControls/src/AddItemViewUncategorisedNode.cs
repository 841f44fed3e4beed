using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.SmartObjects;
using smo = SourceCode.ComponentModel.SmartObjects;
using sodt = SourceCode.ComponentModel.SmartObjects.DataTags;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The view model that represents uncatergorised items.
    /// </summary>
    public class AddItemViewUncategorisedNode : AddItemViewNodeBase
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="AddItemViewUncategorisedNode"/> class with the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        public AddItemViewUncategorisedNode(Model model) : base(model)
        {
        }

        #region Protected Methods

        /// <summary>
        /// Resolves the node's display name and other properties.
        /// </summary>
        protected internal override void ResolveProperties()
        {
            HasCheckbox = false;
            Checked = CheckState.Unchecked;
            Name = Resources.UncategorisedNodeName;
            Type = string.Empty;
            Image = UIModelConstants.Uncategorized;
        }

        #endregion Protected Methods

        /// <summary>
        /// Gets an integer value that represents the node's sorting priority.
        /// </summary>
        /// <value>An integer value that represents the node's sorting priority.</value>
        public override int SortingPriority
        {
            // This fixed priority sets where the uncategorised group sorts among its sibling
            // nodes.
            get { return 500; }
        }

        #region Internal Methods

        /// <summary>
        /// Performs a check to determine if the model node is a leaf node.
        /// </summary>
        /// <returns>Whether or not the current node is a leaf node.</returns>
        internal override bool IsLeafNode()
        {
            // If the uncategorised node has expanded and has no child that is not hidden, it is a leaf node.
            if (HasExpandedOnce)
            {
                // Hidden children, such as tag-only namespace entries, do not count. A group whose
                // only children are hidden therefore shows as empty.
                var hasShownChild = Nodes.Where(x => !Model.IsHiddenItem(x)).Any();
                if (!hasShownChild)
                {
                    return true;
                }
            }

            // Before its first expansion the group is never reported as a leaf, because its
            // children are not known yet.
            return false;
        }

        #endregion Internal Methods
    }
}
