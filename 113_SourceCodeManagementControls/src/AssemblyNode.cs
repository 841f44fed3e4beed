using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Tree;
namespace SourceCode.Management.Controls
{
	/// <summary>
	/// Comparison node for a custom assembly. It stays hidden once a model exists, unless the
	/// comparison flags it as incompatible.
	/// </summary>
	internal class AssemblyNode : ComplexTypeNode
	{
		public AssemblyNode(ComplexType type) : base(type)
		{
		}

		/// <summary>
		/// Updates the visibility based on the model. When a model exists the type must not be visible.
		/// </summary>
		protected internal override void CheckVisibility()
		{
			// This only ever hides the node. Nothing here makes it visible again.
			if (this.Model != null)
			{
				if (this.Visible)
				{
					this.Visible = false;
				}
			}
		}

		/// <summary>
		/// Auto-resolution always keeps the source side of the comparison.
		/// </summary>
		internal override void AutoResolve(ComparisonResult comparisonResult)
		{
			this.UseSource(comparisonResult.Source);
		}

		protected override void OnCompare()
		{
			base.OnCompare();
			// Code 2005 is the result this node reports as an incompatible customization. It is
			// forced visible with a hyperlinked status even when a model exists.
			if (this.ComparisonResult != null && this.ComparisonResult.Code == 2005)
			{
				this.Status = Resources.IncompatibleCustomization;
				this.StatusIsHyperlink = true;
				this.Visible = true;
			}
			else
			{
				this.CheckVisibility();
			}
		}
	}
}
