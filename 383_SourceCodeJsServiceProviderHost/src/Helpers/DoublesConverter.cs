using System.Text.Json;
using System.Text.Json.Serialization;

namespace SourceCode.JsServiceProvider.Host.Helpers;

/// <summary>
/// Writes a double that JSON cannot hold (NaN or an infinity) as null, as JavaScript's JSON.stringify does.
/// </summary>
internal sealed class DoublesConverter : JsonConverter<double>
{
    public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.GetDouble();

    public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
    {
        if (double.IsFinite(value))
        {
            writer.WriteNumberValue(value);
        }
        else
        {
            writer.WriteNullValue();
        }
    }
}
