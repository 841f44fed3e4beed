using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Helpers
{
	/// <summary>
	/// File system operations used when installing control packages.
	/// </summary>
	public interface IFileHelper
	{
		void CopyFileToPath(string filePath, byte[] fileData);
		/// <summary>
		/// Save the file in the temp directory
		/// </summary>
		/// <param name="fileName">The file name</param>
		/// <param name="fileData">The file data</param>
		/// <param name="allowedExtensions">The list of file extensions the file is allowed to have</param>
		/// <returns>The file path where it was saved</returns>
		string SaveFileInTempDirectory(string fileName, byte[] fileData, List<string> allowedExtensions);
		/// <summary>
		/// Returns a path, presumably where the zip contents were extracted.
		/// </summary>
		string ExtractZipFiles(string zipFilePath);
		byte[] GetSpecificFileFromPath(string path, string filename);
		/// <summary>
		/// Takes a folder path and deletes files within it.
		/// </summary>
		void DeleteFiles(string folderPath);
		bool DirectoryExists(string path);
		string GetFullPath(string path);
		bool FileExists(string path);
		byte[] ReadAllBytes(string path);
	}
}
