/*
 * Answers a request by writing the message of an exception that was captured when the handler was
 * built. It uses the shared response writer with no content type, and each instance carries its
 * own exception.
 */
using System;
using System.Web;

namespace SourceCode.Security.Claims.Web.Handlers
{
    /// <summary>
    /// Exception Handler
    /// </summary>
    internal class ExceptionHandler : IHttpHandler
    {
        private Exception _exception;

        /// <summary>
        /// Exception Handler Constructor.
        /// </summary>
        /// <param name="exception"></param>
        public ExceptionHandler(Exception exception)
        {
            _exception = exception;
        }

        #region IHttpHandler Members

        /// <summary>
        /// Checks if the handler can be re-used
        /// </summary>
        public bool IsReusable => false;

        /// <summary>
        /// Called to process the http request.
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            // Only the Message text is written, never the stack trace or any inner exception.
            K2AuthenticationHandlerFactory.WriteResponse(context, _exception.Message, string.Empty);
        }

        #endregion
    }
}
