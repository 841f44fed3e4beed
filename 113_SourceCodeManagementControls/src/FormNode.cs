/*
 * Form node that relabels its type as the default page when it is the model's default node. On
 * comparison it takes the target for code 202, the source when identical, and otherwise defers to
 * the base rule.
 */
using System;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class FormNode : ComplexTypeNode
	{
		#region Constructors

		public FormNode(ComplexType type) : base(type) { }

		#endregion //Constructors

		#region Protected Methods

		protected internal override void ResolveProperties()
		{
			base.ResolveProperties();

			// Compares this node itself with the default node, whereas ViewNode compares its
			// item's unique name.
			if (this.Equals(Model.DefaultNode))
				this.Type = string.Format(Resources.PageTypeDefault, UIModelConstants.GetItemType(this.UnderlyingItem));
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
