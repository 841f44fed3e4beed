namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// The values handed to the script's onexecute function.
/// </summary>
public interface IExecuteInputModel
{
    IExecuteInputModelCollection Properties { get; }

    IExecuteInputModelCollection Parameters { get; }

    IExecuteInputModelCollection Configuration { get; }

    string MethodName { get; set; }

    string ObjectName { get; set; }

    /// <summary>
    /// The schema the script posted when it was described, as JSON.
    /// </summary>
    string Schema { get; set; }
}
