// Stand-in for the errors library (SourceCode.Errors): one typed detail of an error.
namespace SourceCode.Errors
{
    public class ErrorInfo
    {
    }
}
