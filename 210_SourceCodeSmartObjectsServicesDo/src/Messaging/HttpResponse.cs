/*
 * Base for responses: setting StatusCode also sets Status. It maps 200, 201 and 204 to Success,
 * 202 to Pending, 401 to Unauthorized and every other code to Error. Status can still be assigned
 * afterwards, so the last write wins.
 */
using System.Net;
using SourceCode.SmartObjects.Services.DocuSign.Interfaces;

namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	public abstract class HttpResponse : IHttpResponse
	{
		private HttpStatusCode _httpStatusCode;
		public string ContentString { get; set; }
		public ResponseStatus Status { get; set; }
		public HttpStatusCode StatusCode
		{
			get
			{
				return _httpStatusCode;
			}
			set
			{
			    switch (value)
				{
					case HttpStatusCode.OK:
					case HttpStatusCode.Created:
					case HttpStatusCode.NoContent:
						Status = ResponseStatus.Success;
						break;
					case HttpStatusCode.Accepted:
						Status = ResponseStatus.Pending;
						break;
                    case HttpStatusCode.Unauthorized:
                        Status = ResponseStatus.Unauthorized;
						break;
					default:
						Status = ResponseStatus.Error;
						break;
				}
				_httpStatusCode = value;
			}
		}
		public WebHeaderCollection Headers { get; set; }
	}
}
