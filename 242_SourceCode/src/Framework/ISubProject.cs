namespace SourceCode.Framework
{
	/// <summary>
	/// A project held inside another project.
	/// </summary>
	public interface ISubProject : IBuildProject
	{
		IProject ParentProject { get; }
	}
}
