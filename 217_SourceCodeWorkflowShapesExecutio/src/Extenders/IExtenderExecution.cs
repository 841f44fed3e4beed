namespace SourceCode.Workflow.Runtime.Extenders
{
	/// <summary>
	/// A shape's runtime step: the <see cref="AssemblyExtender"/> creates it by type name and runs
	/// it with the workflow server's context and the shape's configured values.
	/// </summary>
	public interface IExtenderExecution<T>
	{
		void Run(T context, IResolverContext resolver);
	}
}
