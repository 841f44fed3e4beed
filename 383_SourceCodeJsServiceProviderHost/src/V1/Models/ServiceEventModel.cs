/*
 * Describes an event of a service object, built either from a domain event model or from JSON
 * through its own converter. The converter reads a flat object by property name. It writes back
 * only the parts that hold values, so null or empty data is left out of the output.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	[JsonConverter(typeof(Converter))]
	public class ServiceEventModel : EntityModel
	{
		public string SystemName { get; }

		public IReadOnlyList<string> Properties { get; }

		public string AssociatedMethod { get; }
		
		/// <summary>
		/// Used by the converter once it has read every field.
		/// </summary>
		internal ServiceEventModel(string systemName, MetadataModel metadata, IReadOnlyList<string> properties, string associatedMethod)
			: base(metadata)
		{
			SystemName = systemName;
			Properties = properties;
			AssociatedMethod = associatedMethod;
		}

		public ServiceEventModel(IEventModel ev)
			: base(new MetadataModel(ev.DisplayName, ev.Description))
		{
			SystemName = ev.SystemName;
			Properties = ev.Properties;
			AssociatedMethod = ev.AssociatedMethod;
		}

		private sealed class Converter : JsonConverter<ServiceEventModel>
		{
			public override ServiceEventModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				// The converter must be entered on the object's opening brace; any other token is
				// rejected.
				if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("Expected object.");

				string systemName = null;
				MetadataModel metadata = null;
				// Starts as an empty list, so JSON without a properties entry still gives a
				// non-null list. An explicit JSON null replaces it with null.
				IReadOnlyList<string> properties = Array.Empty<string>();
				string associatedMethod = null;

				// Each pass reads a property name, steps to its value and consumes the whole
				// value. The loop therefore ends with the reader on the closing brace, as the
				// serializer expects.
				while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
				{
					string propertyName = reader.GetString();

					if (!reader.Read()) throw new JsonException("Unexpected end of JSON.");

					switch (propertyName)
					{
						case "systemName": systemName = reader.GetString(); break;
						case "metadata": metadata = JsonSerializer.Deserialize<MetadataModel>(ref reader, options); break;
						case "properties": properties = JsonSerializer.Deserialize<IReadOnlyList<string>>(ref reader, options); break;
						case "associatedMethod": associatedMethod = reader.GetString(); break;
						// Unknown names are skipped together with their whole nested value. This
						// includes names in another letter case, since matching is exact.
						default: reader.Skip(); break;
					}
				}

				return new ServiceEventModel(systemName, metadata, properties, associatedMethod);
			}

			public override void Write(Utf8JsonWriter writer, ServiceEventModel value, JsonSerializerOptions options)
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

				// A null or empty list is left out; Read turns the missing entry back into an
				// empty list.
				if (value.Properties?.Count > 0)
				{
					writer.WritePropertyName(JsonProperties.Properties);
					JsonSerializer.Serialize(writer, value.Properties, options);
				}

				if (value.AssociatedMethod != null) writer.WriteString(JsonProperties.AssociatedMethod, value.AssociatedMethod);

				writer.WriteEndObject();
			}
		}
	}
}
