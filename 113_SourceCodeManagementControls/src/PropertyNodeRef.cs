/*
 * Tree node for a property reference that expands when activated, adding up to three children: the
 * referenced target, the return type and the current value. The target and the value are used only
 * when they implement ITypedItem. Each candidate node is added only if the model created one, it
 * is not already a child, and the framework does not judge it recursive relative to this node. The
 * label is the reference's expression string, and the node is always hidden.
 */
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    internal class PropertyNodeRef : MemberRefNode
    {
        public PropertyNodeRef(PropertyRef propertyRef)
            : base(propertyRef)
        {
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            Expand();
        }

        protected override void OnExpand()
        {
            base.OnExpand();
            var propertyRef = (PropertyRef)UnderlyingItem;
            var target = propertyRef.Target;
            ViewModelNode viewModelNode;
            if (target is ITypedItem)
            {
                viewModelNode = Model.CreateNode(this, target);
                // Three guards: null means the model made no node for the item, Contains stops a
                // duplicate child, and IsRecursiveItem rejects a node that would loop back through
                // this node.
                if (viewModelNode != null && !Nodes.Contains(viewModelNode) && !ViewModelNode.IsRecursiveItem(this, viewModelNode))
                    Nodes.Add(viewModelNode);
            }

            // Unlike the target and the value, the return type is added whenever it is non-null,
            // whatever its kind.
            var returnType = propertyRef.ReturnType;
            if (returnType != null)
            {
                viewModelNode = Model.CreateNode(this, returnType);
                if (viewModelNode != null && !Nodes.Contains(viewModelNode) && !ViewModelNode.IsRecursiveItem(this, viewModelNode))
                    Nodes.Add(viewModelNode);
            }

            var refBase = propertyRef.Value;
            if (refBase is ITypedItem)
            {
                viewModelNode = Model.CreateNode(this, refBase);
                if (viewModelNode != null && !Nodes.Contains(viewModelNode) && !ViewModelNode.IsRecursiveItem(this, viewModelNode))
                    Nodes.Add(viewModelNode);
            }
        }

        protected internal override void OnLinkedNodeAdded(ViewModelNode linkedNode)
        {
            base.OnLinkedNodeAdded(linkedNode);
        }

        protected internal override void OnLinkedNodeRemoving(ViewModelNode linkedNode)
        {
            base.OnLinkedNodeRemoving(linkedNode);
        }

        protected internal override void CheckVisibility()
        {
            Visible = false;
        }

        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            // Turning off name linking keeps Name as the rendered property expression rather than
            // the underlying item's name.
            LinkUnderlyingName = false;
            Name = ExpressionVisitor.Default.GetExpressionString((PropertyRef)UnderlyingItem);
        }
    }
}
