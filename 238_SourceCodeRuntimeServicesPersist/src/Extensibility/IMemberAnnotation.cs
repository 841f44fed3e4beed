using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Adds to the items a runtime service serves, and follows their deployment: exported for one
	/// runtime service, which imports it with <see cref="MemberAnnotationImportManyAttribute"/>.
	/// </summary>
	public interface IMemberAnnotation
	{
		void Annotate(MemberItemBase memberItem, IQueryContext queryContext, GetItemOptions getOptions);

		DeploymentResults Deploying(MemberItemBase memberItem, IQueryContext queryContext);

		DeploymentResults Deployed(MemberItemBase memberItem, IQueryContext queryContext);
	}
}
