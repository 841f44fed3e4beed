/*
 * View node that relabels its type as the default page when its item's unique name equals the
 * model's default node. Code 202 resolves to the target, an identical comparison to the source,
 * and anything else to the base rule.
 */
using System;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class ViewNode : ComplexTypeNode
	{
		#region Constructors

		public ViewNode(ComplexType type) : base(type) { }

		#endregion //Constructors

		#region Protected Methods

		protected internal override void ResolveProperties()
		{
			base.ResolveProperties();

			// Casting to object makes this call Equals(object), comparing the name with the
			// DefaultNode value itself.
			if (this.UnderlyingItem.UniqueName.Equals((object)Model.DefaultNode))
				this.Type = String.Format(Resources.PageTypeDefault, UIModelConstants.GetItemType(this.UnderlyingItem));
		}

		#endregion //Protected Methods

		internal override void AutoResolve(ComparisonResult comparisonResult)
		{
			if (comparisonResult.Code == 202)
			{
				this.UseTarget(comparisonResult.Target);
				return;
			}
			else if (comparisonResult.ComparisonStatus == ComparisonStatus.Identical)
			{
				this.UseSource(comparisonResult.Source);
				return;
			}
			base.AutoResolve(comparisonResult);
		}
	}
}
