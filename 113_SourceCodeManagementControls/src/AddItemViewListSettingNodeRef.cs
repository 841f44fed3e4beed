/*
 * Reference-node counterparts of the setting nodes, built from a TypeRef instead of a ComplexType.
 * Each one hides itself unconditionally, so unlike the service object reference node it never
 * looks at a linked node or its parent.
 */
namespace SourceCode.Management.Controls
{
    using SourceCode.ComponentModel;

    internal class AddItemViewListSettingNodeRef : AddItemViewComplexTypeNodeRef
    {
        public AddItemViewListSettingNodeRef(TypeRef typeRef)
            : base(typeRef)
        {
        }
        /// <summary>
        /// Replaces the base rule outright instead of calling it first, so whatever visibility the
        /// base class would work out is discarded.
        /// </summary>
        protected internal override void CheckVisibility()
        {
            Visible = false;
        }
    }

    internal class AddItemViewWorkflowSettingNodeRef : AddItemViewComplexTypeNodeRef
    {
        public AddItemViewWorkflowSettingNodeRef(TypeRef typeRef)
            : base(typeRef)
        {
        }
        protected internal override void CheckVisibility()
        {
            Visible = false;
        }
    }

    internal class AddItemViewEventReceiverSettingNodeRef : AddItemViewComplexTypeNodeRef
    {
        public AddItemViewEventReceiverSettingNodeRef(TypeRef typeRef)
            : base(typeRef)
        {
        }
        protected internal override void CheckVisibility()
        {
            Visible = false;
        }
    }
}
