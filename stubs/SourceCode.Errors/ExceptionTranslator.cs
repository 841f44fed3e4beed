// Stand-in for the errors library (SourceCode.Errors): reads the typed error details that an exception
// and its inner exceptions carry in their Data under the "ErrorInfo" key.
using System;

namespace SourceCode.Errors
{
    public static class ExceptionTranslator
    {
        public const string ErrorInfoKey = "ErrorInfo";

        public static ErrorChain GetErrorChain(Exception exception)
        {
            ErrorChain chain = new ErrorChain();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                ErrorInfo info = current.Data[ErrorInfoKey] as ErrorInfo;
                if (info != null)
                {
                    chain.Errors.Add(info);
                }
            }
            return chain;
        }
    }
}
