/*
 * Runs the script's describe step through the JavaScript engine and wraps what it returns as a
 * ServiceModel. ExecuteAsync sets up the xhr service with the request, copies the request's
 * configuration entries into the engine's describe input, awaits Engine.Describe, and stores the
 * wrapped model in Result. The work runs between the OnExecutionStart and OnExecutionComplete
 * hooks of the base strategy, so Result is assigned only when ExecuteAsync runs to the end.
 */
using System;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.JsServiceProvider.Host.Extensions;
using SourceCode.JsServiceProvider.Host.V1.Models;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using ServiceModel = SourceCode.JsServiceProvider.Host.V1.Models.ServiceModel;
using JavaScriptServiceModel= SourceCode.JsServiceProvider.Domain.Models.IServiceModel;
using ServiceConfigurationModel = SourceCode.JsServiceProvider.Host.V1.Models.ServiceConfigurationModel;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

/// <summary>
/// Execution strategy for the fulfillment of <see cref="DescribeRequestModel"/>
/// </summary>
public sealed class DescribeRequestStrategy:
    JavaScriptStrategy, IExecutionStrategy<ServiceModel>
{
    private readonly IXhrService? _xhrService;
    private readonly DescribeRequestModel _requestModel;
    private readonly ILogger<DescribeRequestStrategy> _logger;
    public DescribeRequestStrategy
        (string traceId
        ,string scriptName
        ,IScriptContext script
        , IJavascriptEngine engine
        , IXhrService? xhrService
        , ILoggerFactory loggerFactory
        ,DescribeRequestModel request) : base(traceId, scriptName, script, engine,request, loggerFactory)
    {
        _xhrService = xhrService;
        _requestModel = request;
        _logger = loggerFactory.CreateLogger<DescribeRequestStrategy>();
        // The pending exception is cleared when each strategy is created.
        PendingException = null;
    }
    /// <summary>
    /// Stays unset until ExecuteAsync finishes; read it only after awaiting ExecuteAsync.
    /// </summary>
    public ServiceModel Result { get; private set; }
    public override async ValueTask ExecuteAsync(CancellationToken ct)
    {
        _logger.MethodStart();
        await OnExecutionStart();
        _logger.LogTrace("Creating service model for script {scriptId} and environment {environmentId}.", Script.ScriptId, Script.EnvironmentId);
        //populate service request context
        if(_xhrService!=null) _xhrService.Setup(_requestModel);
        //prep describe request
        var describeRequest = Engine.CreateDescribeInputModel();
        // A null or empty configuration list adds nothing. Each entry is passed as system name,
        // the type's string form and the value, in list order.
        if (_requestModel.Configuration != null && _requestModel.Configuration.Count > 0)
            foreach (var config in _requestModel.Configuration)
                describeRequest.Configuration.Add(config.SystemName,config.Type.ToString(),config.Value);
        var jServiceModel= await Engine.Describe(describeRequest);

        // Only the wrapped host model is kept; the engine's model is not stored.
        Result = new ServiceModel(jServiceModel);
        await OnExecutionComplete();
        _logger.MethodComplete();
    }
}
