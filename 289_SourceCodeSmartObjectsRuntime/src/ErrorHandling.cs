/*
 * Follows InnerException links recursively and returns the innermost exception; an exception with
 * no inner exception comes back unchanged, and null throws NullReferenceException at the first
 * property access.
 */
using System;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Runtime
{
    public static class ErrorHandling
    {
        public static Exception GetInnerException(Exception ex)
        {
            return returnInner(ex);
        }

        private static Exception returnInner(Exception mainException)
        {
            if (mainException.InnerException != null)
            {
                return returnInner(mainException.InnerException);

            }
            else
            {
                return mainException;
            }

        }
    }
}
