/*
 * Response wrappers that share a success flag and the HTTP response message. The subclasses add
 * either a single typed value or a list of them.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    public class ResponseModel
    {
        /// <summary>
        /// The defaults describe a failure, so an instance that is never filled in reads as
        /// unsuccessful with status 500.
        /// </summary>
        public ResponseModel()
        {
            IsSuccess = false;
            ResponseMessage = new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }

        public bool IsSuccess { set; get; }
        public HttpResponseMessage ResponseMessage { set; get; }
    }

    public class HttpResponseCollectionModel<T> : ResponseModel
    {
        public List<T> Value { set; get; }
    }

    public class HttpResponseModel<T> : ResponseModel
    {
        public T Value { set; get; }
    }
}
