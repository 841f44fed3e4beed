/*
 * Reads the loaded script's metadata from the JavaScript engine and exposes it as a ServiceModel
 * through Result. ExecuteAsync wraps the read between the base class's OnExecutionStart and
 * OnExecutionComplete hooks. Result stays unset until ExecuteAsync has got past the metadata read.
 */
using Microsoft.Extensions.Logging;

using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Host.Extensions;
using SourceCode.JsServiceProvider.Host.V1.Models;

using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

public sealed class MetadataRequestStrategy : JavaScriptStrategy, IExecutionStrategy<ServiceModel>
{
    private readonly ILogger<MetadataRequestStrategy> _logger;

    public ServiceModel Result { get; private set; }

    /// <summary>
    /// Passes null for the base constructor's request argument, so this strategy is built without
    /// an authenticated request.
    /// </summary>
    public MetadataRequestStrategy(
        string traceId,
        string scriptName,
        IScriptContext script,
        IJavascriptEngine engine,
        ILoggerFactory loggerFactory) : base(traceId, scriptName, script, engine, null, loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<MetadataRequestStrategy>();
    }

    public override async ValueTask ExecuteAsync(CancellationToken ct)
    {
        _logger.MethodStart();
        
        await OnExecutionStart();

        _logger.LogTrace("Executing script {scriptId} and environment {environmentId}.", Script.ScriptId, Script.EnvironmentId);

        var metadata = Engine.MetaData();
        // The engine must already hold the script when this runs, because the metadata comes from
        // whatever it has loaded.
        Result = new ServiceModel(metadata);
        
        await OnExecutionComplete();

        _logger.MethodComplete();
    }
}
