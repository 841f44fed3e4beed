using SourceCode.Configuration.Checklist.Storage;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for Resource.
	/// </summary>
	public class Resource : Resolver
	{
		protected override string GetValue()
		{
			// The concatenated child values form the resource key.
			return TaskResources.Lookup(base.GetValue());
		}
	}
}
