using System.Linq;
using System.Resources;
using System.Windows.Forms;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The view model that represents webworkflow reference.
    /// </summary>
    public class AddItemViewWebWorkflowNodeRef : AddItemViewComplexTypeNodeRef
    {
        #region Public Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="AddItemViewWebWorkflowNodeRef"/> class with the specified smartobject reference.
        /// </summary>
        /// <param name="memberRef">The member reference smartobject.</param>
        public AddItemViewWebWorkflowNodeRef(MemberRefBase memberRef) : base(memberRef)
        {
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Called when the view model node activates and performs post-activation tasks.
        /// </summary>
        protected override void OnActivate()
        {
            // Activating this node expands it straight away, so its process children appear
            // without the user having to open it.
            base.OnActivate();
            Expand();
        }

        /// <summary>
        /// Called when the view model node expands its children.
        /// </summary>
        protected override void OnExpand()
        {
            // Unlike the data object reference, this override does not call the base expansion, so
            // only process children are added here.
            if (LinkedNode != null)
            {
                DeactivateModelEvents();
                try
                {
                    if (!LinkedNode.HasExpandedOnce)
                    {
                        LinkedNode.Expand();
                    }
                    // The model is read once into a local and reused for the check-state calls
                    // inside the loop.
                    var model = Model;
                    foreach (var child in LinkedNode.Nodes.Where(x => x is AddItemViewProcessNodeRef))
                    {
                        var node = Model.CreateNode(this, child.UnderlyingItem);
                        if (node != null)
                        {
                            if (!ViewModelNode.IsRecursiveItem(this, node))
                            {
                                if (!Nodes.Contains(node))
                                {
                                    Nodes.Add(node);
                                    // A newly added child takes the check state the model works
                                    // out for this parent. Children that were already present keep
                                    // their current state.
                                    model.SetNodeCheckState(node, model.CheckedStateFunction.Invoke(this));
                                }
                            }
                            // The child is expanded whether or not it was added here, so a skipped
                            // or duplicate child still has its subtree filled.
                            node.Expand();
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
    }
}
