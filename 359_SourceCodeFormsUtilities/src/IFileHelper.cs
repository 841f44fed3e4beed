namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// Interface to wrap up System.IO.File.
	/// </summary>
	public interface IFileHelper
	{
		/// <summary>
		/// Reads the contents of a text file.
		/// </summary>
		string ReadAllText(string path);

		/// <summary>
		/// Writes a text file.
		/// </summary>
		void WriteAllText(string path, string contents);

		bool Exists(string path);
	}
}
