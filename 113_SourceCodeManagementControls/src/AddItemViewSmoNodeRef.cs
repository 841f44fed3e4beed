using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The view model that represents smartobject.
    /// </summary>
    public class AddItemViewSmoNodeRef : AddItemViewComplexTypeNodeRef
    {
        #region Public Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="AddItemViewSmoNodeRef"/> class with the specified smartobject reference.
        /// </summary>
        /// <param name="memberRef">The member reference smartobject.</param>
        public AddItemViewSmoNodeRef(MemberRefBase memberRef) : base(memberRef)
        {
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Called when the view model node activates and performs post-activation tasks.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            Expand();
        }

        /// <summary>
        /// Called when the view model node expands its children.
        /// </summary>
        protected override void OnExpand()
        {
            // The base expansion runs before the linked node's children are copied in, so whatever
            // the base adds is already present when the duplicate check below runs.
            base.OnExpand();
            if (LinkedNode != null)
            {
                // Model events are paused while children are created and added, and the finally
                // block always turns them back on, even if creating a node throws.
                DeactivateModelEvents();
                try
                {
                    // The linked node has to be expanded at least once so its Nodes collection is
                    // filled before it is read.
                    if (!LinkedNode.HasExpandedOnce)
                    {
                        LinkedNode.Expand();
                    }

                    // Only tagged data and service object children are mirrored under this
                    // reference. Other kinds of child on the linked node are left out.
                    foreach (var child in LinkedNode.Nodes.Where(x => x is AddItemViewSmoDataNodeRef || x is AddItemViewServiceObjectNodeRef))
                    {
                        var node = Model.CreateNode(this, child.UnderlyingItem);
                        if (node != null)
                        {
                            node.Activate();
                            // A child that would repeat an item already above it in the chain is
                            // skipped, which stops endless nesting through references.
                            if (!ViewModelNode.IsRecursiveItem(this, node))
                            {
                                // This check keeps a child from being added twice when the node is
                                // expanded again.
                                if (!Nodes.Contains(node))
                                {
                                    Nodes.Add(node);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    ActivateModelEvents();
                }
            }
        }

        #endregion Protected Methods

        #region Public Properties

        /// <summary>
        /// Gets or sets a value that represents the checked state of the node.
        /// </summary>
        /// <value>A <see cref="CheckState"/> that represents the checked state of the node.</value>
        public override CheckState Checked
        {
            get
            {
                return base.Checked;
            }
            set
            {
                // The refresh only runs when the value really changes, so setting the same state
                // again does not rebuild the labels.
                if (base.Checked != value)
                {
                    base.Checked = value;

                    // Refresh the linked node to update the datatags
                    if (LinkedNode is AddItemViewSmoNode)
                        (LinkedNode as AddItemViewSmoNode).RefreshType();

                    // The linked node is refreshed first and this reference node second, so both
                    // show the same type label.
                    RefreshType();
                }
            }
        }

        #endregion Public Properties

        #region Internal Methods

        /// <summary>
        /// Resolve the type of view model node.
        /// </summary>
        internal void RefreshType()
        {
            if (Nodes.OfType<AddItemViewSmoDataNodeRef>().Where(x => x.Checked == CheckState.Checked).Any())
            {
                Type = string.Format("{0} {1}", "SmartObject", Resources.WithSmoDataTag); // type name from resx file, added to smartobject type node
            }
            else
            {
                Type = "SmartObject";
            }
        }
        #endregion Internal Methods
    }
}
