using System;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Host.Extensions;
using SourceCode.JsServiceProvider.Host.V1.Models;
using Microsoft.Extensions.Logging;
using SourceCode.JsServiceProvider.Host.Properties;
using System.Threading;
using System.Threading.Tasks;


namespace SourceCode.JsServiceProvider.Host.V1.Services;

/// <summary>
/// Base execution strategy for requests fulfilled by a JavaScript engine.
/// </summary>
public abstract class JavaScriptStrategy: IExecutionStrategy
{
    private readonly string _scriptName;
    private readonly ILogger<JavaScriptStrategy> _logger;
    protected readonly object _scriptRequest;

    protected readonly string CorrelationId;
    /// <summary>
    /// Pending exceptions can only be set by derived strategies in this assembly; the base class
    /// never reads or raises it.
    /// </summary>
    private protected Exception? PendingException;

    protected IScriptContext Script { get; }
    protected JavaScriptStrategy(string traceId, string scriptName, IScriptContext script, IJavascriptEngine engine,object scriptRequest,  ILoggerFactory loggerFactory)
    {
        CorrelationId = traceId;
        _scriptName = scriptName;
        Script = script;
        Engine = engine;
        _logger = loggerFactory.CreateLogger<JavaScriptStrategy>();
        _scriptRequest = scriptRequest;
    }

    public abstract ValueTask ExecuteAsync(CancellationToken ct);

    protected IJavascriptEngine Engine { get; private set; }

    #region IDisposable Support

    /// <summary>
    /// Dispose does nothing here; subclasses that hold resources release them by overriding
    /// Dispose(bool).
    /// </summary>
    public void Dispose()
    {
       Dispose(true);
    }

    /// <summary>
    /// Dispose of resources.
    /// </summary>
    /// <param name="disposing">
    ///     <b>true</b> user initiated the call; otherwise, <b>false</b>.
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
    }
    #endregion

    /// <summary>
    /// Execution completed successfully.
    /// </summary>
    protected virtual ValueTask OnExecutionComplete() { return default; }

    /// <summary>
    /// Execution about to begin.
    /// </summary>
    protected virtual ValueTask OnExecutionStart() { return default; }
}
