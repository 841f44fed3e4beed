/*
 * Turns an unhandled exception into an HTTP 500 response whose body carries only a generic failure
 * message from resources. As an IHttpActionResult, Web API calls ExecuteAsync to get the response,
 * which is built synchronously and returned as a completed task.
 */
using Autofac;
using Autofac.Integration.WebApi;
using Newtonsoft.Json;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Workflow.Autofac;
using SourceCode.Web.Api.Workflow.DataContext;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Models;
using SourceCode.Web.Api.Workflow.Resources;
using System.Net.Http;
using System.Web.Http;

namespace SourceCode.Web.Api.Workflow
{
    internal class UnhandledExceptionResult : IHttpActionResult
    {
        public System.Net.Http.HttpRequestMessage Request { get; set; }
        public System.Exception OriginalException { get; set; }

        System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> IHttpActionResult.ExecuteAsync(System.Threading.CancellationToken cancellationToken)
        {
            var error = new HttpError(HttpResponses.GenericFailureException);

            System.Net.Http.HttpResponseMessage response;
            // Without a request there is nothing to negotiate a format with, so a plain-text 500
            // is built by hand. It falls back to a stock message when the error message is null.
            if (Request == null)
            {
                response = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError)
                {
                    Content = new System.Net.Http.StringContent((error.Message ?? Common.Resources.ExceptionMsg.NoErrorMessageProvided))
                };
            }
            else
            {
                // With a request, CreateErrorResponse serializes the HttpError in the format
                // negotiated for that request.
                response = Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, error);
            }

            return System.Threading.Tasks.Task.FromResult(response);
        }
    }
}
