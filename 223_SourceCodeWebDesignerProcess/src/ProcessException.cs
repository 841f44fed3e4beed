/*
 * Turns an exception into a JSON error object that carries only the innermost exception's message,
 * for example {"error":"..."}.
 */
using Newtonsoft.Json;
using System;

namespace SourceCode.WebDesigner.Process
{
    public class ProcessException
    {
        public string BuildErrorFromException(Exception exception)
        {
            // Recurses down the InnerException chain, so messages from the outer wrappers are
            // dropped.
            if (exception.InnerException != null)
            {
                return BuildErrorFromException(exception.InnerException);
            }
            return JsonConvert.SerializeObject(new ErrorMessage
            {
                error = exception.Message
            });
        }
    }

    public class ErrorMessage
    {
        public string error { get; set; }
    }
}
