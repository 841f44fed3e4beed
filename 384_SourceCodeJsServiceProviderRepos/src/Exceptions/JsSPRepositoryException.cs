/*
 * Exception whose Number holds a JsSPExceptionTypes code, so callers can tell a duplicate-script
 * failure from the default case.
 */
namespace SourceCode.JsServiceProvider.Repository.SqlDapper.Exceptions;

public class JsSPRepositoryException : Exception
{
    public enum JsSPExceptionTypes
    {
        Default = 0,
        ScriptAlreadyExists = 1
    }

    public JsSPExceptionTypes Number { get; internal set; }


    public JsSPRepositoryException(JsSPExceptionTypes number, string message) : base(message)
    {
        Number = number;
    }
}
