/*
 * Passes text file reads and writes straight through to System.IO.File.
 */
using System.IO;

namespace SourceCode.Forms.Utilities
{
	public class FileHelper : IFileHelper
	{
		public string ReadAllText(string path)
		{
			return File.ReadAllText(path);
		}

		public void WriteAllText(string path, string contents)
		{
			File.WriteAllText(path, contents);
		}
	}
}
