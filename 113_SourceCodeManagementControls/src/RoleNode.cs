/*
 * Role node whose automatic resolution takes the target item when the comparison reports it
 * identical, and passes every other result to the base ComplexTypeNode rule.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class RoleNode : ComplexTypeNode
	{
		#region Constructors

		public RoleNode(ComplexType type) : base(type) { }

		#endregion Constructors

		#region Internal Methods

		internal override void AutoResolve(ComparisonResult comparisonResult)
		{
			if (comparisonResult.ComparisonStatus == ComparisonStatus.Identical)
			{
				this.UseTarget(comparisonResult.Target);
				return;
			}
			base.AutoResolve(comparisonResult);
		}
		#endregion Internal Methods
	}
}
