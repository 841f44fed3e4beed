/*
 * Service instance node that resolves an identical comparison by taking the target item. Any other
 * comparison result is handed to the base ComplexTypeNode auto-resolution.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	internal class ServiceInstanceNode : ComplexTypeNode
	{
		#region Constructors

		public ServiceInstanceNode(ComplexType type) : base(type) { }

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
