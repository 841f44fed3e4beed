using System;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.ModelBuilders;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Management.Controls
{
  /// <summary>
  /// Reference view node that represents a SmartForms Form.
  /// </summary>
  public class AddItemViewSmartFormsNodeRef : AddItemViewComplexTypeNodeRef
  {
    #region Constructor
    /// <summary>
    /// Initializes a new instance of the AddItemViewSmartFormsNodeRef class.
    /// </summary>
    /// <param name="memberRef">underlying model item</param>
    public AddItemViewSmartFormsNodeRef(MemberRefBase memberRef)
      : base(memberRef)
    {
    }
    #endregion

        #region Implementation

        /// <summary>
        /// Activates the node using the base implementation.
        /// </summary>
        protected override void OnActivate()
        {
            // Adds nothing to the base activation.
            base.OnActivate();
        }

        ///<summary>
        ///Expands the linked node and adds its validation pattern and image references.
        ///</summary>
        protected override void OnExpand()
        {
            // Children are copied from the linked form node; without a link this node stays empty.
            if (this.LinkedNode != null)
            {
                // Turn off model events (needed to be able to avoid doubling nodes!)
                DeactivateModelEvents();
                try
                {
                    // The linked node is expanded first so its children exist before they are
                    // copied.
                    if (!this.LinkedNode.HasExpandedOnce)
                    {
                        this.LinkedNode.Expand();
                    }
                    // Only validation pattern and image references are copied; other children of
                    // the form are not.
                    foreach (ViewModelNode underlyingNode in this.LinkedNode.Nodes.Where(x => x is AddItemViewValidationPatternNodeRef || x is AddItemViewImageNodeRef))
                    {
                        ViewModelNode createdNode = Model.CreateNode(this, underlyingNode.UnderlyingItem);
                        if (createdNode != null)
                        {
                            // A node that already exists is not added twice but is still expanded
                            // below.
                            if (!ViewModelNode.IsRecursiveItem(this, createdNode) && !this.Nodes.Contains(createdNode))
                            {
                                this.Nodes.Add(createdNode);
                            }
                            // Each copied child is expanded at once, so its own children exist
                            // before the user opens it.
                            createdNode.Expand();
                        }
                    }
                }
                finally
                {
                    // sanity
                    ActivateModelEvents();
                }
            }
        }
    #endregion
  }
}
