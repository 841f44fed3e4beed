/*
 * Exception filter that turns unhandled action exceptions into HTTP error responses. An
 * HttpResponseException already carries its response and is passed straight to the base filter.
 * Every other exception is logged, then tried in order against SmartObjectNotFoundException,
 * ApiException and ClientException through IsNot. IsNot sets context.Response and stops the chain
 * at the first match, and an unmatched exception gets a generic error response.
 */
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Workflow.Resources;
using System;
using System.Web.Http;
using System.Web.Http.Filters;

namespace SourceCode.Web.Api.Workflow.Handlers
{
    public class ApiExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            if (context != null)
            {
                if (context.Exception is HttpResponseException)
                {
                    base.OnException(context);
                    return;
                }

                // added for logging of thrown exceptions
                ErrorHelper.Logger?.RecordExceptionInfo(context.Exception, context.ActionContext?.ControllerContext?.Controller?.GetType());

                if (IsNot<SourceCode.SmartObjects.Client.SmartObjectNotFoundException>(context
                    , (req, ex) => ErrorHelper.CreateResponse(req, ex)))
                {
                    if (IsNot<ApiException>(context
                        , (req, ex) => ErrorHelper.CreateResponse(req, ex)))
                    {
                        // A ClientException whose message contains Authentication, in any case,
                        // becomes an unauthorized response; any other ClientException becomes a
                        // workflow-connection-failed response that wraps it.
                        if (IsNot<ClientException>(context
                            , (req, ex) => (null != ex && ex.Message.IndexOf("Authentication", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                ? ErrorHelper.Unauthorized(req, SourceCode.Web.Api.Common.Resources.ExceptionMsg.AuthenticationFailed, ex)
                                : ErrorHelper.CreateResponse(req, HttpResponses.WorkflowConnectionFailedException, ex)
                        ))
                        {
                            context.Response = ErrorHelper.CreateResponse(context.Request, context.Exception);
                        }
                    }
                }
            }
            base.OnException(context);
        }

        /// <summary>
        /// Returns false and writes the delegate's response when the exception is of type T.
        /// Returns true, leaving the response untouched, when it is not or when no delegate was
        /// given, so the caller moves on to the next type.
        /// </summary>
        private static bool IsNot<T>(HttpActionExecutedContext context, Func<System.Net.Http.HttpRequestMessage, T, System.Net.Http.HttpResponseMessage> isExceptionFunc)
            where T : Exception
        {
            if (isExceptionFunc == null)
            {
                DevLog.Warn($"{nameof(isExceptionFunc)} delegate was not provided, therefore Exception is not [{typeof(T).Name}]");
                return true;
            }

            if (!(context?.Exception is T exception))
                return true;

            context.Response = isExceptionFunc(context.Request, exception);
            return false;
        }
    }
}
