/*
 * A RestRequest that also carries a boundary and an ordered list of parts. ExecuteMultiPart puts
 * Boundary into the content type and passes it to each part as it writes them in list order.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.DocuSign.Interfaces;

namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	internal class MultipartRestRequest : RestRequest, IMultipartRestRequest
	{
		private const string DefaultBoundary = "zenretra";
		public MultipartRestRequest(System.Uri hostUri) : this(hostUri, string.Empty)
		{
		}

		public MultipartRestRequest(System.Uri hostUri, string path) : this(hostUri, path, DefaultBoundary)
		{
		}

		public MultipartRestRequest(System.Uri hostUri, string path, string boundary)
			: base(hostUri, path)
		{
			Boundary = boundary;
			Parts = new List<IMultipartContent>();
		}

		public string Boundary { get; set; }

		public List<IMultipartContent> Parts { get; set; }
	}
}
