using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Runs each of a runtime service's annotations in turn.
	/// </summary>
	public static class MemberAnnotationExtensions
	{
		public static void Annotate(this IEnumerable<IMemberAnnotation> annotations, MemberItemBase memberItem, IQueryContext queryContext, GetItemOptions getOptions)
		{
			foreach (var annotation in annotations)
				annotation.Annotate(memberItem, queryContext, getOptions);
		}

		/// <summary>
		/// The results of all the annotations, in their order.
		/// </summary>
		public static DeploymentResults Deploying(this IEnumerable<IMemberAnnotation> annotations, MemberItemBase memberItem, IQueryContext queryContext)
		{
			var results = new DeploymentResults();
			foreach (var annotation in annotations)
				AddAll(results, annotation.Deploying(memberItem, queryContext));
			return results;
		}

		/// <summary>
		/// The results of all the annotations, in their order.
		/// </summary>
		public static DeploymentResults Deployed(this IEnumerable<IMemberAnnotation> annotations, MemberItemBase memberItem, IQueryContext queryContext)
		{
			var results = new DeploymentResults();
			foreach (var annotation in annotations)
				AddAll(results, annotation.Deployed(memberItem, queryContext));
			return results;
		}

		private static void AddAll(DeploymentResults results, DeploymentResults more)
		{
			if (more != null)
				foreach (var result in more)
					results.Add(result);
		}
	}
}
