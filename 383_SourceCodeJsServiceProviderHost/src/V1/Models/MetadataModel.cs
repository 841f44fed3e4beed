/*
 * Display name and description for an entity. A custom converter reads and writes just these two
 * fields.
 */
using SourceCode.JsServiceProvider.Domain.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	[JsonConverter(typeof(MetadataModel.Converter))]
	public class MetadataModel
	{
		public string DisplayName { get; }
		public string Description { get; }

		internal MetadataModel(IMetadataModel metadata)
		{
			DisplayName = metadata.DisplayName;
			Description = metadata.Description;
		}
		internal MetadataModel(string displayName, string description)
		{
			DisplayName = displayName;
			Description = description;
		}

		private sealed class Converter : JsonConverter<MetadataModel>
		{
			public override MetadataModel Read(
				ref Utf8JsonReader reader,
				Type typeToConvert,
				JsonSerializerOptions options)
			{
				// Any token other than the start of an object throws JsonException.
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException("Expected object.");
				}

				string? displayName = null, description = null;

				while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
				{
					// The current token is a property name. Matching below is case-sensitive, and
					// the value of any other name is skipped, including nested objects and arrays.
					var prop = reader.GetString();
					if (!reader.Read())
					{
						throw new JsonException("Unexpected end of JSON.");
					}

					switch (prop)
					{
						case "displayName":
							// A non-string value here, such as a number, makes GetString throw
							// InvalidOperationException.
							displayName = reader.GetString();
							break;
						case "description":
							description = reader.GetString();
							break;
						default:
							reader.Skip();
							break;
					}
				}

				// Fields absent from the JSON come back null, even though the properties are
				// declared non-nullable.
				return new MetadataModel(displayName!, description!);
			}

			public override void Write(
				Utf8JsonWriter writer,
				MetadataModel? value,
				JsonSerializerOptions options)
			{
				if (value is null)
				{
					writer.WriteNullValue();
					return;
				}

				writer.WriteStartObject();

				// Null fields are left out, so a model with neither field writes {}.
				if (value.DisplayName is not null) writer.WriteString(JsonProperties.DisplayName, value.DisplayName);
				if (value.Description is not null) writer.WriteString(JsonProperties.Description, value.Description);

				writer.WriteEndObject();
			}
		}
	}
}
