using SourceCode.ProjectSystem;

namespace SourceCode.Framework
{
	/// <summary>
	/// A project item that holds references.
	/// </summary>
	public interface IReferenceContainer
	{
		ReferenceCollection References { get; }
	}
}
