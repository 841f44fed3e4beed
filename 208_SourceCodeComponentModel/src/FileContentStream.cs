using System;
using System.IO;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Holds the content written to a file item until the stream is closed, when it is handed to
	/// the model to store. While it is open the model answers reads of the file from it.
	/// </summary>
	internal sealed class FileContentStream : MemoryStream
	{
		private Action<FileContentStream> _commit;

		public FileContentStream(Uri uri, Action<FileContentStream> commit)
		{
			Uri = uri;
			_commit = commit;
		}

		public Uri Uri { get; private set; }

		protected override void Dispose(bool disposing)
		{
			var commit = _commit;
			_commit = null;
			if (disposing && commit != null)
				commit(this);
			base.Dispose(disposing);
		}
	}
}
