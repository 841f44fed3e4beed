/*
 * Carries one service property, made of a system name, a value type, an extended type and metadata
 * built from a display name and description. A private converter controls its JSON form. Instances
 * come either from a domain IPropertyModel, whose type is mapped through its string name, or from
 * the converter. The converter reads an object field by field and builds the model through the
 * internal constructor. When writing, it omits null strings and null metadata but always emits the
 * type.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using SourceCode.JsServiceProvider.Domain.Models;
using SourceCode.JsServiceProvider.Host.Extensions;

namespace SourceCode.JsServiceProvider.Host.V1.Models;
/// <summary>
/// Represents a property of a service.
/// </summary>
[JsonConverter(typeof(Converter))]
public class ServicePropertyModel : EntityModel
{
    /// <summary>
    /// Unlike Type and ExtendedType, this property has a public setter and can change after
    /// construction.
    /// </summary>
    public string SystemName { get; set; }

    /// <summary>
    /// Represents the property type.
    /// </summary>
    public ServiceValueTypeModel Type { get; }

    /// <summary>
    /// Represents the extended type.
    /// </summary>
    public string ExtendedType { get; }

    internal ServicePropertyModel(
        string systemName,
        ServiceValueTypeModel type,
        string extendedType,
        MetadataModel metadata) : base(metadata)
    {
        SystemName = systemName;
        Type = type;
        ExtendedType = extendedType;
    }

    /// <summary>
    /// Metadata is built from the item's display name and description. The type is converted via
    /// its string name, with SystemName passed to the mapping.
    /// </summary>
    public ServicePropertyModel(IPropertyModel item) : base(new(item.DisplayName, item.Description))
    {
        SystemName = item.SystemName;
        Type = item.Type.ToString().ToServiceValueTypeModel(SystemName);
        ExtendedType = item.ExtendedType;
    }

    private sealed class Converter : JsonConverter<ServicePropertyModel>
    {
        public override ServicePropertyModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Reading must start on the object's opening token; any other JSON value, including
            // null, is rejected.
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("Expected object.");
            }

            string? systemName = null;
            MetadataModel? metadata = null;
            // Fields absent from the JSON stay null, and type keeps its enum default.
            ServiceValueTypeModel type = default;
            string? extendedType = null;

            // Each iteration expects the reader on a property name, and the loop ends at this
            // object's closing brace.
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();
                // Advances from the name to its value, so each case below starts on the value
                // token.
                if (!reader.Read())
                {
                    throw new JsonException("Unexpected end of JSON.");
                }

                // Names are matched case-sensitively against these exact camel-case spellings.
                switch (propertyName)
                {
                    case "systemName":
                        systemName = reader.GetString();
                        break;
                    case "metadata":
                        // Nested deserialization consumes the whole value and leaves the reader on
                        // its last token, so the next loop Read lands on the following property
                        // name.
                        metadata = JsonSerializer.Deserialize<MetadataModel>(ref reader, options);
                        break;
                    case "type":
                        type = JsonSerializer.Deserialize<ServiceValueTypeModel>(ref reader, options);
                        break;
                    case "extendedType":
                        extendedType = reader.GetString();
                        break;
                    default:
                        // Unknown properties are skipped along with any nested objects or arrays
                        // they contain.
                        reader.Skip();
                        break;
                }
            }

            // Missing fields reach the constructor as null despite the non-null assertions.
            return new ServicePropertyModel(systemName!, type, extendedType!, metadata!
            );
        }

        public override void Write(Utf8JsonWriter writer, ServicePropertyModel value, JsonSerializerOptions options)
        {
            // A null model is written as JSON null rather than an empty object.
            if (value == default)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            if (value.SystemName != null)
            {
                writer.WriteString(JsonProperties.SystemName, value.SystemName);
            }

            if (value.Metadata != null)
            {
                writer.WritePropertyName(JsonProperties.Metadata);
                JsonSerializer.Serialize(writer, value.Metadata!, options);
            }

            // Type is written unconditionally, even when it holds the enum default.
            writer.WritePropertyName(JsonProperties.Type);
            JsonSerializer.Serialize(writer, value.Type, options);

            if (value.ExtendedType != null)
            {
                writer.WriteString(JsonProperties.ExtendedType, value.ExtendedType);
            }

            writer.WriteEndObject();
        }
    }
}
