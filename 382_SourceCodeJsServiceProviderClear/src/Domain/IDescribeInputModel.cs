namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// The values handed to the script's ondescribe function.
/// </summary>
public interface IDescribeInputModel
{
    IExecuteInputModelCollection Configuration { get; }
}
