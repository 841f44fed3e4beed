/*
 * Serializes and deserializes JSON by passing every call to the injected serializer wrapper. When
 * the caller gives no options, it fills in the JsonSerializerOptions held by MVC's JsonOptions.
 * Startup configures the controllers with those same options, so JSON written here matches
 * controller responses.
 */
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using SourceCode.JsServiceProvider.Host.Wrappers;

namespace SourceCode.JsServiceProvider.Host;

internal sealed class BasicJsonSerializer: IBasicJsonSerializer
{
    private readonly IJsonSerializerWrapper _jsonSerializerWrapper;
    private readonly JsonSerializerOptions _jsonSerializerOptions;

    public BasicJsonSerializer(IJsonSerializerWrapper jsonSerializerWrapper, IOptions<JsonOptions> jsonOptions)
    {
        _jsonSerializerWrapper = jsonSerializerWrapper;
        // Construction fails when the options or their value is absent, so the fallback used by
        // every method below is never null.
        _jsonSerializerOptions = jsonOptions?.Value?.JsonSerializerOptions ?? throw new ArgumentNullException(nameof(jsonOptions));
    }

    public TValue Deserialize<TValue>(string json, JsonSerializerOptions? options = null)
    {
        options ??= _jsonSerializerOptions;
        return _jsonSerializerWrapper.Deserialize<TValue>(json, options);
    }

    public ValueTask<TValue> DeserializeAsync<TValue>(Stream utf8Json, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default)
    {
        options ??= _jsonSerializerOptions;
        // The wrapper returns a Task, and wrapping it in a ValueTask fits it to this interface
        // without awaiting here.
        return new ValueTask<TValue>(_jsonSerializerWrapper.DeserializeAsync<TValue>(utf8Json, options, cancellationToken));
    }

    public string Serialize<TValue>(TValue value, JsonSerializerOptions? options = null)
    {
        options ??= _jsonSerializerOptions;
        return _jsonSerializerWrapper.Serialize(value, options);
    }

    public ValueTask SerializeAsync<TValue>(Stream utf8Json, TValue value, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default)
    {
        options ??= _jsonSerializerOptions;
        return new ValueTask(_jsonSerializerWrapper.SerializeAsync(utf8Json, value, options, cancellationToken));
    }
}
