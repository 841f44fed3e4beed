using System.IO;

namespace SourceCode.IO
{
	/// <summary>
	/// Creates streams over temporary files for data too large to keep in memory.
	/// </summary>
	public static class TemporaryFileStreamFactory
	{
		/// <summary>
		/// Creates a read/write stream over a new temporary file that is deleted when the stream
		/// is closed.
		/// </summary>
		public static Stream CreateDefaultStream()
		{
			return new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
		}
	}
}
