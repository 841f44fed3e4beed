/*
 * Loads a script into the factory's JavaScript engine and picks the strategy that fits the
 * request's runtime type. Scripts are read through an in-memory cache keyed by environment and
 * script id. When the stored serialized form is missing or was made by another engine version, the
 * source is serialized again, saved through the repository and cached again. Execute requests also
 * need the schema stored by an earlier describe. Metadata requests (a bare ScriptContext) and
 * describe requests are built directly. The engine is initialized and loaded before any strategy
 * is returned, so the strategy uses an engine that already holds the script.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Configuration;
using SourceCode.JsServiceProvider.Domain.Models;
using SourceCode.JsServiceProvider.Host.Extensions;
using SourceCode.JsServiceProvider.Domain.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SourceCode.JsServiceProvider.Host.V1.Models;
using SourceCode.JsServiceProvider.Repository.SqlDapper;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

public class ExecutionStrategyFactory : IExecutionStrategyFactory
{
    private readonly IJsServiceProviderRepository _jsServiceProviderRepository;
    private readonly IMemoryCache _memoryCache;
    private readonly IXhrService? _xhrService;
    private readonly IQueueStorageService? _queueStorageService;
    private readonly ILogger<ExecutionStrategyFactory> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IBasicJsonSerializer _jsonSerializer;
    private readonly IJavascriptEngine _javascriptEngine;
    private readonly ScriptSettings _scriptSettings;
    /// <summary>
    /// The Timeout setting is read as milliseconds; for example, 5000 gives a five-second TimeSpan.
    /// </summary>
    private TimeSpan ScriptTimeout => TimeSpan.FromMilliseconds(_scriptSettings.Timeout);

    public ExecutionStrategyFactory
        (IJsServiceProviderRepository jsServiceProviderRepository, IMemoryCache memoryCache,IXhrService? xhrService,IQueueStorageService? queueStorageService, ILoggerFactory loggerFactory,IBasicJsonSerializer jsonSerializer, IJavascriptEngine javascriptEngine,IOptions<ScriptSettings> scriptSettings
        )
    {
        // Every dependency is required; a null argument throws ArgumentNullException naming that
        // parameter.
        _jsServiceProviderRepository = jsServiceProviderRepository ?? throw new ArgumentNullException(nameof(jsServiceProviderRepository));
        _memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
        _xhrService = xhrService ?? throw new ArgumentNullException(nameof(xhrService));
        _queueStorageService = queueStorageService ?? throw new ArgumentNullException(nameof(queueStorageService));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        _jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
        _javascriptEngine = javascriptEngine ?? throw new ArgumentNullException(nameof(javascriptEngine));
        // Only the bound settings value is kept, so these settings are read once, at construction.
        _scriptSettings = scriptSettings?.Value ?? throw new ArgumentNullException(nameof(scriptSettings));
        _logger = loggerFactory.CreateLogger<ExecutionStrategyFactory>();
    }

    /// <summary>
    /// Returns null when the script does not exist or has blank source, and throws
    /// NotSupportedException for request types it does not handle. The switch matches on the
    /// request's runtime type, not on TRequest.
    /// </summary>
    public async ValueTask<IExecutionStrategy?> CreateExecutionStrategyForAsync<TRequest>(string traceId, IScriptContext scriptContext, TRequest request,ScriptSettings settings, CancellationToken ct)
    {
        _logger.MethodStart(new { scriptContext, request });
        // The engine is initialized with this context and these settings before the script is
        // fetched and loaded.
        _javascriptEngine.Initialize(scriptContext,settings, ct);
        var script = await GetOrCreateJsAsync(scriptContext.EnvironmentId, scriptContext.ScriptId, ct).ConfigureAwait(false);
        // This return is outside the try, so a missing script is not logged as an exception.
        if (script == null) return null;

        try
        {
            // Both source and serialized form are passed; GetOrCreateJsAsync has already made the
            // serialized form match the engine's Version.
            await _javascriptEngine.Load(script.JScript,script.Serialized);
            //When executing, we need the schema model to know the service object and methods and their return types
            switch (request)
            {
                case ExecuteRequestModel executeRequest:
                {
                    var schema = await _jsServiceProviderRepository.GetSchema(scriptContext.ScriptId, ct).ConfigureAwait(false);
                    // A missing schema and one that fails to deserialize both raise the same
                    // message.
                    if (schema == null) throw new InvalidOperationException("Describe must be called before execute.");

                    var schemaModel = _jsonSerializer.Deserialize<ServiceModel>(schema);
                    if (schemaModel == null) throw new InvalidOperationException("Describe must be called before execute.");

                    _logger.MethodComplete(new { scriptContext, request });
                    return ExecuteRequestStrategy.Create(traceId, script.Name, scriptContext, _javascriptEngine, _xhrService, _queueStorageService, _loggerFactory, schemaModel, executeRequest);
                }
                // A request that is itself a ScriptContext is handled as a metadata request.
                case ScriptContext _:
                {
                    _logger.MethodComplete(new { scriptContext, request });
                    return new MetadataRequestStrategy(traceId, script.Name, scriptContext, _javascriptEngine, _loggerFactory);
                }
                case DescribeRequestModel describeRequest:
                {
                    _logger.MethodComplete(new { scriptContext, request });
                    return new DescribeRequestStrategy(traceId, script.Name, scriptContext, _javascriptEngine,_xhrService,_loggerFactory, describeRequest);
                }
                default:
                {
                    throw new NotSupportedException();
                }
            }
        }
        catch(Exception ex)
        {
            // Any failure after the script is found is logged with the context and request, then
            // rethrown unchanged.
            _logger.Exception(new { scriptContext, request }, in ex);
            throw;
        }
    }

    private async ValueTask<Script?> GetOrCreateJsAsync(Guid environmentId, Guid scriptId, CancellationToken cancellationToken)
    {
        _logger.MethodStart(new { environmentId, scriptId});
        // The key combines both ids, so the same script id in two environments gets separate
        // entries.
        var key = new CacheValueKey<Guid>(environmentId, scriptId);
        // The factory runs only on a cache miss and queries the repository by script id alone.
        var script = await _memoryCache.GetOrCreateAsync(key, async entry =>
        {
            _logger.LogTrace("Script {scriptId} for {environmentId} not found. Prepping to cache.", scriptId, environmentId);
            var script = await _jsServiceProviderRepository.GetScript(scriptId, cancellationToken).ConfigureAwait(false);
            // A cache time of zero or less leaves the entry without an absolute expiry.
            if (_scriptSettings.ScriptCacheTimeInSeconds > 0)
            {
                entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(_scriptSettings.ScriptCacheTimeInSeconds);
            }
            return script;
        }).ConfigureAwait(false);
        if (script == null)
        {
            // Removing the entry keeps a null from being reused, so the next call queries the
            // repository again.
            _memoryCache.Remove(key);
            return null;
        }

        // For example, a form serialized by engine version A is rebuilt when the engine now
        // reports version B.
        if (script.Serialized == null || script.SerializedVersion != _javascriptEngine.Version)
        {
            // Blank source cannot be serialized, so the cache entry is dropped and null is
            // returned.
            if (string.IsNullOrWhiteSpace(script?.JScript))
            {
                _logger.LogTrace("No script was found in the database for script {scriptId} for environment {environmentId}.",scriptId,environmentId);
                _memoryCache.Remove(key);
                _logger.MethodComplete(new { environmentId, scriptId });
                return null;
            }

            _logger.LogTrace("Updating serialized source for {scriptId} for environment {environmentId}.", scriptId, environmentId);
            script.Serialized = _javascriptEngine.Serialize(script.JScript);
            script.SerializedVersion = _javascriptEngine.Version;
            // The repository is updated before the cache, so the stored script also carries the
            // new form and version.
            await _jsServiceProviderRepository.UpsertScript(script, cancellationToken).ConfigureAwait(false);
            // The entry is replaced so later requests see the new serialized form. This Set
            // applies the configured cache time when it is positive, as the initial entry does.
            var entryOptions = new MemoryCacheEntryOptions();
            if (_scriptSettings.ScriptCacheTimeInSeconds > 0)
            {
                entryOptions.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(_scriptSettings.ScriptCacheTimeInSeconds);
            }
            _memoryCache.Set(key, script, entryOptions);
            _logger.LogTrace("Serialized source updated for {scriptId} for environment {environmentId}.", scriptId, environmentId);
        }
        _logger.MethodComplete(new { environmentId, scriptId });
        return script;
    }
}
