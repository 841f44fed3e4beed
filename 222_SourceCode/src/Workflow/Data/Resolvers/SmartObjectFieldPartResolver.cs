using SourceCode.Data.Resolvers;

namespace SourceCode.Workflow.Data.Resolvers
{
	/// <summary>
	/// Resolves a SmartObject field part (a SmartObject method's return property) at run time, the
	/// way the SmartObject resolver does, under the field part's resolver id.
	/// </summary>
	public sealed class SmartObjectFieldPartResolver : SmartObjectResolver
	{
		public override string Id
		{
			get { return ResolverConstants.SmartObjectPartResolverGUID; }
		}
	}
}
