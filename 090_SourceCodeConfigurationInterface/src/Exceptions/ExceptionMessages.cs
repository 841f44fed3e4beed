/*
 * VariableNotFoundException appends the missing token to this prefix.
 */
namespace SourceCode.Configuration.Interfaces.Exceptions
{
    public static class ExceptionMessages
    {
        public const string VariableTokenNotFoundMessage = "The variable does not exist: ";
    }
}
