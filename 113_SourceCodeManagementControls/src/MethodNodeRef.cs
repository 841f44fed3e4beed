/*
 * Tree node for a method reference that expands as soon as it is activated. Expanding adds a child
 * for the referenced method when it implements ITypedItem, and a child for the return type when
 * that is a TypeRef. The label is the reference rendered as an expression, and the node is always
 * hidden.
 */
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    internal class MethodNodeRef : MemberRefNode
    {
        public MethodNodeRef(MethodRef methodRef)
            : base(methodRef)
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

            // Model events are off while children are added; the finally block turns them back on
            // even if creating a node throws.
            DeactivateModelEvents();

            try
            {
                var methodRef = (MethodRef)UnderlyingItem;
                var method = methodRef.Target;
                if (method is ITypedItem)
                    Nodes.Add(Model.CreateNode(this, method));

                // The as cast yields null for return types that are not TypeRef, so only TypeRef
                // return types get a child node.
                var returnType = methodRef.ReturnType as TypeRef;
                if (returnType != null)
                    Nodes.Add(Model.CreateNode(this, returnType));
            }
            finally
            {
                ActivateModelEvents();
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

        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            // Name linking is turned off before Name is set, so the label stays the expression
            // string built from the method reference.
            LinkUnderlyingName = false;
            Name = ExpressionVisitor.Default.GetExpressionString((MethodRef)UnderlyingItem);
        }

        protected internal override void CheckVisibility()
        {
            Visible = false;
        }
    }
}
