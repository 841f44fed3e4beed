/*
 * Reference to a SmartObject that, once activated, expands by copying selected children of its
 * linked node into its own subtree. Only data references, association references and service
 * object references are copied. Expansion also runs when a link arrives while the node is still
 * empty, and every expansion or property resolution re-derives the displayed Type.
 */
using System;
using Microsoft.VisualStudio.GraphModel;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class SmartObjectNodeRef : ComplexTypeNodeRef
	{
		#region Constructors

		public SmartObjectNodeRef(TypeRef typeRef) : base(typeRef) { }

		#endregion Constructors

		#region Protected Methods

		protected override void OnActivate()
		{
			base.OnActivate();

			this.Expand();
		}

		protected override void OnExpand()
		{
			// Copies children only when linked and IsInCategory holds; otherwise only the type is
			// refreshed.
			if (this.LinkedNode != null && this.IsInCategory())
			{
				// Expands the linked node first so that its Nodes collection is filled before it
				// is read.
				this.LinkedNode.Expand();
				this.DeactivateModelEvents();

				foreach (var origNode in this.LinkedNode.Nodes)
				{
					if (origNode is SmartObjectDataNodeRef || origNode is SmartObjectAssociationNodeRef || origNode is ServiceObjectNodeRef)
					{
						// Skips children that would make the tree recurse into this node.
						if (!ViewModelNode.IsRecursiveItem(this, origNode))
						{
							// A new node is created from each underlying item under this node, so
							// the copies belong to this reference rather than to the linked node.
							ViewModelNode createdNode = this.Model.CreateNode(this, origNode.UnderlyingItem);

							if (!this.Model.IsHiddenItem(createdNode))
								this.Nodes.Add(createdNode);
						}
					}
				}

				this.ActivateModelEvents();
			}

			this.ResolveType();
		}

		#endregion //Protected Methods

		#region Protected Internal Methods

		protected internal override void OnLinkedNodeAdded(ViewModelNode linkedNode)
		{
			// Calls OnExpand directly rather than Expand.
			base.OnLinkedNodeAdded(linkedNode);

			//Expand if not done yet
			if (this.Nodes.Count == 0)
				OnExpand();
		}

		protected internal override void OnLinkedNodeRemoving(ViewModelNode linkedNode)
		{
			base.OnLinkedNodeRemoving(linkedNode);
		}

		protected internal override void ResolveProperties()
		{
			base.ResolveProperties();
			this.ResolveType();
		}

		#endregion //Protected Internal Methods

		#region Private

		protected void ResolveType()
		{
			// Passes the node itself, not its underlying item, to GetItemType.
			Type = UIModelConstants.GetItemType(this);
		}
		#endregion //Private
	}
}
