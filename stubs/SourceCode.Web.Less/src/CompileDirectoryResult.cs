// Stand-in for SourceCode.Web.Less: the outcome of compiling the LESS sheets of one folder.
using System.Collections.Generic;

namespace SourceCode.Web.Less
{
	public sealed class CompileDirectoryResult
	{
		public CompileDirectoryResult(string directory)
		{
			Directory = directory;
		}

		public string Directory { get; private set; }

		public IList<string> CompiledFiles { get; } = new List<string>();

		public IDictionary<string, string> Errors { get; } = new Dictionary<string, string>();
	}
}
