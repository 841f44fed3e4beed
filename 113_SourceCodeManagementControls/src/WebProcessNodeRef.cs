/*
 * Reference node for a web process that adds no behaviour of its own. Activation and linked-node
 * add and remove notifications go straight to ComplexTypeNodeRef, while ProcessNodeRef routes its
 * error counts to a WebProcessNode parent.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class WebProcessNodeRef : ComplexTypeNodeRef
	{
		#region Constructors

		public WebProcessNodeRef(TypeRef typeRef) : base(typeRef) { }

		#endregion Constructors

		#region Protected Methods

		protected override void OnActivate()
		{
			base.OnActivate();
		}

		#endregion //Protected Methods

		#region Protected Internal Methods

		protected internal override void OnLinkedNodeAdded(ViewModelNode linkedNode)
		{
			base.OnLinkedNodeAdded(linkedNode);
		}

		protected internal override void OnLinkedNodeRemoving(ViewModelNode linkedNode)
		{
			base.OnLinkedNodeRemoving(linkedNode);
		}

		#endregion //Protected Internal Methods
	}
}
