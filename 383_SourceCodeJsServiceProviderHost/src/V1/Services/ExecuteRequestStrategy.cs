/*
 * Runs one method of one service object in the loaded script and turns the script's output into an
 * ExecuteResponseModel. Create looks up the object and method by system name in the schema that an
 * earlier describe stored, and builds an output name-to-type map plus mapped lists of input
 * properties, method parameters and configuration. ExecuteAsync prepares the xhr and queue storage
 * services, fills the engine's input model by pairing those lists with the request's values by
 * position, and runs the engine. Each item the engine returns becomes one row in
 * Result.Properties, following the method's output order; attachments go to Result.Attachments and
 * the row holds a "#id" reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.JsServiceProvider.Host.Extensions;
using SourceCode.JsServiceProvider.Host.Properties;
using SourceCode.JsServiceProvider.Host.V1.Models;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using ServiceModel = SourceCode.JsServiceProvider.Host.V1.Models.ServiceModel;
using Attachment = SourceCode.JsServiceProvider.Host.V1.Models.Attachment;
using IAttachmentModel = SourceCode.JsServiceProvider.Domain.Models.IAttachmentModel;


namespace SourceCode.JsServiceProvider.Host.V1.Services;

/// <summary>
/// Execution strategy for the fulfillment of <see cref="ExecuteRequestModel"/>
/// </summary>
public sealed class ExecuteRequestStrategy :
    PostEventStrategy<ExecuteResponseModel>
{
    private readonly ILogger<ExecuteRequestStrategy>? _logger;
    private readonly ExecuteRequestModel _executeRequestModel;
    private readonly ServiceMethodModel _method;
    private readonly string? _verbatimSchema;
    /// <summary>
    /// Maps each output property name of the method to its type; built in
    /// FillOutputPropertiesLayout.
    /// </summary>
    private readonly IDictionary<string, ServiceValueTypeModel> _outputPropertiesTypeMap;
    /// <summary>
    /// Paired by index with the request's Parameters values in SetJavascriptValues.
    /// </summary>
    private readonly IList<(string name, ServiceValueTypeModel type)> _methodParameters;
    /// <summary>
    /// Paired by index with the request's Configuration values.
    /// </summary>
    private readonly IList<(string name, ServiceValueTypeModel type)> _configurations;
    private readonly ServiceObjectModel _serviceObject;
    /// <summary>
    /// Paired by index with the request's Properties values.
    /// </summary>
    private readonly IList<(string name, ServiceValueTypeModel type)> _inputProperties;
    private readonly IXhrService? _xhrService;
    private readonly IQueueStorageService? _queueStorageService;

    /// <summary>
    /// Used through Create, which resolves the object, method and mapped lists before calling this.
    /// </summary>
    internal ExecuteRequestStrategy(string traceId, string scriptName, IScriptContext script, IJavascriptEngine engine, IXhrService? xhrService, IQueueStorageService? queueStorageService,
        ILoggerFactory loggerFactory,
        ExecuteRequestModel executeRequest,
        string? verbatimSchema,
        ServiceMethodModel serviceMethod,
        IDictionary<string, ServiceValueTypeModel> outputPropertiesTypeMap,
        IList<(string name, ServiceValueTypeModel type)> inputProperties,
        IList<(string name, ServiceValueTypeModel type)> methodParameters,
        IList<(string name, ServiceValueTypeModel type)> configurations,
        ServiceObjectModel serviceObject
        ,ServiceModel serviceModel) :
        base(traceId, scriptName, script, engine, executeRequest.ExecuteDefinition, loggerFactory,serviceModel)
    {
        _logger = loggerFactory?.CreateLogger<ExecuteRequestStrategy>();
        _executeRequestModel = executeRequest;
        _method = serviceMethod;
        _outputPropertiesTypeMap = outputPropertiesTypeMap;
        _inputProperties = inputProperties;
        _methodParameters = methodParameters;
        _configurations = configurations;
        _serviceObject = serviceObject;
        _xhrService = xhrService;
        _queueStorageService = queueStorageService;
        PendingException = null;
        // The response is created up front with the output property names, so rows added during
        // execution can be matched to those names.
        Result = new ExecuteResponseModel(_outputPropertiesTypeMap.Keys.ToList());
        _verbatimSchema = verbatimSchema;
    }

    /// <summary>
    /// Throws when the execute definition names an object or method that the schema does not
    /// contain.
    /// </summary>
    public static ExecuteRequestStrategy Create(string traceId, string scriptName, IScriptContext script, IJavascriptEngine engine, IXhrService? xhrService, IQueueStorageService? queueStorageService,
        ILoggerFactory loggerFactory, ServiceModel serviceModel,ExecuteRequestModel executeRequestModel)
    {
        // Matching uses string equality on SystemName, so it is case-sensitive.
        var serviceObject = serviceModel.Objects.FirstOrDefault(x => x.SystemName == executeRequestModel.ExecuteDefinition.Object);
        var verbatimSchema = serviceModel.VerbatimSchema;

        if (serviceObject == null) throw new Exception(Resources.InvalidServiceObject);
        var serviceMethod = serviceObject.Methods.FirstOrDefault(x => x.SystemName == executeRequestModel.ExecuteDefinition.Method);

        if (serviceMethod == null) throw new Exception(Resources.InvalidSmartObjectMethod);

        // Throws if any method output is not a property of the object.
        var outputPropertiesTypeMap = FillOutputPropertiesLayout(serviceMethod, serviceObject.Properties);
        var inputProperties = executeRequestModel.GetMappedInputProperties(serviceObject.Properties);
        var methodParameters = executeRequestModel.GetMappedMethodParameters(serviceMethod.Parameters);
        var configurations = executeRequestModel.GetMappedConfiguration(serviceModel.ServiceConfiguration);

        return new ExecuteRequestStrategy(traceId, scriptName, script, engine, xhrService, queueStorageService, loggerFactory, executeRequestModel, verbatimSchema, serviceMethod, outputPropertiesTypeMap, inputProperties, methodParameters, configurations, serviceObject, serviceModel);
    }


    /// <summary>
    /// Contains the results of an Execution.
    /// </summary>
    public override ExecuteResponseModel Result { get; }

    public override async ValueTask ExecuteAsync(CancellationToken ct)
    {
        _logger.MethodStart();
        //start execution of model
        await OnExecutionStart();
        //populate service request context
        if (_xhrService != null)
            _xhrService.Setup(_executeRequestModel.ExecuteDefinition);
        //set up storage context context
        if (_queueStorageService != null)
        {
            // Queue storage is set up only when the execute definition passed to the base also
            // implements ILoggingRequest. The connection string is trimmed, and an empty string is
            // used when it is absent.
            if (_scriptRequest is ILoggingRequest loggingRequest)
            {
                _queueStorageService.Setup(loggingRequest?.AzureStorageConnectionString?.Trim() ?? String.Empty);
            }
        }
        
        //prep input values
        var inputModel = Engine.CreateExecuteInputModel();

        inputModel.ObjectName = _executeRequestModel.ExecuteDefinition.Object;
        inputModel.MethodName = _executeRequestModel.ExecuteDefinition.Method;
        // A missing verbatim schema leaves the input model's Schema as the engine created it.
        if (_verbatimSchema != null) inputModel.Schema = _verbatimSchema;

        // Properties, parameters and configuration all go through the same index-based pairing.
        SetJavascriptValues(inputModel.Properties, _inputProperties, _executeRequestModel.Properties);
        SetJavascriptValues(inputModel.Parameters, _methodParameters, _executeRequestModel.Parameters);
        SetJavascriptValues(inputModel.Configuration, _configurations, _executeRequestModel.Configuration);

        _logger.LogTrace("Executing script {scriptId} and environment {environmentId}.", Script.ScriptId, Script.EnvironmentId);
        // The cancellation token is passed into the script run.
        var jsExecuteOutput = await Engine.Execute(inputModel,ct);
        foreach (var jScriptValue in jsExecuteOutput)
        {
            // One output item gives one row; no items leave Result.Properties empty.
            PopulateResponse(jScriptValue);
        }

        await OnExecutionComplete();
        _logger.MethodComplete();
    }

    /// <summary>
    /// Pairs metadata entry i with value i. The value list must have at least as many entries as
    /// the metadata, otherwise indexing throws, and extra values are ignored. For example, metadata
    /// [("id", T1), ("name", T2)] with values [5, "a"] adds ("id", T1 as text, 5) and then ("name",
    /// T2 as text, "a").
    /// </summary>
    private void SetJavascriptValues(IExecuteInputModelCollection model, IList<(string name, ServiceValueTypeModel type)> executeMetadataList,
        IReadOnlyList<object> executeDataValues)
    {
        for (var i = 0; i < executeMetadataList.Count; i++)
        {
            var (name, value) = executeMetadataList[i];
            model.Add(name,value.ToString(),executeDataValues[i]);
        }
    }

    private void PopulateResponse(IExecuteOutputModel jScriptValue)
    {
        var propObjects = new List<object>();
        // Row values follow the order of _method.Outputs.
        foreach (var propertyName in _method.Outputs)
        {
            FillExecuteObjects(jScriptValue, propertyName, propObjects, _outputPropertiesTypeMap);
        }

        Result.Properties.Add(propObjects);
    }

    private void FillExecuteObjects(IExecuteOutputModel arg, string propertyName, List<object> propObjects,
        IDictionary<string, ServiceValueTypeModel> propertiesTypeMap)
    {
        // This lookup finds every name from Outputs because the map was built from the same list.
        var propType = propertiesTypeMap[propertyName];
        if (!arg.TryGetMember(propertyName, propType.ToString(), out var property))
        {
            _logger.LogWarning($"Result property: {propertyName} not set in javascript");
            // A null placeholder keeps later values in their positions when the script left a
            // property unset.
            propObjects.Add(null);
            return;
        }

        // An attachment is recorded once in Result.Attachments, and the row refers to it as "#"
        // followed by its Id.
        if (propType == ServiceValueTypeModel.Attachment)
        {
            var attachment = property as IAttachmentModel;
            var responseAttachment = new Attachment(attachment.FileName, attachment.Uri);
            Result.Attachments.Add(responseAttachment);
            propObjects.Add($"#{responseAttachment.Id}");
        }
        else
        {
            propObjects.Add(property);
        }
    }

    private static Dictionary<string, ServiceValueTypeModel> FillOutputPropertiesLayout(ServiceMethodModel method,
        IReadOnlyList<ServicePropertyModel>? properties)
    {
        // Ordinal comparison, so names that differ only in case are distinct keys.
        var outputTypeMap = new Dictionary<string, ServiceValueTypeModel>(StringComparer.Ordinal);
        foreach (var propertyName in method.Outputs)
        {
            // When the properties list is null, every lookup yields null, so the first output
            // throws.
            var property = properties?.FirstOrDefault(x => x.SystemName == propertyName);
            if (property == null)
            {
                throw new Exception($"{Resources.MissingEntityModelInSchema}: {propertyName}");
            }

            // Duplicate names in Outputs make Add throw.
            outputTypeMap.Add(property.SystemName, property.Type);
        }

        return outputTypeMap;
    }


   
}
