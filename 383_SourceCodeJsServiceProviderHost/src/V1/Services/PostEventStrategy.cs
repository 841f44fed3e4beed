/*
 * Abstract base for script strategies that run with an authenticated request and return a response
 * model carrying events, with T restricted to IResponseModelWithEvent. Subclasses supply Result.
 * Construction stores the script context and service model and passes the rest to
 * JavaScriptStrategy. FillEventPropertiesLayout turns an event's property names into a
 * name-to-type layout taken from the schema's property list.
 */
using Microsoft.Extensions.Logging;

using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Models;
using SourceCode.JsServiceProvider.Host.V1.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

public abstract class PostEventStrategy<T> : JavaScriptStrategy, IExecutionStrategy<T>
    where T : IResponseModelWithEvent
{
    private readonly ILogger<PostEventStrategy<T>> _logger;
    private readonly IScriptContext _script;
    private readonly ServiceModel _serviceModel;

    public abstract T Result { get; }

    protected PostEventStrategy(
        string traceId,
        string scriptName,
        IScriptContext script,
        IJavascriptEngine engine,
        IAuthenticatedRequest request,
        ILoggerFactory loggerFactory,
        ServiceModel serviceModel) : base(traceId, scriptName, script, engine, request, loggerFactory)
    {
        _logger = loggerFactory?.CreateLogger<PostEventStrategy<T>>();

        _script = script;
        _serviceModel = serviceModel;
    }

    /// <summary>
    /// Matches each event property name to the schema property with the same SystemName, using
    /// ordinal equality. For example, an event listing "Name" and "Age" yields two entries, each
    /// mapping the name to that property's Type. A name missing from the schema, or a null list,
    /// throws InvalidOperationException naming it. A name listed twice makes Add throw, and an
    /// event with no properties yields an empty dictionary.
    /// </summary>
    internal Dictionary<string, ServiceValueTypeModel> FillEventPropertiesLayout(
        ServiceEventModel eventModel,
        IReadOnlyList<ServicePropertyModel> properties)
    {
        var propertiesDictionary = new Dictionary<string, ServiceValueTypeModel>(StringComparer.Ordinal);

        // try to set event properties layout from schema
        foreach (var propertyName in eventModel.Properties)
        {
            var property = properties?.FirstOrDefault(x => x.SystemName == propertyName);
            if (property == null)
            {
                throw new InvalidOperationException(Properties.Resources.MissingEntityModelInSchema + ": " + propertyName);
            }
            propertiesDictionary.Add(property.SystemName, property.Type);
        }

        return propertiesDictionary;
    }
}
