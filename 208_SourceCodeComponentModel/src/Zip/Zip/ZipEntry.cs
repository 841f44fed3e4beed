using System.IO.Compression;

namespace SourceCode.ComponentModel.Zip.Zip
{
	/// <summary>
	/// An entry of a zip archive, as the selection criteria test it.
	/// </summary>
	internal class ZipEntry
	{
		private readonly ZipArchiveEntry _entry;

		internal ZipEntry(ZipArchiveEntry entry)
		{
			_entry = entry;
		}

		/// <summary>
		/// The size of the entry's content before compression.
		/// </summary>
		internal long UncompressedSize
		{
			get { return _entry.Length; }
		}

		/// <summary>
		/// Directory entries are the ones whose name ends with a slash.
		/// </summary>
		internal bool IsDirectory
		{
			get { return _entry.FullName.EndsWith("/") || _entry.FullName.EndsWith("\\"); }
		}
	}
}
