using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;

namespace SourceCode.Web.Api.Workflow
{
    /// <summary>
    /// Answers an exception that no filter handled, at the top of the pipeline, with the generic
    /// failure of <see cref="UnhandledExceptionResult"/>, and logs it. An HttpResponseException
    /// keeps its own response.
    /// </summary>
    public class GlobalExceptionHandler : IExceptionHandler
    {
        public Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            if (context?.ExceptionContext?.CatchBlock?.IsTopLevel == true && context.Exception != null && !(context.Exception is HttpResponseException))
            {
                context.Result = new UnhandledExceptionResult
                {
                    Request = context.Request,
                    OriginalException = context.Exception
                };
                ErrorHelper.Logger?.RecordExceptionInfo<GlobalExceptionHandler>(context.Exception);
            }

            return Task.FromResult(0);
        }
    }
}
