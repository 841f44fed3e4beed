/*
 * Defines three Add Item view nodes for complex types. Each one only passes its type to the base
 * constructor and overrides CheckVisibility so the node is hidden for every underlying type.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    internal class AddItemViewListSettingNode : AddItemViewComplexTypeNode
    {

        public AddItemViewListSettingNode(ComplexType type)
            : base(type)
        {
        }

        /// <summary>
        /// The base visibility check is not called, so no model, child or deployability state can
        /// make this node visible.
        /// </summary>
        protected internal override void CheckVisibility()
        {
            Visible = false;
        }
    }

    internal class AddItemViewWorkflowSettingNode : AddItemViewComplexTypeNode
    {

        public AddItemViewWorkflowSettingNode(ComplexType type)
            : base(type)
        {
        }

        protected internal override void CheckVisibility()
        {
            Visible = false;
        }
    }
    internal class AddItemViewEventReceiverSettingNode : AddItemViewComplexTypeNode
    {

        public AddItemViewEventReceiverSettingNode(ComplexType type)
            : base(type)
        {
        }

        protected internal override void CheckVisibility()
        {
            Visible = false;
        }
    }
}
