/*
 * Disposable strategy whose work runs asynchronously through ExecuteAsync, with cancellation.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Services;

public interface IExecutionStrategy : IDisposable
{
    ValueTask ExecuteAsync(CancellationToken ct);
}
