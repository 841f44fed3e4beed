/*
 * Describes a method parameter by system name, metadata, value type and optional extended type. A
 * parameter is built either from a domain property model, with its type turned into the host value
 * type by name, or from JSON through the nested converter. The converter always writes the type
 * and writes the other fields only when set.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using SourceCode.JsServiceProvider.Domain.Models;
using SourceCode.JsServiceProvider.Host.Extensions;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	[JsonConverter(typeof(Converter))]
	public class ServiceParameterModel : EntityModel
	{
		public string SystemName { get; }

		public ServiceValueTypeModel Type { get; }

		public string ExtendedType { get; }
		
		internal ServiceParameterModel(string systemName, MetadataModel metadata, ServiceValueTypeModel type, string extendedType): base(metadata)
		{
			SystemName = systemName;
			Type = type;
			ExtendedType = extendedType;
		}

		/// <summary>
		/// A property model serves as the parameter source. Its type is converted by enum name with
		/// SystemName passed along, so SystemName must be assigned first.
		/// </summary>
		internal ServiceParameterModel(IPropertyModel propertyModel) : base(new MetadataModel(propertyModel.DisplayName, propertyModel.Description))
		{
			SystemName = propertyModel.SystemName;
			Type = propertyModel.Type.ToString().ToServiceValueTypeModel(SystemName);
			ExtendedType = propertyModel.ExtendedType;
		}

		private sealed class Converter : JsonConverter<ServiceParameterModel>
		{
			public override ServiceParameterModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("Expected object.");

				string systemName = null;
				MetadataModel metadata = null;
				// Without a type entry, the parameter gets the enum's default value.
				ServiceValueTypeModel type = default;
				string extendedType = null;

				while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
				{
					string propertyName = reader.GetString();

					if (!reader.Read()) throw new JsonException("Unexpected end of JSON.");

					switch (propertyName)
					{
						case "systemName": systemName = reader.GetString(); break;
						case "metadata": metadata = JsonSerializer.Deserialize<MetadataModel>(ref reader, options); break;
						case "type": type = JsonSerializer.Deserialize<ServiceValueTypeModel>(ref reader, options); break;
						// GetString accepts a JSON string or null. A null leaves ExtendedType
						// null, the same as omitting the entry.
						case "extendedType": extendedType = reader.GetString(); break;
						default: reader.Skip(); break;
					}
				}

				return new ServiceParameterModel(systemName, metadata, type, extendedType);
			}

			public override void Write(Utf8JsonWriter writer, ServiceParameterModel value, JsonSerializerOptions options)
			{
				if (value == null)
				{
					writer.WriteNullValue();
					return;
				}

				writer.WriteStartObject();

				if (value.SystemName != null) writer.WriteString(JsonProperties.SystemName, value.SystemName);

				if (value.Metadata != null)
				{
					writer.WritePropertyName(JsonProperties.Metadata);
					JsonSerializer.Serialize(writer, value.Metadata, options);
				}

				// Type is always written, so output from this converter always carries a type
				// entry for Read to pick up.
				writer.WritePropertyName(JsonProperties.Type);
				JsonSerializer.Serialize(writer, value.Type, options);

				// ExtendedType is left out when null, and Read then keeps its null default.
				if (value.ExtendedType != null) writer.WriteString(JsonProperties.ExtendedType, value.ExtendedType);

				writer.WriteEndObject();
			}
		}
	}
}
