/*
 * Carries one script call's request: method, object and schema names, plus three input collections
 * that are created with the instance and cannot be replaced.
 */
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Clearscript;

internal class ExecuteInputModel : IExecuteInputModel
{
    public IExecuteInputModelCollection Properties { get; } = new ExecuteInputModelCollection();

    public IExecuteInputModelCollection Parameters { get; } = new ExecuteInputModelCollection();

    public IExecuteInputModelCollection Configuration { get; } = new ExecuteInputModelCollection();

    public string MethodName { get; set; }

    public string ObjectName { get; set; }

    public string Schema { get; set; }
}
