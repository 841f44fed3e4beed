/*
 * Execution strategy that also exposes a typed Result value.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Services;
public interface IExecutionStrategy<T> : IExecutionStrategy
{
    T Result { get; }
}
