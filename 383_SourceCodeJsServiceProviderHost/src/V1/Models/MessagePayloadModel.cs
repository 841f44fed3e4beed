/*
 * Message headers and parameters as multi-valued string maps, both starting empty. ContentId is
 * serialized under the JSON name "content".
 */
using SourceCode.JsServiceProvider.Host.Helpers;
using System.Text.Json.Serialization;

namespace SourceCode.JsServiceProvider.Host.V1.Models;

public class MessagePayloadModel
{
    public StringKeyDictionary<IEnumerable<string>> Headers { get; set; } = new StringKeyDictionary<IEnumerable<string>>();

    public StringKeyDictionary<IEnumerable<string>> Parameters { get; set; } = new StringKeyDictionary<IEnumerable<string>>();

    [JsonPropertyName("content")]
    public string? ContentId { get; set; }
}
