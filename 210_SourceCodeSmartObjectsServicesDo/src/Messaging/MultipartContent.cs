/*
 * Shared base for multipart parts. The constructor parses the disposition and content type strings
 * into System.Net.Mime objects, and subclasses write the part through WriteToSteam.
 */
using System.IO;
using System.Net.Mime;
using System.Text;
using SourceCode.SmartObjects.Services.DocuSign.Interfaces;

namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	public abstract class MultipartContent : IMultipartContent
	{
		public ContentDisposition ContentDisposition { get; set; }
		public ContentType ContentType { get; set; }
		public Encoding Encoding { get; set; }
		protected string FileName { get; private set; }
		protected MultipartContent(string disposition, string contentType ) : this(disposition, contentType, string.Empty)
		{
		}
		protected MultipartContent(string disposition, string contentType, string fileName)
		{
			ContentDisposition = new ContentDisposition(disposition);
			ContentType = new ContentType(contentType);
			// UTF-8 without a byte-order mark, so no BOM bytes are written into the body.
			Encoding = new UTF8Encoding(false);

			// An empty name leaves FileName null and adds no filename parameter to the
			// disposition.
			if (!string.IsNullOrEmpty(fileName))
			{
				ContentDisposition.FileName = fileName;
				FileName = fileName;
			}
		}

		public abstract void WriteToSteam(string boundary, Stream stream);

	}
}
