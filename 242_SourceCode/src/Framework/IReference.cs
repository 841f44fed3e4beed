using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// A reference of a project to an assembly, project or COM library.
	/// </summary>
	public interface IReference : IDisposable
	{
		string Name { get; }
		string Path { get; }
		bool CopyLocal { get; }
		IBuildProject Project { get; }
	}
}
