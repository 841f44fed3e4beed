/*
 * Concrete responses: RestResponse holds the raw reply, and RestResponse<T> adds a parsed object.
 */
using SourceCode.SmartObjects.Services.DocuSign.Interfaces;

namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
    public class RestResponse<T> : HttpResponse, IRestResponse<T> where T : class
	{
		public T ResponseObject { get; set; }

        public RestResponse(IRestResponse response)
        {
            ContentString = response.ContentString;
            Headers = response.Headers;
            Status = response.Status;
            // Set after Status, so the setter's mapping from the code overwrites the copied
            // Status.
            StatusCode = response.StatusCode;
        }

        public RestResponse()
        {
           
        }
	}

    public class RestResponse : HttpResponse, IRestResponse
    {

    }
}
