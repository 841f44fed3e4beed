using System.Collections.Generic;
using System.IO;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// The packed file contents extracted so far, keyed by their CRC, shared by all file actions.
	/// </summary>
	public static class ZipDataCache
	{
		public static Dictionary<string, MemoryStream> Cache { get; } = new Dictionary<string, MemoryStream>();
	}
}
