using System;

using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents a collection of <see cref="ProcessDependency"/> objects.
	/// </summary>
	/// <remarks>A <see cref="ProcessDependencies"/> instance always belongs to a parent <see cref="Process"/>.</remarks>
	public sealed class ProcessDependencies : PersistableObjectList<ProcessDependency>
	{
		internal ProcessDependencies(Process process)
			: base(process)
		{
		}

		/// <summary>
		/// Creates a new <see cref="ProcessDependency"/> instance with the specified
		/// <paramref name="typeName"/> with a GUID of all zeros.
		/// </summary>
		/// <param name="typeName">The type name of the object to create. This must be equal to
		/// <see cref="PersistableObject.TypeName"/>.</param>
		/// <returns>An instance of <see cref="ProcessDependency"/> type.</returns>
		protected override PersistableObject CreateNonPublicInstance(string typeName)
		{
            // ProcessDependency is not publicly creatable, so the loader needs this hook to build
            // it from its type name; the match ignores case.
            return string.Equals("ProcessDependency", typeName, StringComparison.OrdinalIgnoreCase)
                ? new ProcessDependency()
                : base.CreateNonPublicInstance(typeName);
        }
	}
}
