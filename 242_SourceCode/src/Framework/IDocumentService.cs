/*
 * Lets code work on a file's editor window by file name: open, show, caption, save and close it,
 * read or replace its text, test whether it can be edited, and check it out.
 */
using System.IO;

namespace SourceCode.Framework
{
	/// <summary>
	/// The host's editor windows and source control, by file name.
	/// </summary>
	public interface IDocumentService
	{
		bool IsWindowOpen(string fileName);
		void ShowWindow(string fileName);
		void ShowWindow(string fileName, bool activate, bool showCode);
		void UpdateWindowCaption(string fileName, string caption);
		void SaveWindow(string fileName);
		void CloseWindow(string fileName, bool save);
		/// <summary>
		/// The text comes back as a reader, while SetWindowContent takes the replacement text as
		/// one whole string.
		/// </summary>
		TextReader GetWindowContent(string fileName);
		void SetWindowContent(string fileName, string content);
		bool IsDocumentEditable(string fileName);
		void CheckOutDocument(string fileName);
	}
}
