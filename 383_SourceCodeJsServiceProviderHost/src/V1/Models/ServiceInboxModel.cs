/*
 * Describes an inbox of a service by system name and metadata, with a converter that reads and
 * writes these two fields as a flat JSON object.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	[JsonConverter(typeof(Converter))]
	public class ServiceInboxModel : EntityModel
	{
		public string SystemName { get; }

		/// <summary>
		/// Used by the converter; either argument may be null when the JSON lacks it.
		/// </summary>
		internal ServiceInboxModel(string systemName, MetadataModel metadata)
			: base(metadata)
			=> SystemName = systemName;

		/// <summary>
		/// The display name and description of the domain item become the metadata.
		/// </summary>
		public ServiceInboxModel(IInboxModel item)
			: base(new MetadataModel(item.DisplayName, item.Description))
			=> SystemName = item.SystemName;

		private sealed class Converter : JsonConverter<ServiceInboxModel>
		{
			public override ServiceInboxModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("Expected object.");

				string systemName = null;
				MetadataModel metadata = null;

				// Reads name and value pairs until the closing brace. systemName and metadata are
				// matched exactly; any other entry is skipped with its nested content.
				while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
				{
					string propertyName = reader.GetString();

					if (!reader.Read()) throw new JsonException("Unexpected end of JSON.");

					switch (propertyName)
					{
						case "systemName": systemName = reader.GetString(); break;
						case "metadata": metadata = JsonSerializer.Deserialize<MetadataModel>(ref reader, options); break;
						default: reader.Skip(); break;
					}
				}

				return new ServiceInboxModel(systemName, metadata);
			}

			public override void Write(Utf8JsonWriter writer, ServiceInboxModel value, JsonSerializerOptions options)
			{
				if (value == null)
				{
					writer.WriteNullValue();
					return;
				}

				writer.WriteStartObject();

				// Null fields are omitted, so an inbox with neither field writes just an empty
				// object.
				if (value.SystemName != null) writer.WriteString(JsonProperties.SystemName, value.SystemName);

				if (value.Metadata != null)
				{
					writer.WritePropertyName(JsonProperties.Metadata);
					JsonSerializer.Serialize(writer, value.Metadata, options);
				}

				writer.WriteEndObject();
			}
		}
	}
}
