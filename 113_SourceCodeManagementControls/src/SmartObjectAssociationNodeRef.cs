/*
 * Keeps a reference to a smart object association hidden and without a checkbox. Outside a compare
 * context and under a smart object node or ref, each visibility check marks the underlying member
 * reference Required exactly when it is linked.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class SmartObjectAssociationNodeRef : ComplexTypeNodeRef
	{
		public SmartObjectAssociationNodeRef(TypeRef typeRef) : base(typeRef)
		{
			this.HasCheckbox = false;
		}

		protected internal override void OnLinkedNodeRemoving(ViewModelNode linkedNode)
		{
			base.OnLinkedNodeRemoving(linkedNode);
			this.HasCheckbox = false;

			this.CheckVisibility();
		}

		protected internal override void CheckVisibility()
		{
			var link = this.UnderlyingItem as MemberRefBase;
			if (link != null && this.Model != null && this.Model.CompareContext == null)
			{
				if (this.Parent is SmartObjectNode || this.Parent is SmartObjectNodeRef)
				{
					if (LinkedNode != null)
						link.Required = true;
					else
						link.Required = false;
				}
			}
			this.Visible = false;
		}
	}
}
