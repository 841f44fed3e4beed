using System.Text.Json;

namespace SourceCode.JsServiceProvider.Host;

/// <summary>
/// JSON reading and writing with the service's JSON options unless others are given.
/// </summary>
public interface IBasicJsonSerializer
{
    TValue Deserialize<TValue>(string json, JsonSerializerOptions? options = null);

    ValueTask<TValue> DeserializeAsync<TValue>(Stream utf8Json, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default);

    string Serialize<TValue>(TValue value, JsonSerializerOptions? options = null);

    ValueTask SerializeAsync<TValue>(Stream utf8Json, TValue value, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default);
}
