/*
 * Reference to SmartObject data that is shown only while it is linked and sits under a SmartObject
 * node or reference. Link changes refresh the parent's properties or re-run the visibility check.
 */
using System;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class SmartObjectDataNodeRef : ComplexTypeNodeRef
	{
		#region Constructors

		public SmartObjectDataNodeRef(TypeRef typeRef) : base(typeRef) { }

		#endregion Constructors

		#region Protected Methods

		protected override void OnActivate()
		{
			base.OnActivate();
		}

		#endregion Protected Methods

		#region Protected Internal Methods

		protected internal override void OnLinkedNodeAdded(ViewModelNode linkedNode)
		{
			base.OnLinkedNodeAdded(linkedNode);

			// Re-resolves the parent after a link is made; SmartObjectNodeRef.ResolveProperties,
			// for instance, also re-derives its Type.
			this.Parent.ResolveProperties();
		}

		protected internal override void OnLinkedNodeRemoving(ViewModelNode linkedNode)
		{
			base.OnLinkedNodeRemoving(linkedNode);

			// Visibility depends on LinkedNode, so it is re-evaluated once the base removal has
			// run.
			this.CheckVisibility();
		}

		protected internal override void CheckVisibility()
		{
			//Fix Object not set to an instance of an object exception for Compare Gateway Modeler bug#152208
			if (Model != null && Model.CompareContext == null)
			{
				Visible = false;
				return;
			}

			ViewModelNode visibleParent = VisibleParent;
			// When Model is null the early exit above is skipped and this rule still applies.
			this.Visible = LinkedNode != null && (visibleParent is SmartObjectNode || visibleParent is SmartObjectNodeRef);
		}

		#endregion //Protected Internal Methods
	}
}
