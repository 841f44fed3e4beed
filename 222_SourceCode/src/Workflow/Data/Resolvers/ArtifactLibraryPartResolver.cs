/*
 * Returns whatever KOHelper.GetStringTableValue gives for the data string in the resolver
 * manager's context, which the constructor requires; setting a value does nothing.
 */
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Data.Resolvers
{
	public class ArtifactLibraryPartResolver : RuntimeDataResolverBase
	{
		public ArtifactLibraryPartResolver()
		{
			RequiresContext = true;
		}

		public override string Id => "08DF2548-ADC5-4b80-80EF-3C52EE1D520E";

		public override object OnGetValue(string data)
		{
			return KOHelper.GetStringTableValue(ResolverManager.Context, data);
		}

		public override void OnSetValue(string data, object value)
		{
		}
	}
}
