using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing a service object service reference model element.
    /// </summary>
    internal class ServiceObjectNodeRef : ComplexTypeNodeRef
    {
        /// <summary>
        /// Class constructor, sets underlying item and reads name using display name
        /// </summary>
        /// <param name="typeRef">a reference to type object</param>
        public ServiceObjectNodeRef(TypeRef typeRef) : base(typeRef){}

        /// <summary>
        /// Visibility is recomputed after the base has handled the linked node's removal.
        /// </summary>
        protected internal override void OnLinkedNodeRemoving(ViewModelNode linkedNode)
        {
            base.OnLinkedNodeRemoving(linkedNode);
            CheckVisibility();
        }

        /// <summary>
        /// Shown only while linked, and only when its nearest visible parent is a SmartObject node
        /// or reference.
        /// </summary>
        protected internal override void CheckVisibility()
        {
            ViewModelNode visibleParent = VisibleParent;
            this.Visible = (this.LinkedNode != null) && ((visibleParent is SmartObjectNode) || (visibleParent is SmartObjectNodeRef));
        }

        /// <summary>
        /// Mirrors the linked node's checkbox, but only at top level (no visible parent) or under a
        /// SmartObject reference. Everywhere else there is no checkbox.
        /// </summary>
        protected override bool GetHasCheckbox()
        {
            ViewModelNode visibleParent = this.VisibleParent;
            if ((visibleParent == null) || (visibleParent is SmartObjectNodeRef))
            {
                if (this.LinkedNode != null)
                {
                    return this.LinkedNode.HasCheckbox;
                }
            }
            return false;
        }
    }
}
