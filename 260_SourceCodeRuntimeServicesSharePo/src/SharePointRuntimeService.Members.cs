using System.Collections.Generic;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.SharePoint
{
	public abstract partial class SharePointRuntimeService
	{
		/// <summary>
		/// Gets the complex type of a type reference; none unless the service serves the type, in
		/// which case <see cref="GetItem"/> returns null.
		/// </summary>
		public virtual GetItemResult GetComplexType(GetItemOptions options)
		{
			return null;
		}

		/// <summary>
		/// Finds the type references that match; none unless the service serves the type, in which
		/// case <see cref="FindItems"/> gives an empty result.
		/// </summary>
		public virtual IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
		{
			return null;
		}

		/// <summary>
		/// Does the post deploy.
		/// </summary>
		public virtual void DoPostDeploy(DeploymentPlan plan)
		{
		}
	}
}
