/*
 * Writes one text part of a multipart body: "--" plus the boundary, then Content-Type,
 * Content-Disposition, a blank line and the text. It writes no closing delimiter, so a later part
 * such as MultipartBinaryContent must end the body.
 */
using System.IO;
using System.Net.Mime;

namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	public class MultipartStringContent : MultipartContent
	{
		private const string ContentTypeFormat = "Content-Type: {0}";
		private const string ContentDispositionFormat = "Content-Disposition: {0}";
		private const string OpenBoundaryFormat = "--{0}";
		private readonly string _partContent;
		
		internal MultipartStringContent(string content, string disposition, string contentType)
			: this(content, disposition, contentType, string.Empty)
		{
		}

		internal MultipartStringContent(string content, string disposition, string contentType, string fileName) : base(disposition, contentType, fileName)
		{
			_partContent = content;
		}
		public override void WriteToSteam(string boundary, Stream stream)
		{
			// The writer leaves the stream open, so later parts can still write to the same
			// request stream.
			using (var streamWriter = new StreamWriter(stream, Encoding, 1024, true))
			{
				streamWriter.WriteLine(OpenBoundaryFormat, boundary);
				streamWriter.WriteLine(ContentTypeFormat, ContentType.MediaType);
				// The whole ContentDisposition value is written, so any filename parameter set by
				// the base constructor appears on this line.
				streamWriter.WriteLine(ContentDispositionFormat, ContentDisposition);
				streamWriter.WriteLine();
				streamWriter.WriteLine(_partContent);
				streamWriter.Close();
			}
		}
	}
}
