/*
 * Mirrors System.Text.Json's JsonSerializer methods. Null options mean the serializer's defaults,
 * and deserializing the JSON literal null yields a null value.
 */
using System.Text.Json;

namespace SourceCode.JsServiceProvider.Host.Wrappers;

/// <summary>
/// The JSON serializer's static methods behind an interface.
/// </summary>
internal interface IJsonSerializerWrapper
{
    Task SerializeAsync<TValue>(Stream utf8Json, TValue value, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default);

    string Serialize<TValue>(TValue value, JsonSerializerOptions? options = null);

    TValue? Deserialize<TValue>(string json, JsonSerializerOptions? options = null);

    Task<TValue?> DeserializeAsync<TValue>(Stream utf8Json, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default);
}
