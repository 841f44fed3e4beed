/*
 * Shows an association between two smart objects as a node in the comparison tree. The node stays
 * hidden unless validation reported errors. It finds its two end smart objects through its
 * children at positions 0 and 2. During auto-resolve it follows the target when both ends were
 * resolved to the target; otherwise it checks equal or modified associations and takes the source.
 */
using System.Linq;

using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class SmartObjectAssociationNode : ComplexTypeNode
	{
		public SmartObjectAssociationNode(ComplexType type) : base(type)
		{
		}

		/// <summary>
		/// The node is shown only when a model is attached and validation counted at least one
		/// error. A null ValidationResults or zero errors hides it.
		/// </summary>
		protected internal override void CheckVisibility()
		{
			if (this.Model != null)
			{
				if (this.ValidationResults != null && this.ValidationResults.ErrorCount > 0)
				{
					this.Visible = true;
				}
				else
				{
					this.Visible = false;
				}
			}
			else
			{
				this.Visible = false;
			}
		}

		/// <summary>
		/// Takes at most the first two property references whose item is a PropertyRef. It finds
		/// the first model node with each target TypeRef's id and returns the smart object nodes
		/// those member nodes link to. Ids with no node are dropped.
		/// </summary>
		SmartObjectNode[] GetSmartObjectNodes()
		{
			return (from x in this.Nodes
					where x is PropertyNodeRef
					select x).Cast<PropertyNodeRef>()
					.Where(p => p.UnderlyingItem is PropertyRef)
					.Select(t => ((PropertyRef)t.UnderlyingItem).Target.GetTargetOfType<TypeRef>())
					.Take(2).Select(t => this.Model.FindNodesFromUnderlyingItemId(((ModelItemBase)t).Id).Cast<MemberRefNode>().FirstOrDefault()).Where(x => x != null).Select(n => n.LinkedNode).Cast<SmartObjectNode>().ToArray();
		}

		/// <summary>
		/// Fewer than four children, an unlinked child or another child type gives null. Otherwise
		/// the first child's linked node's parent is returned if it is a SmartObjectNode.
		/// </summary>
		public SmartObjectNode SourceSmartObjectNode
		{
			get
			{
				if (this.Nodes.Count >= 4)
				{
					ViewModelNode viewModelNode = this.Nodes[0];
					if (viewModelNode is SmartObjectAssociationNodeRef)
					{
						if (((SmartObjectAssociationNodeRef)viewModelNode).LinkedNode != null)
						{
							return ((SmartObjectAssociationNodeRef)viewModelNode).LinkedNode.Parent as SmartObjectNode;
						}
					}
					else if (viewModelNode is PropertyNodeRef && ((PropertyNodeRef)viewModelNode).LinkedNode != null)
					{
						return ((PropertyNodeRef)viewModelNode).LinkedNode.Parent as SmartObjectNode;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Does the same lookup as the source end, but on the third child (index 2).
		/// </summary>
		public SmartObjectNode DestinationSmartObjectNode
		{
			get
			{
				if (this.Nodes.Count >= 4)
				{
					ViewModelNode viewModelNode = this.Nodes[2];
					if (viewModelNode is SmartObjectAssociationNodeRef)
					{
						if (((SmartObjectAssociationNodeRef)viewModelNode).LinkedNode != null)
						{
							return ((SmartObjectAssociationNodeRef)viewModelNode).LinkedNode.Parent as SmartObjectNode;
						}
					}
					else if (viewModelNode is PropertyNodeRef && ((PropertyNodeRef)viewModelNode).LinkedNode != null)
					{
						return ((PropertyNodeRef)viewModelNode).LinkedNode.Parent as SmartObjectNode;
					}
				}
				return null;
			}
		}

        internal override void AutoResolve(ComparisonResult comparisonResult)
        {
            var autoResolveSetCheckStateDone = false;

            var sourceSmartObject = this.SourceSmartObjectNode;
            var destinationSmartObject = this.DestinationSmartObjectNode;
            // When both ends were resolved to UseTarget, the association follows them. It switches
            // to the target, or is unchecked when no target exists.
            if (sourceSmartObject != null && sourceSmartObject.ComparisonResult != null
                && sourceSmartObject.ComparisonResult.Resolution == ConflictResolution.UseTarget
                && destinationSmartObject != null && destinationSmartObject.ComparisonResult != null
                && destinationSmartObject.ComparisonResult.Resolution == ConflictResolution.UseTarget)
            {
                if (comparisonResult.Target != null)
                {
                    if (comparisonResult.Resolution != ConflictResolution.UseTarget)
                        this.UseTarget(comparisonResult.Target);
                }
                else
                    this.Model.SetNodeCheckState(this, System.Windows.Forms.CheckState.Unchecked);
                autoResolveSetCheckStateDone = true;
            }

            if (!autoResolveSetCheckStateDone)
            {
                // Any status other than Equal or Modified leaves the node as it is. A resolution
                // other than None keeps the source, and None defers to the base auto-resolve.
                if (comparisonResult.ComparisonStatus == ComparisonStatus.Equal || comparisonResult.ComparisonStatus == ComparisonStatus.Modified)
                {
                    if (this.Checked != System.Windows.Forms.CheckState.Checked)
                        this.Model.SetNodeCheckState(this, System.Windows.Forms.CheckState.Checked);

                    if (comparisonResult.Resolution != ConflictResolution.None)
                        base.UseSource(comparisonResult.Source);
                    else
                        base.AutoResolve(comparisonResult);
                }
            }
        }
	}
}
