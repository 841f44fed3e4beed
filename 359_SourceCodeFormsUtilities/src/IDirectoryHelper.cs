/*
 * Directory creation and existence check that NodeJsProcess calls through this interface.
 */
using System.IO;

namespace SourceCode.Forms.Utilities
{
	public interface IDirectoryHelper
	{
		DirectoryInfo CreateDirectory(string path);
		bool Exists(string path);
	}
}
