using System;
using System.Runtime.ExceptionServices;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    internal class ExceptionHandler
    {
        /// <summary>
        /// Runs the action; an exception of type TException that it throws is replaced by its
        /// inner exception, rethrown with the inner exception's own stack trace.
        /// </summary>
        internal static void DispatchInnerExceptionFor<TException>(Action action) where TException : Exception
        {
            try
            {
                action();
            }
            catch (TException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
