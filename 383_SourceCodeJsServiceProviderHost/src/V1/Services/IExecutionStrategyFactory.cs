/*
 * Asynchronously creates an execution strategy for any request type from a trace id, a script
 * context and settings; creation can be cancelled.
 */
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Configuration;

namespace SourceCode.JsServiceProvider.Host.V1.Services;
public interface IExecutionStrategyFactory
{
    ValueTask<IExecutionStrategy> CreateExecutionStrategyForAsync<TRequest>(string traceId, IScriptContext scriptContext, TRequest request, ScriptSettings settings, CancellationToken ct);
}
