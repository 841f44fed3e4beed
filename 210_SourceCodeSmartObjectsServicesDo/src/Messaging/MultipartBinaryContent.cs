/*
 * Writes one file part of a multipart body and then closes the body. With boundary "b" the output
 * is "--b", the Content-Type and Content-Disposition lines, a blank line, the raw bytes, a line
 * break and "--b--". Because "--b--" ends the body, this part belongs last in Parts.
 */
using System;
using System.IO;
using System.Net.Mime;
using System.Text;

namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	public class MultipartBinaryContent : MultipartContent
	{
		private const string ContentTypeFormat = "Content-Type: {0}";
		private const string ContentDispositionFormat = "Content-Disposition: {0}; filename=\"{1}\"";
		private const string OpenBoundaryFormat = "--{0}";
		private const string CloseBoundaryFormat = "--{0}--";
		private readonly byte[] _partContent;
		
		public MultipartBinaryContent(byte[] content, string disposition, string contentType) : this(content,disposition, contentType, string.Empty)
		{
		}

		public MultipartBinaryContent(byte[] content, string disposition, string contentType, string fileName) : base(disposition, contentType, fileName)
		{
			_partContent = content;
		}

		public override void WriteToSteam(string boundary, Stream stream)
		{
			// FileName is checked first; the three-argument constructor leaves it unset, so such a
			// part cannot be written.
			Verify.StringNotNullOrEmpty("FileName", FileName);
			using (StreamWriter streamWriter = new StreamWriter(stream, Encoding, 1024, true))
			{
				streamWriter.WriteLine(OpenBoundaryFormat, boundary);
				streamWriter.WriteLine(ContentTypeFormat, ContentType.MediaType);
				streamWriter.WriteLine(ContentDispositionFormat, ContentDisposition.DispositionType,FileName);
				streamWriter.WriteLine();
				// Flush pushes the buffered header text out before the bytes go straight to the
				// stream; without it the bytes would land ahead of the headers.
				streamWriter.Flush();
				stream.Write(_partContent, 0, _partContent.Length);
				streamWriter.WriteLine();
				streamWriter.WriteLine(CloseBoundaryFormat, boundary);
				streamWriter.Close();
			}
		}
	}
}
