/*
 * SmartObject data node that appears only as a top-level entry. When a comparison reports it
 * identical, it keeps the source item rather than the target.
 */
using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class SmartObjectDataNode : ComplexTypeNode
	{
		#region Constructors

		public SmartObjectDataNode(ComplexType type) : base(type) { }

		#endregion //Constructors

		#region Protected Internal Methods

		protected internal override void CheckVisibility()
		{
			// Visible only when deployable, not nested under another ComplexTypeNode, and not
			// subscribed to by any SmartObjectDataNodeRef with this id. Without a model it is
			// always hidden.
			if (Model != null)
				Visible = IsDeployable && !(Parent is ComplexTypeNode) && !Model.GetNodesSubscribedToNodeId(Id).Where(x => x is SmartObjectDataNodeRef).Any();
			else
				Visible = false;
		}

		#endregion //Protected Internal Methods

		#region Internal Methods

		internal override void AutoResolve(ComparisonResult comparisonResult)
		{
			if (comparisonResult.ComparisonStatus == ComparisonStatus.Identical)
			{
				this.UseSource(comparisonResult.Source);
				return;
			}
			base.AutoResolve(comparisonResult);
		}
		#endregion Internal Methods
	}
}
