/*
 * Passes each serialization call unchanged to the static System.Text.Json JsonSerializer, giving
 * BasicJsonSerializer an injectable instance to call; null options mean the library defaults.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace SourceCode.JsServiceProvider.Host.Wrappers;

[ExcludeFromCodeCoverage]
internal sealed class JsonSerializerWrapper : IJsonSerializerWrapper
{
    public Task SerializeAsync<TValue>(Stream utf8Json, TValue value, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default)
    {
        return JsonSerializer.SerializeAsync(utf8Json, value, options, cancellationToken);
    }

    public string Serialize<TValue>(TValue value, JsonSerializerOptions? options = null)
    {
        var resultString = JsonSerializer.Serialize<TValue>(value, options);
        return resultString;
    }

    public TValue? Deserialize<TValue>(string json, JsonSerializerOptions? options = null)
    {
        // Returns null when the JSON text is the literal null and the target is a reference or
        // nullable type.
        return JsonSerializer.Deserialize<TValue>(json, options);
    }

    public async Task<TValue?> DeserializeAsync<TValue>(Stream utf8Json, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default)
    {
        // Awaited here rather than returned, turning the library's ValueTask into the Task this
        // interface returns.
        return await JsonSerializer.DeserializeAsync<TValue>(
            utf8Json,
            options,
            cancellationToken);
    }
}
