/*
 * Response carrying the body as raw bytes, which ExecuteBinary stores in DataContent.
 */
using SourceCode.SmartObjects.Services.DocuSign.Interfaces;

namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	public class BinaryResponse : HttpResponse, IBinaryResponse
	{
		
		public byte[] DataContent { get; set; }
	}
}
